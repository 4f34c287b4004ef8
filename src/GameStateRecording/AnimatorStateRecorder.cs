/*
 * Records an Animator's layer-0 state over time so gameplay can be rewound and replayed, and can
 * optionally record the object's absolute transform too. Awake registers the component with
 * GameStateRecorder.Instance straight away when recording is enabled. Otherwise a coroutine checks
 * once per frame until an instance exists, then registers. Once InitObject has built the trackers,
 * RecordFrame stores the state hash and normalized time at each recorded time. SetFrame seeks the
 * animator to those stored values, and StopRewind resumes normal play from them. OnDestroy
 * deregisters the recorder.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Time-keyed tracks for one animator; the position, rotation and scale tracks only receive changes
/// while recordTransform is set.
/// </summary>
public class AnimatorState : IObjectState
{
    public ValueChangeTracker<float> stateNormalizedTime;
    public ValueChangeTracker<int> stateHash;
    public ValueChangeTracker<Vector3> position;
    public ValueChangeTracker<Quaternion> rotation;
    public ValueChangeTracker<Vector3> scale;
}

namespace GameStateRecording
{
    public class AnimatorStateRecorder : MonoBehaviour, IObjectStateRecorder
    {
        private AnimatorState animatorState;
        private Animator animator;
        private Transform objectTransform;

        public bool recordTransform = false; // used to record animation with absolute transforms, default disabled

        public IObjectState ObjectState
        {
            get
            {
                return animatorState;
            }
        }
        
        public float BufferLengthSeconds { get; private set; }

        void Awake()
        {
            objectTransform = transform;

            if (GameStateRecorder.Instance != null && GameStateRecorder.Instance.RecordingEnabled)
            {
                Init();
            }
            else
            {
                StartCoroutine("WaitForGameStateRecorder");
            }
        }
        
        /// <summary>
        /// Started by name, so this method name must stay in step with the string passed in Awake.
        /// </summary>
        IEnumerator WaitForGameStateRecorder()
        {
            while (GameStateRecorder.Instance == null)
            {
                yield return new WaitForEndOfFrame();
            }
            Init();
        }

        void Init()
        {
            // Returns null when there is no Animator component; RecordFrame then records nothing.
            animator = GetComponent<Animator>();
            GameStateRecorder.Instance.RegisterRecorder(this);
        }

        void OnDestroy()
        {
            if (GameStateRecorder.Instance != null)
            {
                GameStateRecorder.Instance.DeregisterRecorder(this);
            }
        }

        public void Reset()
        {
            // Only the state-hash and normalized-time tracks are rolled back to time 0; the
            // transform tracks are left untouched.
            animatorState.stateHash.RemoveToTime(0f);
            animatorState.stateNormalizedTime.RemoveToTime(0f);
        }

        public void InitObject(float bufferLengthSeconds)
        {
            BufferLengthSeconds = bufferLengthSeconds;
            animatorState = new AnimatorState();
            // Seeded with the state the animator is in at init time, while normalized time starts
            // at 0. InitObject therefore needs animator to be assigned first.
            animatorState.stateHash = new ValueChangeTracker<int>(animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            animatorState.stateNormalizedTime = new ValueChangeTracker<float>(0);
            // The transform tracks are created and seeded even when recordTransform is false, but
            // they are only written and read when it is true.
            animatorState.position = new ValueChangeTracker<Vector3>(objectTransform.position);
            animatorState.rotation = new ValueChangeTracker<Quaternion>(objectTransform.rotation);
            animatorState.scale = new ValueChangeTracker<Vector3>(objectTransform.localScale);
        }

        public void StartRewind(float time)
        {
            // Takes the animator out of its playback mode before the frame at the rewind point is
            // stored.
            animator.StopPlayback();

            RecordFrame(time);
        }

        public void StopRewind(float time)
        {
            // disable and enable the animator, to allow the animation length to be set correctly after time jump
            animator.enabled = false;
            animator.enabled = true;

            // Resumes play on layer 0 from the stored state at time, so the clip carries on from
            // the rewound point.
            animator.Play(animatorState.stateHash.GetValue(time), 0, animatorState.stateNormalizedTime.GetValue(time));
        }

        public void RecordFrame(float time)
        {
            if (animator != null)
            {
                AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);

                animatorState.stateHash.AddChange(time, currentState.fullPathHash);
                animatorState.stateNormalizedTime.AddChange(time, currentState.normalizedTime);

                // optional absolute transform recording
                if (recordTransform)
                {
                    animatorState.position.AddChange(time, objectTransform.position);
                    animatorState.rotation.AddChange(time, objectTransform.rotation);
                    animatorState.scale.AddChange(time, objectTransform.localScale);
                }
            }
        }

        public void SetFrame(float time)
        {
            // Normalized time is the fraction of the state played so far, so 0.5 seeks halfway
            // through the clip; values above 1 count completed loops.
            animator.Play(animatorState.stateHash.GetValue(time), 0, animatorState.stateNormalizedTime.GetValue(time));
            animator.Update(0.01f); // used to move animation to proper position

            // optional absolute transform playback
            if (recordTransform)
            {
                objectTransform.position = animatorState.position.GetValue(time);
                objectTransform.rotation = animatorState.rotation.GetValue(time);
                objectTransform.localScale = animatorState.scale.GetValue(time);
            }
        }
    }
}
