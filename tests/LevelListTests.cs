/*
 * Exercises the level selection list and related game-scene components through the engine host,
 * one scenario per test, each starting with Game.Reset. BuildList assembles an inactive template
 * tile carrying a LevelButton and its child objects, then hands it to a LevelListManager whose
 * object stays inactive until its fields and a one-by-one grid are set, and steps one frame. Swipe
 * and Release drive input: Swipe feeds one finger's began, moved and ended touches over three
 * frames, and Release raises a touch-up on a button's observer collider and steps a frame.
 * Assertions read back tile states, active flags, scene names and level settings.
 */
using System.Collections.Generic;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using PluginAgents;
using UnityEngine;
using Xunit;

public class LevelListTests
{
    /// <summary>
    /// Creates count empty objects named Child0, Child1 and so on under parent and returns them in
    /// creation order. Tests index the result directly, e.g. stateParent[(int)LevelState.Unlocked],
    /// so the count must cover every index used.
    /// </summary>
    static GameObject[] Children(Transform parent, int count)
    {
        GameObject[] children = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            children[i] = new GameObject("Child" + i);
            children[i].transform.parent = parent;
        }
        return children;
    }

    /// <summary>
    /// With afterStartUp true, the test fails unless ApplicationInitialization reports initialised
    /// within 20 frames. With false, it returns while start-up may still be running. The template
    /// tile gets three state children, three star children, a number font and two icons bound to
    /// Car0 and Car1, and is deactivated before the list receives it.
    /// </summary>
    static LevelListManager BuildList(bool afterStartUp = true)
    {
        new GameObject("ApplicationInitialization", typeof(ApplicationInitialization));
        if (afterStartUp) Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 20));
        // The UnlockLevel window has to exist before a locked tile is released, because the test
        // of locked buttons expects MenuManager to open a menu by that name.
        new GameObject("UnlockLevel", typeof(MenuWindow), typeof(UnlockLevel));
        GameObject tile = new GameObject("Tile", typeof(BoundsObject), typeof(BoxCollider), typeof(ObserverCollider), typeof(LevelButton));
        LevelButton button = tile.GetComponent<LevelButton>();
        button.stateParent = Children(tile.transform, 3);
        button.stars = Children(tile.transform, 3);
        button.levelNumber = new GameObject("Number", typeof(exSpriteFont)).GetComponent<exSpriteFont>();
        button.levelNumber.transform.parent = tile.transform;
        GameObject[] icons = Children(tile.transform, 2);
        button.icons = new[] { new LevelButton.CarIcon { vehicle = VehicleType.Car0, icon = icons[0] }, new LevelButton.CarIcon { vehicle = VehicleType.Car1, icon = icons[1] } };
        tile.SetActive(false);

        // The list object stays inactive while its component is added and configured, and is
        // activated only afterwards, so its components see listElement and the grid already set
        // when the object becomes active.
        GameObject listObject = new GameObject("LevelList");
        listObject.SetActive(false);
        LevelListManager list = listObject.AddComponent<LevelListManager>();
        list.listElement = tile.GetComponent<BoundsObject>();
        // One column and one row put one tile on each page. The tests read CurrentElement as the
        // index of the shown tile, e.g. 1 after the first level is passed, with the list shifted
        // to x = -1.
        list.grids.Add(new ListGrid { columns = 1, rows = 1 });
        listObject.SetActive(true);
        EngineHost.Frame();
        return list;
    }

    /// <summary>
    /// Sends one finger at y = 360 from fromX to toX as Began, Moved and Ended touches, one per
    /// frame. fingerId stays 1 so the three form one gesture. The touches are then cleared so later
    /// frames see no finger.
    /// </summary>
    static void Swipe(float fromX, float toX)
    {
        foreach (var (x, phase) in new[] { (fromX, TouchPhase.Began), (toX, TouchPhase.Moved), (toX, TouchPhase.Ended) })
        {
            Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(x, 360f), phase = phase });
            EngineHost.Frame();
        }
        Input.SetTouches();
    }

    /// <summary>
    /// Calls OnTouchUp directly on the observer collider, without going through Input, then steps
    /// one frame before the caller's assertions.
    /// </summary>
    static void Release(Button button)
    {
        button.observerCollider.OnTouchUp(new ObserverTouch());
        EngineHost.Frame();
    }

    /// <summary>
    /// Tiles open in order. Only level1 starts Unlocked; saving a score for index 0 marks it Passed
    /// and unlocks index 1. A score of 80 on level 0 gives 2 stars, so stars[1] is shown and
    /// stars[2] hidden. The list also moves to tile 1.
    /// </summary>
    [Fact]
    public void OnlyTheFirstLevelIsOpenUntilTheOneBeforeIsPassed()
    {
        Game.Reset();
        LevelListManager list = BuildList();
        Assert.Equal(new[] { LevelState.Unlocked, LevelState.Locked, LevelState.Locked }, list.listElements.ConvertAll(b => b.State));
        Assert.True(list.listElements[0].stateParent[(int)LevelState.Unlocked].activeSelf);
        Assert.False(list.listElements[1].stateParent[(int)LevelState.Unlocked].activeSelf);
        // LevelName follows the mode's level list by tile index, so index 1 is level2, just as
        // index 3 is level4 below.
        Assert.Equal("level2", list.listElements[1].LevelName);

        LevelScoreDataManager.Instance.SaveLevelScore(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0, 0, 80f);
        Assert.Equal(new[] { LevelState.Passed, LevelState.Unlocked, LevelState.Locked }, list.listElements.ConvertAll(b => b.State));
        Assert.Equal(2, list.listElements[0].StarCount);
        Assert.True(list.listElements[0].stars[1].activeSelf);
        Assert.False(list.listElements[0].stars[2].activeSelf);
        Assert.Equal(1, list.list.CurrentElement);
        Assert.Equal(-1f, list.transform.localPosition.x);

        LevelScoreDataManager.Instance.SaveLevelScore(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0, 1, 80f);
        Assert.Equal(0, list.list.CurrentElement);

        // A level added to the mode later gets a tile of its own on the next unlock.
        var parking = ParkingGame.GameConfiguration.GameConfigDataManager.Instance.Config.ModeConfigs[GameMode.Parking];
        // The configured level list is kept and put back in finally, so the mode gets its original
        // levels back even if an assertion inside try fails.
        string[] levels = parking.Levels;
        try
        {
            parking.Levels = new[] { "level1", "level2", "level3", "level4" };
            // Clearing the score cache before the save makes the manager read scores for the
            // four-level list. Saving index 2 then grows the list from three tiles to four, with
            // level4 Unlocked.
            LevelScoreDataManager.Instance.ClearScoresCache();
            LevelScoreDataManager.Instance.SaveLevelScore(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0, 2, 80f);
            Assert.Equal(4, list.listElements.Count);
            Assert.Equal("level4", list.listElements[3].LevelName);
            Assert.Equal(LevelState.Unlocked, list.listElements[3].State);
        }
        finally { parking.Levels = levels; }
    }

    /// <summary>
    /// Start-up is slowed: storage sync takes 3 frames and the plugin manager 10. After 5 frames
    /// storage is Complete, but the list is still empty because initialisation has not finished.
    /// Waiting up to 20 more frames then yields the three tiles in their starting states.
    /// </summary>
    [Fact]
    public void AListWaitingForStartUpIsBuiltOnceTheGameIsInitialised()
    {
        Game.Reset();
        ValtaRo.SDK.NativeDataStorage.SyncFrames = 3;
        PluginManager.StartFrames = 10;
        LevelListManager list = BuildList(false);
        EngineHost.RunFrames(5);
        Assert.Equal(ValtaRo.SDK.NativeDataStorage.SystemState.Complete, ValtaRo.SDK.NativeDataStorage.State);
        Assert.Empty(list.listElements);

        Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 20));
        Assert.Equal(new[] { LevelState.Unlocked, LevelState.Locked, LevelState.Locked }, list.listElements.ConvertAll(b => b.State));
    }

    /// <summary>
    /// In these assertions level1 shows only its Car0 icon and level3 only its Car1 icon. The other
    /// icon is hidden on each tile copy, not removed, and stays parented to its own tile. All of
    /// the template's icons are still active afterwards.
    /// </summary>
    [Fact]
    public void EachTileShowsOnlyTheIconOfItsLevelsVehicle()
    {
        Game.Reset();
        LevelListManager list = BuildList();
        LevelButton level1 = list.listElements[0], level3 = list.listElements[2];
        Assert.True(level1.icons[0].icon.activeSelf);
        Assert.False(level1.icons[1].icon.activeSelf);
        Assert.False(level3.icons[0].icon.activeSelf);
        Assert.True(level3.icons[1].icon.activeSelf);
        Assert.Same(level3.transform, level3.icons[1].icon.transform.parent);
        Assert.All(list.listElement.GetComponent<LevelButton>().icons, icon => Assert.True(icon.icon.activeSelf));
    }

    /// <summary>
    /// A tagged main camera and a DragObserver are created before the list so touches can reach it.
    /// Swiping left by 100 pixels (640 to 540) moves to tile 1 at x = -1, and two right swipes of
    /// 100 end on tile 0. The scene stays the menu, so no swipe loaded the level under the finger.
    /// </summary>
    [Fact]
    public void ASwipeAcrossTheTilesTurnsThePageWithoutLoadingALevel()
    {
        Game.Reset();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("DragObserver", typeof(DragObserver));
        LevelListManager list = BuildList();
        Swipe(640f, 540f);
        Assert.Equal(1, list.list.CurrentElement);
        Assert.Equal(-1f, list.transform.localPosition.x);
        Swipe(640f, 740f);
        Swipe(640f, 740f);
        Assert.Equal(0, list.list.CurrentElement);
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName));
    }

    /// <summary>
    /// Releasing the locked third tile opens UnlockLevel with LevelID 3, a one-based number for
    /// tile index 2, and keeps the menu scene. Releasing the unlocked first tile stores level1 in
    /// the level settings and switches to the game scene.
    /// </summary>
    [Fact]
    public void ALockedButtonOpensTheUnlockMenuAndAnOpenOneLoadsItsLevel()
    {
        Game.Reset();
        LevelListManager list = BuildList();
        Release(list.listElements[2]);
        Assert.Equal("UnlockLevel", MenuManager.Instance.CurrentMenu.name);
        Assert.Equal(3, UnlockLevel.Instance.LevelID);
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName));

        Release(list.listElements[0]);
        Assert.Equal("level1", Settings.GameSettings.Instance.levelSettings.LevelName);
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName));
    }

    /// <summary>
    /// The purchase runs twice on the same list. With payments declined, not every tile ends up
    /// Unlocked; with payments approved, all of them do. Each round opens the unlock menu from the
    /// locked third tile, presses the buy-all button and accepts every popup.
    /// </summary>
    [Fact]
    public void TheAllLevelsPackBoughtFromALockedLevelOpensEveryLevel()
    {
        Game.Reset();
        LevelListManager list = BuildList();
        IAP.IAPCondition buyAll = StoreTests.MakeButton<IAP.IAPCondition>();
        buyAll.itemID = IAP.IAPItemID.iap_level_all;
        foreach (bool paid in new[] { false, true })
        {
            StoreTests.StoreReady(paid);
            Release(list.listElements[2]);
            StoreTests.Press(buyAll);
            StoreTests.AcceptPopups();
            Assert.Equal(paid, list.listElements.TrueForAll(b => b.State == LevelState.Unlocked));
        }
    }

    /// <summary>
    /// The MissionButton is configured on an inactive object and then activated. State Unlocked
    /// alone is not enough: the first release shows DrivePreviousLevelsFirst and raises no
    /// ButtonUp. Once the remote pref level2isLockedStateNormal reads unlocked, a release raises
    /// ButtonUp once and highlights level2, and LoadLevel moves to the game scene after one frame.
    /// </summary>
    [Fact]
    public void AnUnlockedMissionIsHighlightedAndLoadsTheGameScene()
    {
        Game.Reset();
        GameObject tile = new GameObject("Mission");
        tile.SetActive(false);
        MissionButton mission = tile.AddComponent<MissionButton>();
        mission.DrivePreviousLevelsFirst = new GameObject("DriveFirst");
        mission.buttonStatesArray = Children(tile.transform, 7);
        mission.stateParent = Children(tile.transform, 3);
        mission.stars = Children(tile.transform, 3);
        tile.AddComponent<ObserverCollider>();
        mission.levelNumber = new GameObject("Number", typeof(Label)).GetComponent<Label>();
        tile.SetActive(true);
        mission.LevelName = "level2";
        mission.State = LevelState.Unlocked;
        int released = 0;
        mission.ButtonUp += b => released++;

        mission.observerCollider.OnTouchUp(new ObserverTouch());
        Assert.True(mission.DrivePreviousLevelsFirst.activeSelf);
        Assert.Equal(0, released);

        RemotePrefsAgent.SetString("level2isLockedStateNormal", "unlocked");
        mission.observerCollider.OnTouchUp(new ObserverTouch());
        Assert.Equal(1, released);
        Assert.Equal("level2", MissionsManager.instance.CurrentHighlightMission);
        mission.LoadLevel();
        EngineHost.Frame();
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName));
        Assert.Equal("level2", Settings.GameSettings.Instance.levelSettings.LevelName);
    }

    /// <summary>
    /// Volumes set through ChangeVolume are kept in prefs and read back by a new AudioManager. The
    /// sound volume goes to AudioListener.volume and the music volume to the first AudioSource. The
    /// second manager has three sources: the first plays looped music at 0.4, and the other two
    /// take effects in turn.
    /// </summary>
    [Fact]
    public void ChangedVolumesAreKeptInPrefsAndApplied()
    {
        Game.Reset();
        AudioManager audio = new GameObject("Audio", typeof(AudioSource), typeof(AudioSource), typeof(AudioManager)).GetComponent<AudioManager>();
        EngineHost.Frame();
        audio.ChangeVolume(PrefNames.Sound, 0.3f);
        audio.ChangeVolume(PrefNames.Music, 0.4f);
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.4f, audio.GetComponents<AudioSource>()[0].volume);
        // DestroyImmediate removes the first manager at once, so only the manager built next is in
        // the scene when the prefs are read back.
        Object.DestroyImmediate(audio.gameObject);

        AudioManager again = new GameObject("Audio", typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioManager)).GetComponent<AudioManager>();
        EngineHost.Frame();
        AudioSource[] sources = again.GetComponents<AudioSource>();
        Assert.Equal(0.3f, again.SoundVolume);
        Assert.Equal(0.4f, sources[0].volume);
        Assert.True(sources[0].loop);

        // Effects in a row take the effect sources in turn, each as loud as the sound volume.
        AudioClip first = new AudioClip(), second = new AudioClip();
        again.Play(first);
        again.Play(second);
        Assert.Same(first, sources[1].clip);
        Assert.Same(second, sources[2].clip);
        // The effect source's volume times the listener volume must equal 0.3 to 4 decimals. The
        // check does not fix how the 0.3 is split between the two.
        Assert.Equal(0.3f, sources[2].volume * AudioListener.volume, 4);
    }

    // The game scene as loaded from a level button: the GameManager first, the objects that hear its first load after it.
    [Fact]
    public void TheFirstLoadReachesTheObjectsAfterTheGameManagerWithTheShadowBiasOfTheVehicle()
    {
        Game.Reset();
        UnityEngine.Graphics.activeTier = UnityEngine.Rendering.GraphicsTier.Tier1;
        Settings.GameSettings.Instance.levelSettings.VehicleType = VehicleType.Car2;
        Settings.GameSettings.Instance.levelSettings.LevelName = "level2";
        StatsTrackingController.Instance.Init();
        ParkingGame.Gameplay.GameManager game = new GameObject("Game", typeof(ParkingGame.Gameplay.GameManager)).GetComponent<ParkingGame.Gameplay.GameManager>();
        GameObject skip = new GameObject("Skip");
        skip.SetActive(false);
        skip.AddComponent<SkipButtonDisabler>().state = true;
        skip.SetActive(true);
        GameObject sun = new GameObject("Sun");
        sun.SetActive(false);
        sun.AddComponent<Light>().shadowBias = 0.05f;
        sun.AddComponent<ChangeShadowBiasVehicleDepending>().settings = new[]
        {
            new CarSettingBiasValue { carSetting = VehicleType.Car1, biasValue = 0.5f },
            new CarSettingBiasValue { carSetting = VehicleType.Car2, biasValue = 0.7f }
        };
        sun.SetActive(true);
        new GameObject("Recorder", typeof(GameStateRecorder));
        EngineHost.Frame();
        Assert.Equal(ParkingGame.Gameplay.GameState.Ready, game.GameState);
        Assert.Equal(0.7f, sun.GetComponent<Light>().shadowBias);
        Assert.False(skip.activeSelf);

        Settings.GameSettings.Instance.levelSettings.VehicleType = VehicleType.Car3;
        game.LoadLevel();
        Assert.Equal(0.05f, sun.GetComponent<Light>().shadowBias);
    }

    /// <summary>
    /// The vehicle is Car1. objects[0] lists Car1 and stays active, objects[1] lists only Car0 and
    /// Car2 and turns itself off on activation, and objects[2], set for CarWash and Parking, also
    /// turns off.
    /// </summary>
    [Fact]
    public void ObjectsShowForTheirVehicleAndHideInTheirMode()
    {
        Game.Reset();
        Settings.GameSettings.Instance.levelSettings.VehicleType = VehicleType.Car1;
        GameObject[] objects = new GameObject[3];
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i] = new GameObject("Object" + i);
            objects[i].SetActive(false);
        }
        objects[0].AddComponent<EnableObjectForVehicle>().vehicles = new[] { VehicleType.Car1 };
        objects[1].AddComponent<EnableObjectForVehicle>().vehicles = new[] { VehicleType.Car0, VehicleType.Car2 };
        objects[2].AddComponent<DisableObjectInMode>().gameMode = new[] { GameMode.CarWash, GameMode.Parking };
        foreach (GameObject o in objects) o.SetActive(true);

        Assert.True(objects[0].activeSelf);
        Assert.False(objects[1].activeSelf);
        Assert.False(objects[2].activeSelf);
    }

    /// <summary>
    /// A failed finish leaves the skip button hidden even though its state is true. After a
    /// restart, a completed finish shows it.
    /// </summary>
    [Fact]
    public void TheSkipButtonShowsOnlyOnceTheNextLevelIsOpen()
    {
        Game.Reset();
        ParkingGame.Gameplay.GameManager game = new GameObject("Game", typeof(ParkingGame.Gameplay.GameManager)).GetComponent<ParkingGame.Gameplay.GameManager>();
        GameObject skip = new GameObject("Skip", typeof(SkipButtonDisabler));
        skip.GetComponent<SkipButtonDisabler>().state = true;
        EngineHost.Frame();

        game.FinishGame(ParkingGame.Gameplay.GameResult.Failed);
        Assert.False(skip.activeSelf);
        game.RestartGame();
        game.FinishGame(ParkingGame.Gameplay.GameResult.Complete);
        Assert.True(skip.activeSelf);
    }

    /// <summary>
    /// With a width of 100 the text wraps at word breaks: "aaa " and "bbb " each take a row and "cc
    /// dd" shares one, so there are three rows. That exceeds maxRows 2, and SetFontScale returns
    /// 2/3 on x, which is maxRows divided by Rows.
    /// </summary>
    [Fact]
    public void FontLayoutWrapsWordsToItsWidthAndShrinksPastItsRows()
    {
        Game.Reset();
        exSpriteFontLayout layout = new GameObject("Text", typeof(exSpriteFont), typeof(exSpriteFontLayout)).GetComponent<exSpriteFontLayout>();
        layout.MaxWidth = 100f;
        layout.maxRows = 2;
        EngineHost.Frame();

        layout.SetText("aaa bbb cc dd");
        Assert.Equal("aaa \nbbb \ncc dd", layout.text);
        Assert.Equal(3, layout.Rows);
        Assert.Equal(2f / 3f, layout.SetFontScale().x, 4);
    }

    /// <summary>
    /// In Sandbox, with the list built, changing the difficulty and stepping one frame loads the
    /// game scene and stores the level name sandbox.
    /// </summary>
    [Fact]
    public void ChangingTheDifficultyOfAOneLevelModeStartsThatLevel()
    {
        Game.Reset();
        Settings.GameSettings.Instance.levelSettings.GameMode = GameMode.Sandbox;
        BuildList();
        Settings.GameSettings.Instance.levelSettings.GameDifficulty = GameDifficulty.Hard;
        EngineHost.Frame();
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName));
        Assert.Equal("sandbox", Settings.GameSettings.Instance.levelSettings.LevelName);
    }
}
