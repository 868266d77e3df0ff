// Stand-in for the Unity engine's runtime services (not Unity's code): time, log, application and
// scenes, PlayerPrefs kept in a file under PERSISTENT_DATA_PATH, input set by the start program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime;
        public static float time;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static string loadedLevelName = string.Empty;
        public static int targetFrameRate;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".drawgame");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        public static void LoadLevel(int index)
        {
            Engine.RequestLoad(Engine.SceneName(index));
        }

        /// <summary>
        /// This stub only prints the address. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("(open url) " + url);
        }

        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub returns the machine name, where Unity reports the hardware model.
        /// </summary>
        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (file != loadedFrom)
                {
                    loadedFrom = file;
                    values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static string Get(string key, string kind)
        {
            string v;
            return Values.TryGetValue(key, out v) && v.StartsWith(kind) ? v.Substring(2) : null;
        }

        /// <summary>
        /// In this stub each set writes the whole file at once. Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, string kind, string value)
        {
            Values[key] = kind + value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, "i:");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            string v = Get(key, "f:");
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "s:") ?? defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "i:", value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "f:", value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetString(string key, string value)
        {
            Set(key, "s:", value);
        }

        public static void Save()
        {
            string json = JsonSerializer.Serialize(Values);
            File.WriteAllText(loadedFrom, json);
        }
    }

    public enum KeyCode
    {
        Tab,
        Return,
        Escape,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        C,
        T,
        X,
        Z
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool buttonDown;
        static bool buttonHeld;
        static bool buttonUp;
        static float mouseX;
        static float mouseY;

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>
        /// This stub tracks only the left button (0), so buttons 1 and 2 always read false. Unity
        /// reports those buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && buttonDown;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && buttonHeld;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && buttonUp;
        }

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse X" ? mouseX : axisName == "Mouse Y" ? mouseY : 0;
        }

        /// <summary>Stand-in only: the start program's input for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void SetMouseButton(bool held)
        {
            buttonDown = held && !buttonHeld;
            buttonUp = !held && buttonHeld;
            buttonHeld = held;
        }

        public static void MoveMouse(float dx, float dy)
        {
            mouseX = dx;
            mouseY = dy;
            mousePosition = mousePosition + new Vector3(dx, dy, 0);
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonDown = buttonUp = false;
            mouseX = mouseY = 0;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }
}
