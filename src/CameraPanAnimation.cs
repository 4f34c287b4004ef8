/*
 * Pans the chase camera sideways by a fixed total angle, using a coroutine run on a MonoBehaviour
 * supplied by the caller. Animate looks up the CameraSettingsManager and CameraFreeMove singletons
 * and subscribes to their events. It starts RotationCoroutine only if both exist, free mode is off
 * and the camera is at Back or Front; otherwise it unsubscribes again. Each physics step turns the
 * camera a little until the total reaches maxValue. A user camera move, a switch to the cabin
 * camera or a position other than Back stops the coroutine and unsubscribes.
 */
using System.Collections;
using ParkingGame.Cameras;
using UnityEngine;
using CameraType = ParkingGame.Cameras.CameraType;

/// <summary>
/// Used to initiate a camera pan in the camera behind the car.
/// Animation will automatically end when user starts moving the camera.
/// </summary>
public class CameraPanAnimation
{
    private MonoBehaviour myMonoBehaviour;
    private IEnumerator rotationCoroutine;
    private float maxValue = 120; // max angle the camera will be rotated
    private float rotSpeed = 90;  // degree / sec
    /// <summary>
    /// Either +1 or -1, and it multiplies every step's angle. Left keeps +1 and Right flips it to
    /// -1.
    /// </summary>
    private int dir = 1; //direction
    /// <summary>
    /// True only between a successful RegisterToProperEvents and the next UnregisterFromEvents;
    /// Animate and EndAnimation both check it.
    /// </summary>
    private bool registered = false;

    private CameraSettingsManager cameraSettingsInstance;
    private CameraFreeMove cameraFreeMoveInstance;

    /// <summary>
    /// Private, so every instance must be given a host MonoBehaviour.
    /// </summary>
    private CameraPanAnimation() { }

    /// <summary>
    /// Camera animation used to initiate a camera pan in the camera behind the car.
    /// Animation will automatically end when user starts moving the camera.
    /// </summary>
    /// <param name="myMonoBehaviour">In order to initialize the animation the script has to start coroutines and therefore it requires MonoBehaviour instance</param>
    public CameraPanAnimation(MonoBehaviour myMonoBehaviour, CameraPanAnimationType myType)
    {
        this.myMonoBehaviour = myMonoBehaviour;
        if (myType == CameraPanAnimationType.Right) dir *= -1;
    }


    /// <summary>
    /// Method providing actually camera rotation
    /// </summary>
    private IEnumerator RotationCoroutine()
    {

        // For example, with rotSpeed 90 and fixedDeltaTime 0.02, each step adds 1.8 degrees. After
        // 66 steps the total is 118.8, still under 120, so a 67th step runs and the pan ends at
        // 120.6, overshooting by less than one step.
        float curRot = 0;
        float increase = 0;
        while(curRot < maxValue)
        {
            increase = rotSpeed * Time.fixedDeltaTime;
            curRot += increase;
            if(cameraFreeMoveInstance != null)
            {
                // Checked on every step because ResetState can set this field to null while the
                // coroutine is running.
                cameraFreeMoveInstance.AngleCameraDirectly(increase * dir, 0);  
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Initiates animation, starting the coroutine and registering necessary events
    /// </summary>
    public void Animate()
    {
        RegisterToProperEvents();
        // A fresh enumerator is made for each call, so a repeated pan starts again from 0. The
        // reference is kept so StopAnimating can pass the same object to StopCoroutine.
        rotationCoroutine = RotationCoroutine();
        // registered is false whenever either singleton was missing. The && short-circuit
        // therefore also keeps cameraSettingsInstance from being used while null.
        if(registered && cameraSettingsInstance.IsInFreeMode == false && 
            (cameraSettingsInstance.CurrentCameraPosition == RelativeCameraPosition.Back ||
            cameraSettingsInstance.CurrentCameraPosition == RelativeCameraPosition.Front)) //if the behaviour is registered to events, has the proper camera settings and is not in freemode
        {
            myMonoBehaviour.StartCoroutine(rotationCoroutine); //start the coroutine which will panning
        }
        else
        {
            Debug.LogWarning("Can't animate camera, is in freemode or is in wrong position");
            UnregisterFromEvents();
        }
    }

    /// <summary>
    /// Ends the animation: stops the pan, puts the camera back behind the car and unregisters from events
    /// </summary>
    public void EndAnimation()
    {
        // Does nothing if StopAnimating or another unregister has already run.
        if (registered == true)
        {
            // A camera at Front is turned to Back; any other position is left as it is.
            if(cameraSettingsInstance.CurrentCameraPosition == RelativeCameraPosition.Back || cameraSettingsInstance.CurrentCameraPosition == RelativeCameraPosition.Front)
            {
                cameraSettingsInstance.SetCameraPosition(RelativeCameraPosition.Back); //Make sure the camera is positioned back - consistency
            }
            StopAnimating();
        }
    }

    /// <summary>
    /// Used for resetting the object, ideal for object pool
    /// </summary>
    public void ResetState(MonoBehaviour newMonoBehaviour)
    {
        UnregisterFromEvents();
        cameraSettingsInstance = null;
        cameraFreeMoveInstance = null;
        myMonoBehaviour = newMonoBehaviour;
    }


    /// <summary>
    /// Registers the method to proper events, method also sets registered flag to true after registration.
    /// </summary>
    private void RegisterToProperEvents()
    {
        cameraSettingsInstance = CameraSettingsManager.Instance;
        cameraFreeMoveInstance = CameraFreeMove.Instance;

        if (cameraSettingsInstance != null && cameraFreeMoveInstance != null)
        {
            cameraFreeMoveInstance.CameraMoved += StopAnimating;
            cameraSettingsInstance.CameraPositionChanged += CameraSettingsInstance_CameraPositionChanged;
            cameraSettingsInstance.ExternalCameraPositionSet += CameraSettingsInstance_ExternalCameraPositionSet;
            registered = true;
        }
        else
        {
            Debug.LogWarning("Can't register the animation. Instance of CameraSettingsManager or CameraFreeMove is null");
        }
    }

    /// <summary>
    /// Unregisters the method from events and sets registered flag to false
    /// </summary>
    public void UnregisterFromEvents()
    {
        // In C#, removing a handler that was never added has no effect, so this method can run
        // whether or not registration succeeded.
        rotationCoroutine = null;
        if (cameraFreeMoveInstance != null)
            cameraFreeMoveInstance.CameraMoved -= StopAnimating;
        if (cameraSettingsInstance != null)
        {
            cameraSettingsInstance.CameraPositionChanged -= CameraSettingsInstance_CameraPositionChanged;
            cameraSettingsInstance.ExternalCameraPositionSet -= CameraSettingsInstance_ExternalCameraPositionSet;
        }
        registered = false;
    }

    /// <summary>
    /// Used for stopping the animation, stops the coroutine and unregisters the behavior
    /// </summary>
    private void StopAnimating()
    {

        // StopCoroutine must be called on the same host with the same enumerator that started it,
        // so both are checked for null.
        if (myMonoBehaviour != null && rotationCoroutine != null)
            myMonoBehaviour.StopCoroutine(rotationCoroutine);
        UnregisterFromEvents();
    }

    #region EventMethods

    /// <summary>
    /// The two checks are separate. A change to Cabin at a non-Back position calls StopAnimating
    /// twice: the first call stops the coroutine and clears rotationCoroutine, and the second only
    /// unsubscribes again.
    /// </summary>
    private void CameraSettingsInstance_CameraPositionChanged(RelativeCameraPosition arg1, CameraType arg2)
    {
        if (arg2 == CameraType.Cabin)
        {
            StopAnimating();
        }
        if (arg1 != RelativeCameraPosition.Back)
        {
            StopAnimating();
        }
    } //End of register CameraPositionChanged

    private void CameraSettingsInstance_ExternalCameraPositionSet(RelativeCameraPosition obj)
    {
        if (obj != RelativeCameraPosition.Back)
        {
            StopAnimating();
        }
    }

    //End of register Camera position set event

    #endregion EventMethods
}

public enum CameraPanAnimationType
{
    Left,
    Right
}
