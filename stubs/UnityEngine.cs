// Stand-in for the Unity engine, which cannot be had here: only the members the plugin calls, with a
// plain frame loop (EngineLoop) that the host drives. Not Unity's code; written from the plugin's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue) =>
            values.TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// Values live only in memory for this run, while Unity keeps PlayerPrefs on disk between
        /// runs.
        /// </summary>
        public static void SetString(string key, string value) => values[key] = value;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this * (1f / m) : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    /// <summary>A rotation kept as its Euler angles in degrees, applied in Unity's order Z, X, Y.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { eulerAngles = new Vector3(x, y, z) };

        internal Vector3 Forward
        {
            get
            {
                double pitch = eulerAngles.x * Math.PI / 180.0, yaw = eulerAngles.y * Math.PI / 180.0;
                return new Vector3((float)(Math.Cos(pitch) * Math.Sin(yaw)), (float)-Math.Sin(pitch),
                    (float)(Math.Cos(pitch) * Math.Cos(yaw)));
            }
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// The maximum itself is never returned here, while Unity's float Range can return it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 304
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        /// <summary>Keys are pressed for one frame by the host: down and held in that frame.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
    }

    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent) =>
            EngineLoop.Clone(original, parent, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            EngineLoop.Clone(original, null, position, rotation);

        /// <summary>Takes effect at the end of the frame in which the delay has passed.</summary>
        public static void Destroy(Object obj, float t = 0f) => EngineLoop.pendingDestroys.Add((obj, Time.time + t));
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            if (activeInHierarchy) EngineLoop.Wake(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.Find(c => c is T && !c.destroyed) as T;

        /// <summary>Activating an object wakes its components that have not woken yet.</summary>
        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy) WakeAll();
        }

        internal void SetActiveSilently(bool value) => active = value;

        internal void WakeAll()
        {
            foreach (var c in components.ToArray()) EngineLoop.Wake(c);
            foreach (Transform child in transform) child.gameObject.WakeAll();
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal void Attach(GameObject owner) => gameObject = owner;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once; the loop resumes it in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            EngineLoop.Advance(coroutine);
            if (!coroutine.done) EngineLoop.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles => localRotation.eulerAngles;

        /// <summary>World position: the parents' positions added up (their rotation and scale are not applied).</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation
        {
            // Parents' rotations are not combined in. In Unity, rotation is the world rotation, so
            // here both it and forward are only the local ones.
            get => localRotation;
            set => localRotation = value;
        }

        public Vector3 forward => localRotation.Forward;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only direct children with exactly that name are found. Unity's Find also takes a path
        /// such as "a/b" down the hierarchy.
        /// </summary>
        public Transform Find(string childName) => children.Find(c => c.name == childName);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            // Local position, rotation and scale are kept, so the world position moves with the
            // new parent. Unity's SetParent keeps the world position by default and changes the
            // local values instead.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels] };

        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, spread, dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode;

        /// <summary>Writes what plays, as heard through a low-pass filter on the same object if it has one.</summary>
        public void Play()
        {
            var filter = GetComponent<AudioLowPassFilter>();
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "[Sound] {0} at {1}: clip={2} volume={3:F3} pitch={4:F2} blend={5:F2} spread={6:F0} maxDistance={7:F0} cutoff={8}",
                name, transform.position, clip?.name, volume, pitch, spatialBlend, spread, maxDistance,
                filter == null ? "none" : filter.cutoffFrequency.ToString("F0", CultureInfo.InvariantCulture)));
        }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float lowpassResonanceQ = 1f;
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the image's size from a PNG header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only the size is read and no pixels are decoded. A JPG, which Unity also loads,
            // gives false here.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = ReadBigEndian(data, 16);
            height = ReadBigEndian(data, 20);
            return true;
        }

        private static int ReadBigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored, so the sprite holds only its texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture };
    }

    public struct LayerMask
    {
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece", "terrain" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (bits, l) => bits | 1 << l);
    }

    public static class Physics
    {
        private static readonly List<(Vector3 min, Vector3 max, int layer)> boxes = new List<(Vector3, Vector3, int)>();

        /// <summary>The host places an axis-aligned box obstacle on a layer.</summary>
        public static void AddBox(Vector3 center, Vector3 size, string layerName = "Default") =>
            boxes.Add((center - size * 0.5f, center + size * 0.5f, LayerMask.NameToLayer(layerName)));

        public static void ClearBoxes() => boxes.Clear();

        /// <summary>True when the ray meets a box on a layer in the mask within maxDistance (slab test).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            foreach (var box in boxes)
            {
                if ((layerMask & 1 << box.layer) == 0) continue;
                float[] lo = { box.min.x, box.min.y, box.min.z }, hi = { box.max.x, box.max.y, box.max.z };
                // Since near starts at 0, an origin inside a box counts as a hit, whereas Unity's
                // Raycast misses colliders that contain the origin. Also, t counts in lengths of
                // the direction as given, unnormalised, while Unity measures maxDistance in world
                // units along the normalised direction.
                float near = 0f, far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(d[i]) < 1e-6f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) far = -1f;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The engine's loop, for the host: each frame advances Time.time, calls Update then LateUpdate
    /// of the active behaviours that declare them, resumes coroutines, then carries out due Destroys.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Component> behaviours = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            Time.time += deltaTime;
            Input.pressed = new HashSet<KeyCode>(keys);
            Call("Update");
            Call("LateUpdate");
            Input.pressed.Clear();

            // Coroutines resume after LateUpdate here, while Unity resumes them between Update and
            // LateUpdate.
            foreach (var c in coroutines.ToArray())
                if (Time.time >= c.resumeAt) Advance(c);
            coroutines.RemoveAll(c => c.done);

            var due = pendingDestroys.Where(p => Time.time >= p.at).ToList();
            pendingDestroys.RemoveAll(due.Contains);
            foreach (var p in due) DestroyNow(p.obj);
        }

        /// <summary>Frames of 0.05 s until the given time has passed.</summary>
        public static void Wait(float seconds)
        {
            for (float end = Time.time + seconds; Time.time < end - 1e-4f;) Frame(0.05f);
        }

        private static void Call(string method)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                FindMethod(b.GetType(), method)?.Invoke(b, null);
            }
        }

        private static MethodInfo FindMethod(Type type, string method)
        {
            for (; type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Wake(Component component)
        {
            if (component.awoken) return;
            component.awoken = true;
            behaviours.Add(component);
            // Only Awake is called. Start and OnEnable, which Unity also calls, are never looked
            // up.
            FindMethod(component.GetType(), "Awake")?.Invoke(component, null);
        }

        internal static void Advance(Coroutine c)
        {
            // A coroutine stops here only when its owner is destroyed. Unity also stops it when
            // the owner's object is deactivated.
            if (c.owner.destroyed || !c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            // Any yielded value other than WaitForSeconds waits one frame, a yielded Coroutine
            // included. Unity waits for a yielded Coroutine to finish.
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                FindMethod(c.GetType(), "OnDestroy")?.Invoke(c, null);
                behaviours.Remove(c);
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Copies an object with its components, field by field, and its children. Serializable
        /// plain classes in fields are copied too; references to other objects are kept.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var copy = CloneGameObject(original, parent);
            copy.name = original.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) copy.WakeAll();
            return copy;
        }

        private static GameObject CloneGameObject(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name);
            copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Skip(1))
            {
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                // Every field is copied, private and unserialized ones included, while Unity
                // copies only serialized fields. Serializable objects are copied one level deep,
                // not fully as in Unity. References to objects inside the copied hierarchy still
                // point at the originals, where Unity repoints them to the copies.
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                        field.SetValue(c, CopyValue(field.GetValue(component)));
                c.Attach(copy);
                copy.components.Add(c);
            }
            copy.SetActiveSilently(source.activeSelf);
            foreach (Transform child in source.transform) CloneGameObject(child.gameObject, copy.transform);
            return copy;
        }

        private static object CopyValue(object value)
        {
            if (value == null || value is Object || value is string || !value.GetType().IsClass || !value.GetType().IsSerializable)
                return value;
            return typeof(object).GetMethod("MemberwiseClone", Members).Invoke(value, null);
        }
    }
}
