// Stand-in for the Unity engine (UnityEngine): its object model and the few types that Lumaheim calls. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the Unity object model, with a hierarchy, components and messages sent by
    /// reflection, plus the few engine types used; nothing is drawn.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        /// <summary>
        /// Ignores worldPositionStays; the copy keeps the name without (Clone), component fields
        /// are copied shallowly so references still point at the originals, and no Awake or
        /// OnEnable is sent, all unlike Unity.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) => original.Copy(parent);
        /// <summary>
        /// Destroys at once, where Unity defers destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj) { if (obj) obj.Destroyed(); }
        private protected virtual void Destroyed() => destroyed = true;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new();
        private bool active = true;
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        private T Attach<T>(T component) where T : Component { component.gameObject = this; components.Add(component); return component; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Sends Awake even on an inactive object, where Unity waits until the object is first
        /// activated.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type));
            component.Send("Awake");
            if (component is Behaviour behaviour && behaviour.isActiveAndEnabled) component.Send("OnEnable");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => !includeInactive && !activeInHierarchy ? Array.Empty<T>()
            : components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy; active = value;
            if (was != activeInHierarchy) Notify(value ? "OnEnable" : "OnDisable");
        }

        private void Notify(string message)
        {
            foreach (var component in components.ToArray()) if (component is Behaviour { enabled: true }) component.Send(message);
            foreach (var child in transform.children.ToArray()) if (child.gameObject.active) child.gameObject.Notify(message);
        }

        public void BroadcastMessage(string message)
        {
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(false)) if (behaviour.enabled) behaviour.Send(message);
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name, transform.GetType()) { active = active };
            foreach (var component in components) if (component != transform) copy.Attach(component.Copy());
            foreach (var child in transform.children) child.gameObject.Copy(copy.transform);
            copy.transform.SetParent(parent);
            return copy;
        }

        internal void Remove(Component component) => components.Remove(component);

        private protected override void Destroyed()
        {
            if (activeInHierarchy) Notify("OnDisable");
            var all = GetComponentsInChildren<Component>(true);
            foreach (var component in all) component.Send("OnDestroy");
            foreach (var component in all) component.destroyed = component.gameObject.destroyed = true;
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent) if (t.GetComponent<T>() is T found) return found;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        internal Component Copy() => (Component)MemberwiseClone();

        private protected override void Destroyed()
        {
            if (this is Behaviour { isActiveAndEnabled: true }) Send("OnDisable");
            Send("OnDestroy"); destroyed = true; gameObject.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Transform root => parent ? parent.root : this;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches direct children by name only, where Unity also accepts paths such as a/b.
        /// </summary>
        public Transform Find(string name) => children.Find(child => child.gameObject.name == name);
        public void SetParent(Transform value) { parent?.children.Remove(this); parent = value; value?.children.Add(this); }
        public int GetSiblingIndex() => parent.children.IndexOf(this);
        public void SetSiblingIndex(int index) { parent.children.Remove(this); parent.children.Insert(index, this); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta;
    }

    public class Camera : Behaviour { }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 zero => new(0f, 0f);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 operator /(Vector3 v, float d) => new(v.x / d, v.y / d, v.z / d);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public struct Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
    {
        public float time = time, value = value, inTangent = inTangent, outTangent = outTangent;
    }

    public sealed class AnimationCurve(params Keyframe[] keys)
    {
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                Keyframe a = keys[i - 1], b = keys[i];
                float d = b.time - a.time, s = (time - a.time) / d, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * d * a.outTangent
                    + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * d * b.inTangent;
            }
            return keys[^1].value;
        }
    }

    public enum RenderTextureFormat { RHalf }

    public sealed class RenderTexture : Object
    {
        public static RenderTexture active;
        public void Release() { }
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Direct3D11;
        /// <summary>
        /// Ignores the format: only a Null device reports no support, whereas Unity asks the device
        /// about that format.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => graphicsDeviceType != Rendering.GraphicsDeviceType.Null;
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    public static class Time
    {
        /// <summary>
        /// A plain field that callers advance; in Unity it is read-only and the engine advances it.
        /// </summary>
        public static float unscaledTime;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string, not the system clipboard that Unity reads and writes.
        /// </summary>
        public static string systemCopyBuffer = "";
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11, Null }
}
