/*
 * Stand-in for the Unity engine (UnityEngine.dll), which no registry serves. It holds only the
 * members the mod calls: objects, game objects and components, coroutines, time, vectors and a
 * web request. Engine.Tick is this stand-in's own player loop: a host calls it once per frame to
 * advance time, run Start on new behaviours, then Update on every live one and step the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        public static void Tick()
        {
            Time.time += Time.deltaTime;
            // Only activeSelf is checked, so a behaviour under an inactive parent still gets Start
            // and Update, unlike Unity, which goes by activeInHierarchy.
            List<MonoBehaviour> active = Live.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeSelf).ToList();
            foreach (MonoBehaviour behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in active)
                behaviour.Call("Update");
            foreach (Coroutine coroutine in Running.ToList())
                coroutine.Step();
            Running.RemoveAll(c => c.Done);
        }

        /// <summary>Unloads the scene: forgets every coroutine and every object not kept by DontDestroyOnLoad.</summary>
        public static void Reset()
        {
            Live.RemoveAll(o => !(o as GameObject ?? ((Component)o).gameObject).kept);
            Running.Clear();
            Time.time = 0f;
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;
        internal bool kept;

        public static void DontDestroyOnLoad(Object target) => (target as GameObject ?? ((Component)target).gameObject).kept = true;

        /// <summary>
        /// Inactive game objects and components on them are returned here, unlike Unity's
        /// FindObjectOfType, which skips inactive objects by default.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => Engine.Live.OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)((Object)original).MemberwiseClone();
            GameObject copy = new GameObject(source?.name ?? original.name);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (source != null)
                foreach (Component component in source.components.Where(c => !(c is Transform)))
                    copy.AddComponent(component.GetType());
            return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction takes effect at once here, while Unity defers Destroy until the end of
            // the current frame.
            obj.destroyed = true;
            Engine.Live.Remove(obj);
            if (obj is GameObject gameObject)
                foreach (Component component in gameObject.components) Destroy(component);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Live.Add(this);
            AddComponent(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Engine.Live.Add(component);
            // Awake and OnEnable run here even on an inactive game object, while Unity waits until
            // the object becomes active.
            component.Call("Awake");
            if (component is Behaviour behaviour && behaviour.enabled) component.Call("OnEnable");
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>
        /// Inactive children and destroyed components are included here, unlike Unity's
        /// parameterless GetComponentsInChildren, which leaves out inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal void Call(string method)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null) { info.Invoke(this, null); return; }
            }
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// position and localPosition are separate fields here: setting one, or reparenting, does
        /// not update the other. Unity keeps them in step through the parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        /// <summary>Puts the transform back at its parent's origin, unrotated and unscaled.</summary>
        public void Reset()
        {
            localPosition = Vector3.zero;
            localScale = new Vector3(1f, 1f, 1f);
            rotation = Quaternion.identity;
            position = parentTransform?.position ?? Vector3.zero;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.Done) Engine.Running.Add(coroutine);
            return coroutine;
        }
    }

    public class YieldInstruction { }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        public float time { get; private set; }

        public void SetInteger(int id, int value) => integers[id] = value;
        public int GetInteger(int id) => integers.TryGetValue(id, out int value) ? value : 0;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        /// <summary>
        /// Only the clock advances; no state machine or transition is evaluated, unlike Unity's
        /// Animator.Update.
        /// </summary>
        public void Update(float deltaTime) => time += deltaTime;
    }

    /// <summary>Assets a host has put under a path, as the game's Resources folders hold them.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out Object asset) ? asset as T : null;
        /// <summary>
        /// Does nothing and returns void here, unlike Unity, which returns an AsyncOperation and
        /// frees unreferenced assets.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Runs an iterator one step per frame, waiting on whatever it yields.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waiting;
        public bool Done { get; private set; }

        internal Coroutine(IEnumerator routine) => stack.Push(routine);

        internal void Step()
        {
            if (Waiting()) return;
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested && !(current is WWW)) { stack.Push(nested); continue; }
                waiting = current is WaitForSeconds wait ? Time.time + wait.seconds : current;
                return;
            }
            Done = true;
        }

        private bool Waiting()
        {
            switch (waiting)
            {
                case float until: return Time.time < until;
                case WWW request: return !request.isDone;
                case Coroutine other: return !other.Done;
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Downloads an http(s) or file: URL in the background.</summary>
    public class WWW : IDisposable, IEnumerator
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task<string> download;

        public WWW(string url)
        {
            this.url = url;
            Uri uri = new Uri(url);
            download = uri.IsFile ? Task.Run(() => File.ReadAllText(uri.LocalPath)) : Client.GetStringAsync(uri);
        }

        public string url { get; }
        public bool isDone => download.IsCompleted;
        public string error => !isDone ? null : download.IsFaulted ? download.Exception.GetBaseException().Message : download.IsCanceled ? "cancelled" : null;
        public string text => isDone && error == null ? download.Result : "";

        public void Dispose() { }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !isDone;
        void IEnumerator.Reset() { }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// Each Tick is a fixed step of 1/60 second, whereas Unity measures deltaTime from each
        /// frame's real duration.
        /// </summary>
        public static float deltaTime = 1f / 60f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Math.Clamp((value - a) / (b - a), 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        /// <summary>
        /// NextDouble never reaches 1, so value and the float Range exclude their upper end, which
        /// Unity's versions include.
        /// </summary>
        public static float value => (float)Source.NextDouble();
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : Source.Next(min, max);
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>
        /// Velocity changes at once using deltaTime, while Unity applies forces on the next physics
        /// step over fixedDeltaTime.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) =>
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force : force * Time.deltaTime / (mode == ForceMode.Force ? mass : 1f);

        public void AddRelativeTorque(Vector3 torque) => angularVelocity += transform.rotation * torque / mass;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0f, 1f, 0f);
        public static Color magenta => new Color(1f, 0f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { Vector3 v = this; v.Normalize(); return v; } }
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float SqrMagnitude(Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;

        public void Normalize()
        {
            float length = magnitude;
            this = length > 1e-5f ? this / length : zero;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => SqrMagnitude(a - b) < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? new Vector2(x / magnitude, y / magnitude) : new Vector2(0f, 0f);
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis.Normalize();
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            Quaternion q = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Cross(u, v);
            return v + q.w * t + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
}

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId;
    }

    /// <summary>The server side of the lobby: its open connections.</summary>
    public static class NetworkServer
    {
        public static bool active;
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private static readonly HashSet<GameObject> LocalPlayers = new HashSet<GameObject>();

        /// <summary>Whether this object is the local player's; it holds for every behaviour on it.</summary>
        public bool isLocalPlayer
        {
            get => LocalPlayers.Contains(gameObject);
            set { if (value) LocalPlayers.Add(gameObject); else LocalPlayers.Remove(gameObject); }
        }
    }
}
