/*
 * Rewind recording: GameStateRecorder keeps the game clock, asks every registered recorder to
 * record each tick, and on rewind seeks them back through their buffers, then resumes recording
 * from the chosen frame. IntervalFrameRecorder keeps a circular buffer of frames taken every
 * recordInterval and blends neighbouring frames on playback; ValueChangeTracker keeps a value's
 * changes over time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IObjectState { }

public interface IFrameRecord
{
    float FrameTime { get; set; }
}

public interface IObjectStateRecorder
{
    IObjectState ObjectState { get; }
    float BufferLengthSeconds { get; }
    void Reset();
    void InitObject(float bufferLengthSeconds);
    void StartRewind(float time);
    void StopRewind(float time);
    void RecordFrame(float time);
    void SetFrame(float time);
}

public class GameStateRecorder : MonoBehaviour
{
    public enum RecorderState { Idle, Recording, Rewinding }

    public static GameStateRecorder Instance { get; private set; }

    public float bufferLengthSeconds = 10f;
    public bool recordingEnabled = true;

    public event Action<RecorderState> StateChanged;

    private readonly List<IObjectStateRecorder> recorders = new List<IObjectStateRecorder>();

    public bool RecordingEnabled { get { return recordingEnabled; } }
    public RecorderState State { get; private set; }
    /// <summary>The game clock the frames are recorded against.</summary>
    public float RecordTime { get; private set; }
    /// <summary>The frame shown while rewinding.</summary>
    public float FrameTime { get; private set; }

    private void Awake()
    {
        Instance = this;
        State = recordingEnabled ? RecorderState.Recording : RecorderState.Idle;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void FixedUpdate()
    {
        if (State == RecorderState.Recording)
        {
            RecordTime += Time.fixedDeltaTime;
            foreach (IObjectStateRecorder recorder in recorders.ToArray())
            {
                recorder.RecordFrame(RecordTime);
            }
        }
    }

    public void RegisterRecorder(IObjectStateRecorder recorder)
    {
        if (!recorders.Contains(recorder))
        {
            recorder.InitObject(bufferLengthSeconds);
            recorders.Add(recorder);
        }
    }

    public void DeregisterRecorder(IObjectStateRecorder recorder)
    {
        recorders.Remove(recorder);
    }

    public void StartRewind()
    {
        if (State != RecorderState.Recording)
        {
            return;
        }
        FrameTime = RecordTime;
        foreach (IObjectStateRecorder recorder in recorders)
        {
            recorder.StartRewind(RecordTime);
        }
        ChangeState(RecorderState.Rewinding);
    }

    /// <summary>Shows the frame at the given time, kept within the recorded buffer.</summary>
    public void SetFrame(float time)
    {
        if (State != RecorderState.Rewinding)
        {
            return;
        }
        FrameTime = Mathf.Clamp(time, Mathf.Max(0f, RecordTime - bufferLengthSeconds), RecordTime);
        foreach (IObjectStateRecorder recorder in recorders)
        {
            recorder.SetFrame(FrameTime);
        }
    }

    /// <summary>Resumes play from the frame shown; what was recorded after it is dropped.</summary>
    public void StopRewind()
    {
        if (State != RecorderState.Rewinding)
        {
            return;
        }
        RecordTime = FrameTime;
        foreach (IObjectStateRecorder recorder in recorders)
        {
            recorder.StopRewind(FrameTime);
        }
        ChangeState(RecorderState.Recording);
    }

    public void Reset()
    {
        RecordTime = 0f;
        FrameTime = 0f;
        foreach (IObjectStateRecorder recorder in recorders)
        {
            recorder.Reset();
        }
        ChangeState(recordingEnabled ? RecorderState.Recording : RecorderState.Idle);
    }

    private void ChangeState(RecorderState state)
    {
        State = state;
        if (StateChanged != null) StateChanged(state);
    }
}

/// <summary>A value's changes over time; the value at a time is the last change made by then.</summary>
public class ValueChangeTracker<T>
{
    private readonly List<KeyValuePair<float, T>> changes = new List<KeyValuePair<float, T>>();
    private readonly T initialValue;

    public ValueChangeTracker() : this(default(T)) { }

    public ValueChangeTracker(T initialValue)
    {
        this.initialValue = initialValue;
    }

    /// <summary>Records a change; changes recorded later than it are dropped first.</summary>
    public void AddChange(float time, T value)
    {
        RemoveToTime(time);
        if (!EqualityComparer<T>.Default.Equals(GetValue(time), value))
        {
            changes.Add(new KeyValuePair<float, T>(time, value));
        }
    }

    public T GetValue(float time)
    {
        for (int i = changes.Count - 1; i >= 0; i--)
        {
            if (changes[i].Key <= time)
            {
                return changes[i].Value;
            }
        }
        return initialValue;
    }

    /// <summary>Drops the changes made after the given time.</summary>
    public void RemoveToTime(float time)
    {
        changes.RemoveAll(change => change.Key > time);
    }
}

public abstract class IntervalFrameRecorder<T> : MonoBehaviour, IObjectStateRecorder where T : class, IFrameRecord
{
    public float recordInterval = 0.1f;

    private int nextIndex;
    private float lastRecordTime;

    public abstract IObjectState ObjectState { get; }
    public abstract T[] Records { get; }
    public float BufferLengthSeconds { get; private set; }

    protected virtual void Awake()
    {
        if (GameStateRecorder.Instance != null)
        {
            GameStateRecorder.Instance.RegisterRecorder(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (GameStateRecorder.Instance != null)
        {
            GameStateRecorder.Instance.DeregisterRecorder(this);
        }
    }

    public virtual void Reset()
    {
    }

    public virtual void InitObject(float bufferLengthSeconds)
    {
        BufferLengthSeconds = bufferLengthSeconds;
        nextIndex = 0;
        lastRecordTime = float.NegativeInfinity;
    }

    /// <summary>
    /// Takes a frame once recordInterval has passed since the last one; a clock set back (a reset)
    /// drops the frames after it first.
    /// </summary>
    public virtual void RecordFrame(float time)
    {
        if (time < lastRecordTime)
        {
            DropFramesFrom(time);
        }
        if (time - lastRecordTime >= recordInterval)
        {
            Record(time);
        }
    }

    private void DropFramesFrom(float time)
    {
        foreach (T record in Records)
        {
            if (record.FrameTime >= time)
            {
                record.FrameTime = -1f;
            }
        }
        lastRecordTime = float.NegativeInfinity;
    }

    private void Record(float time)
    {
        T record = Records[nextIndex];
        SetRecordValue(time, ref record);
        Records[nextIndex] = record;
        nextIndex = (nextIndex + 1) % Records.Length;
        lastRecordTime = time;
    }

    /// <summary>Applies the frame at or before the time, blended towards the frame after it.</summary>
    public virtual void SetFrame(float time)
    {
        T record = null, next = null;
        foreach (T candidate in Records)
        {
            if (candidate.FrameTime < 0f)
            {
                continue;
            }
            if (candidate.FrameTime <= time && (record == null || candidate.FrameTime > record.FrameTime))
            {
                record = candidate;
            }
            if (candidate.FrameTime > time && (next == null || candidate.FrameTime < next.FrameTime))
            {
                next = candidate;
            }
        }
        if (record == null)
        {
            if (next == null)
            {
                return;
            }
            record = next;
            next = null;
        }
        float progress = next != null ? (time - record.FrameTime) / (next.FrameTime - record.FrameTime) : 0f;
        SetObjectState(record, next, progress);
    }

    /// <summary>Records the frame at the point of rewind.</summary>
    public virtual void StartRewind(float time)
    {
        Record(time);
    }

    /// <summary>Drops the frames from the time on and records on from it.</summary>
    public virtual void StopRewind(float time)
    {
        SetFrame(time);
        DropFramesFrom(time);
        Record(time);
    }

    protected abstract void SetObjectState(T record, T recordNext, float interpolationProgress);

    protected abstract void SetRecordValue(float time, ref T record);
}

/// <summary>The car wash station: its washing stage and the time left to wash.</summary>
public class CarWash : MonoBehaviour
{
    public enum CarWashState { Uninitialized, ReadyToWashPickedUp, Washing, Washed }

    public static CarWash Instance { get; private set; }

    public float washTime = 30f;
    public float leftTime;
    public CarWashState State { get; private set; }

    private void Awake()
    {
        Instance = this;
        leftTime = washTime;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        if (State == CarWashState.Washing)
        {
            leftTime = Mathf.Max(0f, leftTime - Time.deltaTime);
        }
    }

    /// <summary>Takes the stage logged for the frame's blended time and the frame's time left.</summary>
    public void SetFrame(CarWashState state, float frameTime, ValueChangeTracker<CarWashState> stateChanges, float progress, float timeLeft, float interval)
    {
        State = stateChanges.GetValue(frameTime + progress * interval);
        leftTime = timeLeft;
    }
}

/// <summary>The car being washed: its stage, whether it hangs on the wash joint, and its rigidbody.</summary>
public class CarWashCarController : MonoBehaviour
{
    public CarWash.CarWashState currentCarWashState;
    public bool enable = true;

    public bool JointConnected { get; private set; }

    public void StartRewind()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }

    public void StopRewind()
    {
        GetComponent<Rigidbody>().isKinematic = false;
    }

    public void ReapplyState(bool jointConnected, CarWash.CarWashState state)
    {
        JointConnected = jointConnected;
        currentCarWashState = state;
    }
}
