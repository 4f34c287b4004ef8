/*
 * Deactivates its object on Awake and on each enable when the current game mode is one of the
 * listed modes. It never activates anything, so an empty list leaves the object as it is.
 */
using UnityEngine;

public class DisableObjectInMode : MonoBehaviour
{

    public GameMode[] gameMode;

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
        for (int i = 0; i < gameMode.Length; i++)
        {
            if (Settings.GameSettings.Instance.levelSettings.GameMode == gameMode[i])
            {
                this.gameObject.SetActive(false);
                break;
            }
        }
    }
}
