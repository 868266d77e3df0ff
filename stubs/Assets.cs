// Stand-ins for the outside assets the scripts use (not their makers' code): ControlFreak2's
// CF2Input (answered from UnityEngine.Input), ZPlayerPrefs (kept with PlayerPrefs, no encryption)
// and the first-person MouseLook helper.
using System;
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        public static bool GetMouseButton(int button)
        {
            return Input.GetMouseButton(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Input.GetMouseButtonUp(button);
        }
    }
}

public static class ZPlayerPrefs
{
    public static void Initialize(string password, string salt)
    {
    }

    public static int GetInt(string key, int defaultValue = 0, bool isDecrypt = true)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
}

/// <summary>Turns a body left and right with "Mouse X" and its head up and down with "Mouse Y".</summary>
[Serializable]
public class MouseLook
{
    public float XSensitivity = 1f;
    public float YSensitivity = 1f;

    public void LookRotation(Transform character, Transform camera)
    {
        character.localRotation = character.localRotation * Quaternion.Euler(0, Input.GetAxis("Mouse X") * XSensitivity, 0);
        camera.localRotation = camera.localRotation * Quaternion.Euler(-Input.GetAxis("Mouse Y") * YSensitivity, 0, 0);
    }
}
