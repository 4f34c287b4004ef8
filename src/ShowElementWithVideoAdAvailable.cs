/*
 * Shows or hides an object by whether a video ad of one variant is ready. State is read from
 * VideoAdRequest after initialization and on each enable. It is also pushed by the
 * availability-change event, which carries a variant so this component can ignore the others.
 */
using UnityEngine;

public class ShowElementWithVideoAdAvailable : MonoBehaviour
{
    // should the element be active when video ads are available, or not?
    public bool stateWithVideoAdSupport = false;
    /// <summary>
    /// Selects which ad variant both the availability query and the event filter use.
    /// </summary>
    public VideoAdRequest.VideoAdVariant videoAdVariant = VideoAdRequest.VideoAdVariant.CRASH;

    void Awake()
    {
        VideoAdRequest.VideoAdAvailabilityChange += HandleVideoAdAvailabilityChange;
        if (ApplicationInitialization.IsInitialized)
        {
            Init();
        }
        else
        {
            ApplicationInitialization.InitializedEvent += Init;
        }
    }

    void OnEnable()
    {
        // we need to check this as a first time run tutorial will hit this point twice
        if (ApplicationInitialization.IsInitialized)
        {
            SetState();
        }
    }

    void OnDestroy()
    {
        VideoAdRequest.VideoAdAvailabilityChange -= HandleVideoAdAvailabilityChange;
        ApplicationInitialization.InitializedEvent -= Init;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState();
    }

    /// <summary>
    /// The event's flag is applied directly instead of querying again. For example, a CRASH
    /// component ignores an event for another variant and keeps its state.
    /// </summary>
    void HandleVideoAdAvailabilityChange(bool obj, VideoAdRequest.VideoAdVariant videoVariant)
    {
        if (videoAdVariant == videoVariant)
        {
            SetState(obj);
        }
    }

    bool DetermineState()
    {
        return VideoAdRequest.IsVideoAdAvailable(videoAdVariant);
    }

    void SetState()
    {
        SetState(DetermineState());
    }

    void SetState(bool videoAdsAvailable)
    {
        if (videoAdsAvailable)
        {
            this.gameObject.SetActive(stateWithVideoAdSupport);
        }
        else
        {
            this.gameObject.SetActive(!stateWithVideoAdSupport);
        }
    }
}
