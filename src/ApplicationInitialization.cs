/*
 * Holds back game start-up until two separate signals arrive: the save storage finishing its sync
 * and the plugin manager reporting ready. Each signal is kept as a flag in a bool array indexed by
 * InitializationPart. Start sets off both waits, and every callback reports its part through
 * OnPartInitialize. Once all flags are set, it runs InitializeComponents, raises InitializedEvent
 * and moves from the loading scene to the menu. The object survives scene loads and is found or
 * created lazily through the static Instance accessor.
 */
using ValtaRo.SDK;
using ExtensionMethods;
using PluginAgents;
using PluginAgents.ValvitixAsyncMultiplayer;
using System;
using UnityEngine;  

public class ApplicationInitialization : MonoBehaviour
{
    /// <summary>
    /// Each value indexes one flag in initializationProggress, and the array length comes from the
    /// enum's value count, so adding a value adds a part that must report before setup runs.
    /// </summary>
    private enum InitializationPart { PM, SAVE }

    /// <summary>
    /// Last storage state seen; it feeds log output and is overwritten after each state change.
    /// </summary>
    private NativeDataStorage.SystemState currentSaveState;

    private bool isInitialized = false;
    /// <summary>
    /// Goes through Instance, so reading this can create an initializer object when none is in the
    /// scene.
    /// </summary>
    public static bool IsInitialized { get { return Instance.isInitialized; } }

    /// <summary>
    /// One flag per InitializationPart, allocated in Start before any readiness handler is
    /// attached.
    /// </summary>
    bool[] initializationProggress;


    /// <summary>
    /// Raised on every plugin config refresh, including refreshes after initialisation has
    /// finished.
    /// </summary>
    public static event Action Refresh;
    /// <summary>
    /// Raised once all parts are ready, after the components are set up and before the loading
    /// scene is left.
    /// </summary>
    public static event Action InitializedEvent;

    private static ApplicationInitialization instance;
    /// <summary>
    /// Lazy accessor: uses the scene's existing initializer or creates a new one on first access.
    /// </summary>
    private static ApplicationInitialization Instance { get { InitInstance(); return instance; } }

    private void Start()
    {
        // Shown here and hidden again in OnInitialize once every part is ready.
        EtceteraWrapper.ShowActivityView();
        BuildVersionInfo.BuildVersion.Instance.Init();
        // Keeps the object alive so storage and plugin callbacks that arrive after a scene change
        // still reach it.
        DontDestroyOnLoad(gameObject);

        // Static ad setup runs on every Start without waiting for any part; the rest of ad setup
        // waits for InitializeComponents.
        InitializeComponentsStatic();

        PluginManager.RefreshConfigSuccessEvent += HandleRefreshConfigSuccessEvent;
        if (!isInitialized)
        {
            initializationProggress = new bool[Enum.GetValues(typeof(InitializationPart)).Length];

            // After syncing, a state of Complete or Reset counts the save part as done at once;
            // any other state waits for StateChange or ErrorOccurred.
            NativeDataStorage.Synchronize();
            currentSaveState = NativeDataStorage.State;
            Debug.LogError("ApplicationInitialization Start save state:[" + currentSaveState + "]");


            if (currentSaveState == NativeDataStorage.SystemState.Complete || currentSaveState == NativeDataStorage.SystemState.Reset)
            {
                OnPartInitialize(InitializationPart.SAVE);
            }
            else
            {
                NativeDataStorage.StateChange += HandleDataStorageStateChange;
                NativeDataStorage.ErrorOccurred += HandleDataStorageStateErrorOccurred;
            }


            // The handler is attached before the manager starts, so a ready event raised during
            // StartPluginManager is still received.
            PluginManager.PluginManagerIsReadyEvent += HandlePluginManagerIsReadyEvent;
            PluginManager.StartPluginManager();
        }
        else
        {
            OnPartInitialize(InitializationPart.PM);
        }
    }

    private void HandleRefreshConfigSuccessEvent()
    {
        OnRefresh();
    }

    #region callbacks

    private void HandlePluginManagerIsReadyEvent()
    {
        OnPartInitialize(InitializationPart.PM);
    }

    #endregion

    /// <summary>
    /// Leaves an existing instance alone; otherwise it takes the one in the scene or builds a new
    /// GameObject carrying this component.
    /// </summary>
    public static void InitInstance()
    {
        if (instance == null)
        {
            if (ExistsOnScene())
            {
                instance = FindObjectOfType(typeof(ApplicationInitialization)) as ApplicationInitialization;
            }
            else
            {
                instance = CreateInitializator();
            }
        }
    }

    private static ApplicationInitialization CreateInitializator()
    {
        // Passing the component type adds it to the new GameObject, and Unity then calls its
        // Start, which begins the wait for both parts.
        GameObject go = new GameObject("ApplicationInitializer", new Type[] { typeof(ApplicationInitialization) });
        return go.GetComponent<ApplicationInitialization>();
    }

    private static bool ExistsOnScene()
    {
        return FindObjectOfType(typeof(ApplicationInitialization)) != null;
    }

    #region Initialization

    private void InitializeComponentsStatic()
    {
        AdManager.InitStatic();
    }

    private void InitializeComponents()
    {
        UnitySceneManager.InitScenes();

        Performance.DevicePerformance.Instance.InitPerformance();
        IAP.StoreManager.Instance.InitInApps();

        InstalledAppsBase.Instance.InitIDList();


        StatsTrackingController.Instance.Init();


        VideoAdRequest.InitVideoAds();
        AdvertIconManager.Instance.InitIcons();

        CustomPluginAgent.Init();

        AdManager.Init();

        DevGUITools.Instance.Init();

        ParkingGame.Statistics.StatisticsManager.Instance.Init();

        GameStateAgent.Init();

        SocialAgent.Init();
        ControllerMenuSupport.ControllerMenuSupportAgent.Init();

        ValvitixAsyncMultiplayerManager.Init();
    }

    private void LeaveLoadingScene()
    {
        // The menu is loaded only from the loading scene, so finishing initialisation while
        // another scene is open does not change scenes.
        if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.LoadingSceneName))
            UnitySceneManager.LoadUnityScene(UnitySceneManager.MenuSceneName);
    }
    #endregion

    #region Events
    private void OnRefresh()
    {
        if (Refresh != null)
            Refresh();
    }

    private void OnInitialize()
    {
        // Set before the event fires, so handlers that read IsInitialized already see true.
        isInitialized = true;

        EtceteraWrapper.HideActivityView();

        if (InitializedEvent != null)
            InitializedEvent();

        LeaveLoadingScene();
    }

    /// <summary>
    /// Marks one part as ready and proceeds only when all flags are set. For example, if SAVE
    /// arrives first, flag 1 becomes true, the loop finds flag 0 still false and returns; when PM
    /// arrives, both flags are true and setup runs. A part that reports twice returns early, so
    /// setup cannot run again.
    /// </summary>
    private void OnPartInitialize(InitializationPart initialzedPart)
    {
        Debug.LogError("ApplicationInitialization OnPartInitialize initialzedPart:[" + initialzedPart + "]");
        if (initializationProggress[(int)initialzedPart] == false)
        {
            initializationProggress[(int)initialzedPart] = true;
        }
        else
        {
            return;
        }
        for (int i = 0; i < initializationProggress.Length; i++)
        {
            Debug.LogError("ApplicationInitialization InitializationPart:[" + initialzedPart + "] initializationProggress:[" + initializationProggress[i] + "]");
            if (initializationProggress[i] == false)
            {
                return;
            }
        }


        // Components are set up before OnInitialize, so InitializedEvent listeners find the
        // services already initialised.
        InitializeComponents();
        OnInitialize();
    }
    #endregion

    #region NativeDataStorage
    /// <summary>
    /// Complete, Reset and Error all count the save part as ready, so start-up continues even after
    /// a storage error; Beginning and Normal keep waiting.
    /// </summary>
    public void HandleDataStorageStateChange(NativeDataStorage.SystemState newState)
    {
        Debug.LogError("ApplicationInitialization HandleDataStorageStateChange form state:[" + currentSaveState + "] to state:[" + newState + "]");


        switch (newState)
        {
            case NativeDataStorage.SystemState.Complete:
                {
                    OnPartInitialize(InitializationPart.SAVE);
                    break;
                }
            case NativeDataStorage.SystemState.Beginning:
                break;
            case NativeDataStorage.SystemState.Normal:
                break;
            case NativeDataStorage.SystemState.Reset:
                {
                    OnPartInitialize(InitializationPart.SAVE);
                    break;
                }
            case NativeDataStorage.SystemState.Error:
                {
                    OnPartInitialize(InitializationPart.SAVE);
                    break;
                }
        }
        // Stored after the switch, so the log line above shows the old state next to the new one.
        currentSaveState = newState;
    }

    /// <summary>
    /// Any storage error also counts the save part as ready; repeated reports are ignored by
    /// OnPartInitialize.
    /// </summary>
    public void HandleDataStorageStateErrorOccurred(NativeDataStorage.ErrorType errorType)
    {
        Debug.LogError("ApplicationInitialization HandleDataStorageStateErrorOccurred errorType:[" + errorType + "]");
        OnPartInitialize(InitializationPart.SAVE);
    }
    #endregion
}
