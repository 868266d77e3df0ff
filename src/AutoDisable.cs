/*
 * Deactivates its GameObject five seconds after every time it is enabled.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour
{
    void OnEnable()
    {
        Invoke("Disable", 5.0f);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}
