using System.Collections.Generic;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using UnityEngine;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// The level name goes into settings before any object exists, and one frame runs before
    /// returning. Tests therefore start from the state after that frame; the first test expects
    /// GameState.Ready there.
    /// </summary>
    static GameManager StartLevel(string level)
    {
        Settings.GameSettings.Instance.levelSettings.LevelName = level;
        new GameObject("Car", typeof(Vehicle), typeof(VehicleSize));
        GameManager game = new GameObject("Game", typeof(GameManager)).GetComponent<GameManager>();
        EngineHost.Frame();
        return game;
    }

    [Fact]
    public void PlayingALevelKeepsScoreStarsAndNextUnlockInPrefs()
    {
        Game.Reset();
        // Indexes 0, 1 and 2 of the score lists below follow this order: level1, level2, level3.
        Assert.Equal(new[] { "level1", "level2", "level3" }, LevelDataManager.Instance.GetLevelList(GameMode.Parking));
        GameManager game = StartLevel("level1");
        Assert.Equal(GameState.Ready, game.GameState);
        game.StartGame();
        // A thousand frames give the level an elapsed time, which the asserts below compare with
        // TimeBest and with the saved score.
        EngineHost.RunFrames(1000);
        game.FinishGame(GameResult.Complete);
        // A slower run afterwards gains nothing and keeps the best.
        Assert.Equal(0, LevelScoreDataManager.Instance.SaveLevelScore(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0, 0, game.LevelTime * 4f));

        Assert.Equal(GameState.EndGameScreen, game.GameState);
        // The cache is cleared so the scores below come from a fresh load, not from what the
        // manager holds after the save.
        LevelScoreDataManager.Instance.ClearScoresCache();
        List<LevelScoreData> scores = LevelScoreDataManager.Instance.LoadModeScores(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0);
        Assert.Equal(LevelState.Passed, scores[0].LevelState);
        Assert.Equal(3, scores[0].StarCount);
        Assert.Equal(LevelScoreDataManager.CalculateScore(game.LevelTime), scores[0].ScoreBest);
        Assert.True(scores[0].ScoreBest > 0);
        Assert.Equal(game.LevelTime, scores[0].TimeBest);
        // Passing level1 with three stars should unlock only level2. Level3 stays locked, and the
        // store's star currency equals the three stars earned.
        Assert.Equal(LevelState.Unlocked, scores[1].LevelState);
        Assert.Equal(LevelState.Locked, scores[2].LevelState);
        Assert.Equal(3, IAP.StoreManager.Instance.GetCurencyStarCount());
    }

    [Fact]
    public void FailedLevelCountsAFailureAndUnlocksNothing()
    {
        Game.Reset();
        GameManager game = StartLevel("level2");
        game.StartGame();
        game.FinishGame(GameResult.Failed);

        // The failure counter depends on the mode in settings: the same game reads 1 for Parking
        // and 0 once the mode is switched to CarWash.
        Assert.Equal(1, game.getLevelFailedCounter());
        Settings.GameSettings.Instance.levelSettings.GameMode = GameMode.CarWash;
        Assert.Equal(0, game.getLevelFailedCounter());
        LevelScoreDataManager.Instance.ClearScoresCache();
        List<LevelScoreData> scores = LevelScoreDataManager.Instance.LoadModeScores(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0);
        // Failing level2 gives it no stars and leaves level3 locked.
        Assert.Equal(0, scores[1].StarCount);
        Assert.Equal(LevelState.Locked, scores[2].LevelState);
    }

    [Fact]
    public void NextLevelMovesOnToTheNextModeAfterTheLast()
    {
        Game.Reset();
        GameManager game = StartLevel("level3");
        GameMode mode = GameMode.Parking;
        // The second argument is a level index. Index 0 (level1) leads to level2. Index 2, the
        // last of Parking's three levels, wraps to level1 and rewrites mode to CarWash through the
        // ref. From CarWash, index 1 is expected to give no next level.
        Assert.Equal("level2", game.GetNextLevelName(ref mode, 0));
        Assert.Equal("level1", game.GetNextLevelName(ref mode, 2));
        Assert.Equal(GameMode.CarWash, mode);
        Assert.Null(game.GetNextLevelName(ref mode, 1));

        game.NextLevel();
        // LoadScene only records the request, and the scene changes at the end of a frame, so one
        // frame runs before the scene is checked.
        EngineHost.Frame();
        Assert.Equal(GameMode.CarWash, Settings.GameSettings.Instance.levelSettings.GameMode);
        Assert.Equal("level1", Settings.GameSettings.Instance.levelSettings.LevelName);
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName));
    }

    [Fact]
    public void TheCreditsRollMovesTheFirstTimeItsWindowOpens()
    {
        Game.Reset();
        MenuWindow window = new GameObject("Credits", typeof(MenuWindow)).GetComponent<MenuWindow>();
        Credits roll = new GameObject("Roll", typeof(Credits)).GetComponent<Credits>();
        // roll.parent is the Credits field for the moving lines and is separate from
        // roll.transform.parent. The lines become a child of the roll, and the roll a child of the
        // window.
        roll.transform.parent = window.transform;
        roll.parent = new GameObject("Lines").transform;
        roll.parent.parent = roll.transform;
        roll.visibleArea = new Vector2(10f, 10f);
        EngineHost.Frame();
        // After one frame the window is expected to be closed, so opening it below is its first
        // opening.
        Assert.False(window.gameObject.activeSelf);

        MenuManager.Instance.OpenMenu("Credits");
        float start = roll.parent.localPosition.y;
        EngineHost.RunFrames(10);
        // Ten frames after the menu opens, the lines are expected to have moved up.
        Assert.True(roll.parent.localPosition.y > start);
    }

    [Fact]
    public void APopupOpensOverTheMenuAndANewMenuClosesBoth()
    {
        Game.Reset();
        MenuWindow play = new GameObject("Play", typeof(MenuWindow)).GetComponent<MenuWindow>();
        MenuWindow popup = new GameObject("UnlockLevel", typeof(MenuWindow)).GetComponent<MenuWindow>();
        // Only the UnlockLevel window is flagged as a popup, and menus are opened by their
        // GameObject names.
        popup.isPopup = true;
        new GameObject("Levels", typeof(MenuWindow));
        List<string> closed = new List<string>();
        MenuManager.Instance.MenuClosed += window => closed.Add(window.name);

        MenuManager.Instance.OpenMenu("Play");
        MenuManager.Instance.OpenMenu(popup);
        Assert.Same(play, MenuManager.Instance.CurrentMenu);
        Assert.Same(popup, MenuManager.Instance.CurrentPopupMenu);
        Assert.True(play.gameObject.activeSelf && popup.gameObject.activeSelf);
        // A popup opened over Play keeps Play as the current menu. Both windows stay active, and
        // two windows are counted.
        Assert.Equal(2, MenuManager.Instance.WindowsInCycle);

        MenuManager.Instance.OpenMenu("Levels");
        // Opening a new menu closes the popup first and then the menu under it, in that order, and
        // clears the current popup.
        Assert.Equal(new[] { "UnlockLevel", "Play" }, closed);
        Assert.Equal("Levels", MenuManager.Instance.CurrentMenu.name);
        Assert.Null(MenuManager.Instance.CurrentPopupMenu);
    }
}
