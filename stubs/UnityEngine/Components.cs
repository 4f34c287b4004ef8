/*
 * Stand-in for the Unity engine's built-in components (renderers, materials, physics bodies and
 * colliders, an orthographic camera, lights, the animator, audio) and the attributes the scripts
 * carry. They hold the state the scripts read and write; nothing is drawn, simulated or heard.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        /// <summary>The texture slots of the material's shader; a slot exists once it has been set.</summary>
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// A slot counts only once SetTexture has stored it here, unlike Unity, where HasProperty
        /// reports any property of the material's shader.
        /// </summary>
        public bool HasProperty(string name) { return textures.ContainsKey(name); }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Mesh : Object { }
    public class MeshFilter : Component { public Mesh sharedMesh = new Mesh(); }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>Size of the drawn mesh before scaling; the host or the sprite text sets it.</summary>
        public Vector3 size = Vector3.one;
        /// <summary>
        /// The box is centred on the transform position and ignores rotation, unlike Unity, which
        /// gives the world bounds of the mesh.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale)); } }
    }

    public class MeshRenderer : Renderer { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        /// <summary>
        /// A bare Collider gives zero-size bounds at its position, unlike Unity, which gives the
        /// collider's world bounds.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
    }

    /// <summary>An orthographic camera looking along +z; screen (0,0) is its bottom-left corner.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// With no camera tagged MainCamera, this stub falls back to any camera, unlike Unity,
        /// which returns null.
        /// </summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? FindObjectOfType<Camera>(); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return new Vector3(local.x / unitsPerPixel + Screen.width / 2f, local.y / unitsPerPixel + Screen.height / 2f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return transform.TransformPoint(new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z));
        }
    }

    public class Light : Behaviour
    {
        public float shadowBias = 0.05f;
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public int shortNameHash;
        public float normalizedTime;
        public float length;
    }

    /// <summary>Plays one state per layer; a state's normalized time runs from 0 to 1 over its length.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>Length in seconds of every state, as the host sets it.</summary>
        public float stateLength = 1f;
        readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();

        /// <summary>
        /// The hash differs from Unity's, so hashes saved from Unity will not match the ones made
        /// here.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = 23;
                foreach (char ch in name) hash = hash * 31 + ch;
                return hash;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layers.TryGetValue(layerIndex, out AnimatorStateInfo info);
            info.length = stateLength;
            return info;
        }

        public void Play(string stateName, int layer = 0, float normalizedTime = 0f) { Play(StringToHash(stateName), layer, normalizedTime); }

        public void Play(int stateNameHash, int layer = 0, float normalizedTime = 0f)
        {
            layers[layer] = new AnimatorStateInfo { fullPathHash = stateNameHash, shortNameHash = stateNameHash, normalizedTime = normalizedTime, length = stateLength };
        }

        public void StopPlayback() { }

        public void Update(float deltaTime)
        {
            foreach (int layer in layers.Keys.ToArray())
            {
                AnimatorStateInfo info = layers[layer];
                info.normalizedTime += deltaTime * speed / stateLength;
                layers[layer] = info;
            }
        }

        void Update() { Update(Time.deltaTime); }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool ignoreListenerPause;
        public bool ignoreListenerVolume;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// A clip with a positive length keeps playing until Stop is called, unlike Unity, which
        /// stops a clip that is not looping at its end.
        /// </summary>
        void Update() { if (isPlaying && !loop && clip != null && clip.length <= 0f) isPlaying = false; }
    }

    public static class Graphics
    {
        public static Rendering.GraphicsTier activeTier = Rendering.GraphicsTier.Tier3;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize = 4096;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class Space : Attribute { }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1, Tier2, Tier3 }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}
