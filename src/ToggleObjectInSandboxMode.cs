/*
 * With ActiveInSandbox true the object shows only in sandbox mode, and with false only outside it.
 * The check runs again on Awake and on each enable.
 */
using UnityEngine;

public class ToggleObjectInSandboxMode : MonoBehaviour
{
    public bool ActiveInSandbox = false;

    void Awake()
    {
        SetObjectState();
    }

    void OnEnable()
    {
        SetObjectState();
    }

    void SetObjectState()
    {
        if (Settings.GameSettings.Instance.levelSettings.IsModeSandbox())
        {
            this.gameObject.SetActive(ActiveInSandbox);
        }
        else
        {
            this.gameObject.SetActive(!ActiveInSandbox);
        }
    }
}
