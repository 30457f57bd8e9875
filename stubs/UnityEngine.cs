// Stand-in for the Unity engine (the host): the members the plugin calls, a frame loop that sends behaviours their messages, and scene loading for the example host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> all = new();
        static readonly List<Object> doomed = new();
        internal bool destroyed;
        string objectName = "";

        public Object() => all.Add(this);
        public virtual string name { get => objectName; set => objectName = value; }
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = original.Clone();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        internal virtual Object Clone() => Copy();

        // A field-by-field copy, registered and with its engine state reset.
        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            all.Add(copy);
            if (copy is MonoBehaviour b) b.awoken = b.on = b.started = false;
            if (copy is Renderer r) r.owned = false;
            return copy;
        }

        public static void Destroy(Object o) => doomed.Add(o);

        internal static void DestroyDoomed()
        {
            foreach (var o in doomed.ToList())
            {
                o.destroyed = true;
                // A destroyed GameObject is only flagged: its components and children are not
                // marked destroyed and get no OnDisable, and OnDestroy is never sent, while Unity
                // destroys the whole hierarchy and sends OnDestroy.
                if (o is not Component c) continue;
                c.gameObject.components.Remove(c);
                (c as MonoBehaviour)?.Sync();
            }
            doomed.Clear();
        }

        public static T FindAnyObjectByType<T>() where T : Object =>
            all.OfType<T>().FirstOrDefault(o => o && (o is not Component c || c.gameObject.Live));
    }

    public class GameObject : Object
    {
        internal static List<GameObject> collecting;
        internal List<Component> components = new();
        internal bool asset;
        public Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            asset = collecting != null;
            collecting?.Add(this);
        }

        // Objects made by build stay out of the scene: assets, or a scene still loading.
        internal static List<GameObject> Build(Action build)
        {
            var made = collecting = new List<GameObject>();
            build();
            collecting = null;
            return made;
        }

        internal bool Live => !destroyed && activeSelf && (transform.parent ? transform.parent.gameObject.Live : !asset);

        internal void Sync()
        {
            foreach (var t in transform.Tree())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) b.Sync();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Sync();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored, so components on inactive objects are returned too, also by
        /// GetComponentInChildren; Unity leaves them out unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Tree().SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        // Copies the hierarchy and points every reference into it at its copy.
        internal override Object Clone()
        {
            var map = new Dictionary<Object, Object>();
            foreach (var t in transform.Tree())
                foreach (var o in t.gameObject.components.Prepend<Object>(t.gameObject)) map[o] = o.Copy();
            foreach (var copy in map.Values)
                for (var type = copy.GetType(); type != null; type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(copy);
                        if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped);
                        if (value is not IList list) continue;
                        var items = list is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(list.GetType(), list);
                        for (int i = 0; i < items.Count; i++)
                            if (items[i] is Object e && map.TryGetValue(e, out var m)) items[i] = m;
                        f.SetValue(copy, items);
                    }
            var root = (GameObject)map[this];
            root.asset = false;
            root.transform.p = null;
            root.transform.SetPositionAndRotation(transform.position, transform.rotation);
            root.Sync();
            return root;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => p;
        public Transform GetChild(int index) => children[index];
        internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);

        // Local position and rotation are kept (worldPositionStays = false, the only way the plugin calls it).
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // No Sync follows, so reparenting under an inactive object sends no OnDisable as Unity
            // would; worldPositionStays true is treated like false.
            p?.children.Remove(this);
            p = parent;
            parent?.children.Add(this);
        }

        public Vector3 position
        {
            // Scale plays no part: a parent's localScale does not scale the child's offset, unlike
            // Unity's world position.
            get => p ? p.position + p.rotation * localPosition : localPosition;
            set => localPosition = p ? Quaternion.Inverse(p.rotation) * (value - p.position) : value;
        }

        public Quaternion rotation
        {
            get => p ? p.rotation * localRotation : localRotation;
            set => localRotation = p ? Quaternion.Inverse(p.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { isEnabled = value; (this as MonoBehaviour)?.Sync(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started;

        internal void Sync()
        {
            bool live = gameObject.Live;
            if (live && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            bool want = live && enabled && !destroyed;
            if (want == on) return;
            on = want;
            Send(want ? "OnEnable" : "OnDisable");
        }

        // Unity calls its messages by name, public or private.
        internal void Send(string message)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                // The return value is dropped, so an IEnumerator Start never runs its body, where
                // Unity runs it as a coroutine; an exception is rethrown to the caller, while
                // Unity logs it and goes on.
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    // The host's frame loop: what the player loop runs each frame, stepped by the example host.
    public static class Engine
    {
        static readonly List<Func<bool>> jobs = new();

        // Runs job once a frame, from the next frame on, until it returns true.
        internal static void EachFrame(Func<bool> job) => jobs.Add(job);

        public static void Step(int frames = 1)
        {
            for (; frames > 0; frames--)
            {
                Time.time += Time.deltaTime;
                foreach (var job in jobs.ToList())
                    if (job()) jobs.Remove(job);
                var live = Object.all.OfType<MonoBehaviour>().Where(b => b.on && b.gameObject.Live)
                    .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
                foreach (var b in live.Where(b => b.on && !b.started))
                {
                    b.started = true;
                    b.Send("Start");
                }
                foreach (var message in new[] { "Update", "LateUpdate" })
                    foreach (var b in live.Where(b => b.on)) b.Send(message);
                Object.DestroyDoomed();
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame is exactly 0.02 s, where Unity's deltaTime follows real frame time;
        /// FixedUpdate is never sent.
        /// </summary>
        public static float deltaTime { get; } = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine($"[Warning: Unity Log] {message}");
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().Where(o => o).ToArray();
    }

    public class ScriptableObject : Object { }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Width, height and depth are dropped; Unity's RenderTexture keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new();
        static readonly List<string> properties = new();

        public static int PropertyToID(string name)
        {
            if (!properties.Contains(name)) properties.Add(name);
            // Ids are positions in first-ask order from 0; Unity's ids are other numbers, though
            // both give one id per name.
            return properties.IndexOf(name);
        }

        // The game ships every shader a material names: the stand-in makes each on first ask.
        public static Shader Find(string name) =>
            shaders.TryGetValue(name, out var s) ? s : shaders[name] = new Shader { name = name };
    }

    public class Material : Object
    {
        internal Dictionary<int, object> properties = new();
        public Shader shader;

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
        }

        internal override Object Clone() => new Material(this);

        T Get<T>(int id) => properties.TryGetValue(id, out var v) && v is T t ? t : default;
        /// <summary>
        /// True for any set property of any kind, where Unity asks the shader whether it declares a
        /// texture (or, for HasColor, a colour) of that name.
        /// </summary>
        public bool HasTexture(int id) => properties.ContainsKey(id);
        public bool HasColor(int id) => properties.ContainsKey(id);
        public Texture GetTexture(int id) => Get<Texture>(id);
        public Color GetColor(int id) => Get<Color>(id);
        public float GetFloat(int id) => Get<float>(id);
        public void SetTexture(int id, Texture value) => properties[id] = value;
        public void SetColor(int id, Color value) => properties[id] = value;
        public void SetFloat(int id, float value) => properties[id] = value;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, float> floats = new();
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0;
    }

    public class Renderer : Component
    {
        internal Material[] shared = new Material[0];
        internal bool owned;
        Dictionary<int, float> block = new();
        public bool enabled = true;

        // The renderer's own copies of its materials, made once.
        public Material[] materials
        {
            get
            {
                if (!owned) shared = shared.Select(m => new Material(m) { name = m.name + " (Instance)" }).ToArray();
                owned = true;
                return (Material[])shared.Clone();
            }
            set => shared = (Material[])value.Clone();
        }

        public Material material { get => materials[0]; set => shared[0] = value; }
        /// <summary>
        /// Throws IndexOutOfRangeException on a renderer with no materials; Unity returns null.
        /// </summary>
        public Material sharedMaterial => shared[0];
        public Material[] sharedMaterials => (Material[])shared.Clone();
        public void SetMaterials(List<Material> materials) => shared = materials.ToArray();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<int, float>(properties.floats);
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.floats = new Dictionary<int, float>(block);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Light : Behaviour { }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public bool useOcclusionCulling = true;
        public RenderTexture targetTexture;
        public float nearClipPlane = 0.3f, fieldOfView = 60, aspect = 16 / 9f;

        // A perspective camera: the frustum's height at distance z is 2 z tan(fieldOfView / 2).
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float height = 2 * p.z * (float)Math.Tan(fieldOfView * Math.PI / 360);
            return transform.position + transform.rotation * new Vector3((p.x - 0.5f) * height * aspect, (p.y - 0.5f) * height, p.z);
        }

        /// <summary>
        /// Draws nothing: only beginCameraRendering then endCameraRendering are raised, with a
        /// default context.
        /// </summary>
        public void Render() => RenderPipelineManager.Render(this);
    }

    public struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new() { mask = m };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1, 1);
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 one => new(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        // Degrees, applied as Unity does: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }

        public static bool operator ==(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public class VolumeStack { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering, endCameraRendering;

        internal static void Render(Camera camera)
        {
            beginCameraRendering?.Invoke(default, camera);
            endCameraRendering?.Invoke(default, camera);
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public class UniversalRendererData : ScriptableObject
    {
        public LayerMask opaqueLayerMask, transparentLayerMask, prepassLayerMask;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public LayerMask volumeLayerMask;
        public VolumeStack volumeStack;
        public CameraOverrideOption requiresColorOption, requiresDepthOption;
        public bool requiresColorTexture, requiresDepthTexture;
        public Transform volumeTrigger;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // build makes the scene's objects; they wake once all are there, then sceneLoaded is raised. Earlier objects stay.
        public static void LoadScene(string name, Action build)
        {
            // The load finishes within the call, where Unity's LoadScene completes it on the next
            // frame, and the mode reported is always Additive.
            var made = GameObject.Build(build);
            foreach (var g in made) g.asset = false;
            foreach (var g in made) g.Sync();
            sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Additive);
        }
    }
}
