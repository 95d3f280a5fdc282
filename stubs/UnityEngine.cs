// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI), which cannot be had here. It holds
// only the members that src/ and the example call: scene objects, transforms, maths, sphere
// colliders, and plain holders for what a renderer, sound device or UI toolkit would use. The
// Engine class plays the engine's own part and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a GameObject can be copied here, because a component passed in fails the cast.
        /// Unity instead copies that component's object and returns the copy's component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Copies the whole hierarchy; a field that points into it then points at the copy's part.
            var map = new Dictionary<Object, Object>();
            var copy = GameObject.Copy((GameObject)(Object)original, null, map);
            copy.name += "(Clone)";
            foreach (var part in map.Values.OfType<Component>())
                for (var type = part.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(part) is Object target && map.TryGetValue(target, out var mapped))
                            field.SetValue(part, mapped);
            return (T)(Object)copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            var transform = ((GameObject)(Object)copy).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Only a GameObject is accepted here, and a component fails the cast, while Unity removes
        /// just that component. Removal waits until the frame's LateUpdate calls are done.
        /// </summary>
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);

        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        /// <summary>
        /// Any string is taken as a tag here, while Unity throws for a tag not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. OnEnable and OnDisable are never sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Adding a part runs nothing here: Awake and OnEnable are never sent, and Start waits for
        /// the next frame. Unity sends Awake and OnEnable at once when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children and their parts are included here, while Unity by default leaves out
        /// inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.Attach(parent);
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Whatever the routine yields is ignored, and it simply resumes once a frame. In Unity a
        /// yielded wait delays the next step, and StartCoroutine returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        internal override Component Clone()
        {
            var clone = (MonoBehaviour)base.Clone();
            clone.started = false;
            return clone;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// This matches a direct child's name only. Unity's Find also follows a path such as a/b
        /// through descendants.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), Inverse(parent.lossyScale));
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        // Keeps the world position, rotation and scale, as the engine does by default.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            Attach(newParent);
            position = worldPosition;
            rotation = worldRotation;
            localScale = newParent == null ? worldScale : Vector3.Scale(worldScale, Inverse(newParent.lossyScale));
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);

        static Vector3 Inverse(Vector3 v) => new Vector3(1 / v.x, 1 / v.y, 1 / v.z);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var toTarget = target - current;
            return toTarget.magnitude <= maxDistanceDelta ? target : current + toTarget / toTarget.magnitude * maxDistanceDelta;
        }

        /// <summary>
        /// This prints four decimals, more than Unity's default format shows.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x:F4}, {y:F4}, {z:F4})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = 2 * Vector3.Cross(axis, v);
            return v + q.w * t + Vector3.Cross(axis, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        // Turns the forward axis (z) onto the given direction, keeping the world's up (y) upward.
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            if (f.magnitude == 0) return identity;
            var r = Vector3.Cross(new Vector3(0, 1, 0), f);
            r = r.magnitude > 1e-6f ? r.normalized : new Vector3(1, 0, 0);
            var u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z, s;
            if (trace > 0)
            {
                s = MathF.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa = 1 - t, wb = t;
            if (dot < 0.9995f)
            {
                float angle = MathF.Acos(dot), sin = MathF.Sin(angle);
                wa = MathF.Sin((1 - t) * angle) / sin;
                wb = MathF.Sin(t * angle) / sin;
            }
            var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180f;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => MathF.Abs(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// The maximum is never returned here, since NextDouble stays below one. Unity's float
        /// Range can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime, time;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// This gives the program's own folder, while Unity gives the project's Assets folder in
        /// the editor.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        public static int targetFrameRate = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        /// <summary>
        /// Triangle indices are not checked against the vertices here. Unity rejects indices that
        /// point past the last vertex.
        /// </summary>
        public int[] triangles;

        // Normals serve only the renderer, which this stand-in does not have.
        public void RecalculateNormals()
        {
        }
    }

    public class Material : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// This is a plain field that stays null until assigned. Unity's mesh getter creates a mesh
        /// when none is assigned, and otherwise hands back a copy of the shared one.
        /// </summary>
        public Mesh mesh;
    }

    public class MeshRenderer : Behaviour
    {
        public Material material;
    }

    public class LineRenderer : Behaviour
    {
        public Material material;
        readonly Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
    }

    // No sound device: what was played, and at which pitch, is kept in played.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public string played = "";
        public void Play() => PlayOneShot(clip);
        public void PlayOneShot(AudioClip sound) => played += FormattableString.Invariant($"{sound?.name}@{pitch:F2} ");
    }

    public class Collider : Behaviour
    {
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get
            {
                var scale = transform.lossyScale;
                return radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            }
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        // The nearest enabled sphere collider on a layer in the mask; a ray starting inside one
        // does not hit it.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (var sphere in Engine.Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                var fromCentre = ray.origin - sphere.transform.position;
                float b = Vector3.Dot(fromCentre, ray.direction), c = Vector3.Dot(fromCentre, fromCentre) - sphere.worldRadius * sphere.worldRadius;
                if (c < 0 || b * b - c < 0) continue;
                float distance = -b - MathF.Sqrt(b * b - c);
                if (distance >= 0 && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.point = ray.origin + ray.direction * distance;
                }
            }
            return nearest < float.MaxValue;
        }
    }

    // The engine's own part, for the example to call: runs frames and ends the run.
    public static class Engine
    {
        static readonly Stopwatch clock = new Stopwatch();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();

        public static void Run(double seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            do Frame(); while (clock.Elapsed.TotalSeconds < end);
        }

        public static void Quit()
        {
            foreach (var behaviour in GameObject.all.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.started).ToList())
                Call(behaviour, "OnDestroy");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Resume(routine)) routines.Add((owner, routine));
        }

        internal static IEnumerable<SphereCollider> Colliders() =>
            GameObject.all.SelectMany(g => g.components.OfType<SphereCollider>()).Where(Runs);

        static List<MonoBehaviour> Live() => GameObject.all.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(Runs)
            .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();

        // Only enabled parts of objects active in the hierarchy take part in a frame.
        static bool Runs(Behaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        static void Frame()
        {
            if (Time.frameCount++ == 0) clock.Start();
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;

            Triggers();
            var live = Live();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in live.Where(Runs))
                Call(behaviour, "Update");
            foreach (var (owner, routine) in routines.ToList())
                if (!owner.gameObject.activeInHierarchy || !Resume(routine))
                    routines.Remove((owner, routine));
            foreach (var behaviour in Live().Where(b => b.started))
                Call(behaviour, "LateUpdate");
            foreach (var gameObject in doomed)
                Remove(gameObject);
            doomed.Clear();

            double wait = Application.targetFrameRate > 0 ? now + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds : 0;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        // Sends OnTriggerEnter and OnTriggerExit to both objects as two colliders start or stop overlapping.
        static void Triggers()
        {
            // Any two overlapping sphere colliders count here. Unity sends trigger messages only
            // when one of the colliders is a trigger and a Rigidbody takes part.
            var colliders = Colliders().ToList();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if (colliders[i].gameObject != colliders[j].gameObject && Vector3.Distance(colliders[i].transform.position, colliders[j].transform.position) < colliders[i].worldRadius + colliders[j].worldRadius)
                        now.Add((colliders[i], colliders[j]));
            foreach (var pair in now.Except(touching)) Send(pair, "OnTriggerEnter");
            foreach (var pair in touching.Except(now)) Send(pair, "OnTriggerExit");
            touching = now;
        }

        static void Send((SphereCollider a, SphereCollider b) pair, string message)
        {
            foreach (var behaviour in pair.a.gameObject.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, message, pair.b);
            foreach (var behaviour in pair.b.gameObject.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, message, pair.a);
        }

        static void Remove(GameObject gameObject)
        {
            foreach (var child in gameObject.transform.children.ToList())
                Remove(child.gameObject);
            gameObject.SetActive(false);
            gameObject.transform.Attach(null);
            GameObject.all.Remove(gameObject);
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().Where(b => b.started))
                Call(behaviour, "OnDestroy");
        }

        // The scripts' methods are private and found by name; an exception is printed and the frame goes on.
        static void Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        static bool Resume(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
