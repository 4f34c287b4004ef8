/*
 * Records the car-wash car's state at fixed intervals and plays it back during rewind. Each
 * CarWashControllerRecord captures one frame: the wash stage, the joint and enable flags, world
 * position and rotation, rigidbody velocity and CarWash.Instance.leftTime. The
 * IntervalFrameRecorder base works through the preallocated Records array and the SetRecordValue
 * and SetObjectState overrides here. Stage changes are logged separately in a ValueChangeTracker.
 * On playback, position and rotation are blended between neighbouring records, and the stage log
 * is passed to CarWash.Instance.SetFrame.
 */
using UnityEngine;

public class CarWashControllerRecord : IFrameRecord
{
    public CarWash.CarWashState carWashState;   
    public bool jointConnected;
    public bool enable;
    public float bodyPositionX;
    public float bodyPositionY;
    public float bodyPositionZ;
    public float bodyRotationX;
    public float bodyRotationY;
    public float bodyRotationZ;
    public float bodyRotationW;
    public float velocityX;
    public float velocityY;
    public float velocityZ;

    public float time;

    public CarWashControllerRecord()
        : base()
    {
        // -1 sits below any recording time counted from 0, so it marks a slot that has not been
        // written yet.
        FrameTime = -1;
    }

    public CarWashControllerRecord(float frameTime, CarWashCarController recordedCarController)
        : this()
    {
        SetRecordValue(frameTime, recordedCarController);
    }

    public float FrameTime { get; set; }

    public void SetRecordValue(float frameTime, CarWashCarController recordedCarController)
    {
        FrameTime = frameTime;
        Rigidbody body = recordedCarController.GetComponent<Rigidbody>();
        carWashState = recordedCarController.currentCarWashState;
        jointConnected = recordedCarController.JointConnected;
        enable = recordedCarController.enable;
        
        // Position and rotation are stored as separate floats; SetObjectState rebuilds the Vector3
        // and the raw quaternion components from them.
        bodyPositionX = recordedCarController.transform.position.x;
        bodyPositionY = recordedCarController.transform.position.y;
        bodyPositionZ = recordedCarController.transform.position.z;
       

        bodyRotationX = recordedCarController.transform.rotation.x;
        bodyRotationY = recordedCarController.transform.rotation.y;
        bodyRotationZ = recordedCarController.transform.rotation.z;
        bodyRotationW = recordedCarController.transform.rotation.w;

        velocityX = body.velocity.x;
        velocityY = body.velocity.y;
        velocityZ = body.velocity.z;

        // When no CarWash exists, time keeps whatever value the record already held.
        if (CarWash.Instance != null) time = CarWash.Instance.leftTime;
    }
}



public class CarWashControllerState : IObjectState
{
    public CarWashControllerRecord[] records;

    public ValueChangeTracker<CarWash.CarWashState> carWashStateChanges;

    /// <summary>
    /// Every slot is filled up front, so the base can overwrite records in place through the ref
    /// parameter of SetRecordValue.
    /// </summary>
    public CarWashControllerState (int recordsBufferSize)
	{
        records = new CarWashControllerRecord[recordsBufferSize];
        for (int i = 0; i < recordsBufferSize; i++)
        {
            records[i] = new CarWashControllerRecord();
        }
	}
}


public class CarWashControllerStateRecorder : IntervalFrameRecorder<CarWashControllerRecord>
{
    CarWashControllerState carWashState;

    CarWashCarController carControllerObject;
    /// <summary>
    /// Starts as Uninitialized, so the first recorded frame with any other stage logs a change. A
    /// car still Uninitialized logs nothing until its stage changes.
    /// </summary>
    CarWash.CarWashState currentCurWashState = CarWash.CarWashState.Uninitialized;

    /// <summary>
    /// Scratch values reused by every SetObjectState call.
    /// </summary>
    private Quaternion bodyRotation;
    private Vector3 bodyPosition;
    private Quaternion bodyRotationNext;
    private Vector3 bodyPositionNext;

    public CarWashControllerStateRecorder()
    {
       
    }

    public override IObjectState ObjectState
    {
        get
        {
            return carWashState;
        }
    }

    public override CarWashControllerRecord[] Records
    {
        get { return carWashState.records; }
    }

    /// <summary>
    /// The base Awake is skipped here and run from Start instead, and only when recording is
    /// enabled.
    /// </summary>
    protected override void Awake()
    {
       
    }

    protected void Start()
    {
        if (GameStateRecorder.Instance != null && GameStateRecorder.Instance.RecordingEnabled)
        {
            // When recording is disabled, carControllerObject stays null and RecordFrame does
            // nothing.
            carControllerObject = GetComponent<CarWashCarController>();
            base.Awake();
        }
    }

    public override void Reset()
    {
        // Only the stage-change log is rolled back; the records array is left as it is.
        carWashState.carWashStateChanges.RemoveToTime(0);
    }

    public override void InitObject(float bufferLengthSeconds)
    {
        base.InitObject(bufferLengthSeconds);
        // For example, a 10-second buffer with recordInterval 0.3 gives CeilToInt(33.33), which is
        // 34 slots.
        carWashState = new CarWashControllerState(Mathf.CeilToInt(BufferLengthSeconds / recordInterval));

        carWashState.carWashStateChanges = new ValueChangeTracker<CarWash.CarWashState>();
    }

    public override void RecordFrame(float time)
    {
        if (carControllerObject!=null)
        {
           
            base.RecordFrame(time);

            RecordFrameContinuous(time);

            // Only changes are logged. Stages A, A, B recorded at 0.0, 0.1 and 0.2 add A at 0.0
            // and B at 0.2.
            if (currentCurWashState != carControllerObject.currentCarWashState)
            {
                currentCurWashState = carControllerObject.currentCarWashState;
                carWashState.carWashStateChanges.AddChange(time, currentCurWashState);
            }

            
        }
    }

    // applies the recorded state for the given time
    public override void SetFrame(float time)
    {      
        base.SetFrame(time);

        SetVehicleParamsState(time);     
    }

    public override void StartRewind(float time)
    {
        // The controller is told about the rewind before the base records the frame at the rewind
        // point.
        carControllerObject.StartRewind();
        // record the current frame at the point of rewind
        base.StartRewind(time);
       
    }

    public override void StopRewind(float time)
    {
        carControllerObject.StopRewind();
        // Trims the stage log at the time where play resumes, before the base stops rewinding.
        carWashState.carWashStateChanges.RemoveToTime(time);
        base.StopRewind(time);
    }

    protected override void SetObjectState(CarWashControllerRecord record, CarWashControllerRecord recordNext, float interpolationProgress)
    {
        // The flags, stage and velocity come only from the earlier record; only position and
        // rotation are blended.
        carControllerObject.ReapplyState(record.jointConnected, record.carWashState);
        carControllerObject.enable = record.enable;
           
        bodyRotation.x = record.bodyRotationX;
        bodyRotation.y = record.bodyRotationY;
        bodyRotation.z = record.bodyRotationZ;
        bodyRotation.w = record.bodyRotationW;
        
        bodyPosition.x = record.bodyPositionX;
        bodyPosition.y = record.bodyPositionY;
        bodyPosition.z = record.bodyPositionZ;
      
        // interpolate the position and rotation, if next record is available, otherwise just use current value
        if (recordNext != null)
        {
            bodyRotationNext.x = recordNext.bodyRotationX;
            bodyRotationNext.y = recordNext.bodyRotationY;
            bodyRotationNext.z = recordNext.bodyRotationZ;
            bodyRotationNext.w = recordNext.bodyRotationW;
           
            bodyPositionNext.x = recordNext.bodyPositionX;
            bodyPositionNext.y = recordNext.bodyPositionY;
            bodyPositionNext.z = recordNext.bodyPositionZ;
          
            // For example, with progress 0.25, an x going from 2 to 6 becomes 3. Quaternion.Lerp
            // normalizes its result.
            bodyPosition = Vector3.Lerp(bodyPosition, bodyPositionNext, interpolationProgress);
            bodyRotation = Quaternion.Lerp(bodyRotation, bodyRotationNext, interpolationProgress);
        }

        // In the Uninitialized and ReadyToWashPickedUp stages the transform is not written,
        // although velocity is still applied below.
        if (record.carWashState != CarWash.CarWashState.Uninitialized && record.carWashState != CarWash.CarWashState.ReadyToWashPickedUp)
        {
            carControllerObject.transform.position = bodyPosition;
            carControllerObject.transform.rotation = bodyRotation;
        }

        carControllerObject.GetComponent<Rigidbody>().velocity = new Vector3(record.velocityX, record.velocityY, record.velocityZ);

        // Gets the stage log and the record interval as well as this frame's values, so CarWash
        // can work out its own state for the frame.
        if (CarWash.Instance != null)
            CarWash.Instance.SetFrame(record.carWashState, record.FrameTime, carWashState.carWashStateChanges, interpolationProgress, record.time, recordInterval);

    }

    private void SetVehicleParamsState(float time)
    {
    }

    protected override void SetRecordValue(float time, ref CarWashControllerRecord record)
    {
       record. SetRecordValue(time, carControllerObject);
    }

    private void RecordFrameContinuous(float time)
    {
    }

   
}
