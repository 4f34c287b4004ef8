/*
 * Concrete level list that fills each pooled LevelButton with a level's state, name, best score,
 * stars and best time. After the base initialisation finishes, it raises the static
 * LevelListInitialized event.
 */
using System;
using UnityEngine;
using ParkingGame.Scoring;

public class LevelListManager : BaseLevelListManager<LevelButton>
{
    /// <summary>
    /// Static event, so listeners hear about initialisation from any instance of this list.
    /// </summary>
    public static event Action LevelListInitialized = null;

    #region Event handling

    protected override void InitList()
    {
        base.InitList();
        // Raised only after base.InitList has built the pool and the first page.
        OnLevelListInitialized();
    }

    #endregion

    protected override GameObject CreateElement(string name, LevelButton button, LevelScoreData data)
    {
        // State is set first; its locked handling hides the stars. StarCount is assigned after it,
        // so the final star display follows the saved star count.
        button.State = data.LevelState;
        button.LevelName = name;
        button.Score = data.ScoreBest;
        button.StarCount = data.StarCount;
        // Naming the GameObject after the level makes the reused button identifiable in the
        // hierarchy.
        button.gameObject.name = name;
        button.Time = data.TimeBest;

        return button.gameObject;
    }

    private void OnLevelListInitialized()
    {
        if (LevelListInitialized != null)
        {
            LevelListInitialized();
        }
    }
}
