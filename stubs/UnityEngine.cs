// Stand-in for the Unity engine (UnityEngine.dll), not the real thing: a plain scene of GameObjects
// with axis-aligned box colliders and a ray test; no rendering, rotation or scale.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        /// <summary>
        /// Only a null reference is false here; Unity's operator also treats a destroyed object as
        /// false.
        /// </summary>
        public static implicit operator bool(Object obj) { return !ReferenceEquals(obj, null); }

        /// <summary>
        /// Takes a GameObject out of the scene and calls its components' OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            // Removal and OnDestroy happen at once here and children stay in the scene; Unity's
            // Destroy waits until the end of the frame and also destroys the children.
            if (gameObject == null || !GameObject.Scene.Remove(gameObject)) return;
            foreach (Component component in gameObject.Components.ToArray()) Send(component, "OnDestroy");
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.Scene.SelectMany(g => g.Components.Prepend<Object>(g)).OfType<T>().ToArray();
        }

        internal static void Send(object target, string message)
        {
            MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) method.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; Scene.Add(this); }
        public Transform transform { get; }
        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }

        /// <summary>
        /// Adds the component and calls its Awake, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            Send(component, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform parentTransform;
        private Vector3 localPosition;
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { Vector3 world = position; parentTransform = value; position = world; }
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent) if (t == other) return true;
            return false;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        /// <summary>
        /// Any index other than 0 or 1 gives z here; Unity's indexer is public and throws for an
        /// index outside 0 to 2.
        /// </summary>
        internal float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    /// <summary>
    /// An axis-aligned box: center is its offset from its transform's position.
    /// </summary>
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size;
        private Vector3 Min { get { return transform.position + center - size * 0.5f; } }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 min = Min, max = Min + size;
            return new Vector3(Math.Max(min.x, Math.Min(position.x, max.x)), Math.Max(min.y, Math.Min(position.y, max.y)), Math.Max(min.z, Math.Min(position.z, max.z)));
        }

        /// <summary>
        /// The distance along the ray to the box, or -1 when the ray misses it.
        /// </summary>
        internal float Hit(Ray ray)
        {
            Vector3 min = Min, max = Min + size;
            float near = 0f, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float origin = ray.origin[i], direction = ray.direction[i];
                if (direction == 0f)
                {
                    if (origin < min[i] || origin > max[i]) return -1f;
                    continue;
                }
                float t1 = (min[i] - origin) / direction, t2 = (max[i] - origin) / direction;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray that starts inside the box gives distance 0 here, whereas Unity's raycasts do
            // not report a collider the ray starts inside.
            return near <= far ? near : -1f;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction * (1f / Vector3.Distance(direction, Vector3.zero)); }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// Tests the ray against every collider in the scene; layers are not modelled.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                float distance = collider.Hit(ray);
                if (distance < 0f || distance > maxDistance || count == results.Length) continue;
                results[count++] = new RaycastHit { collider = collider, distance = distance, point = ray.origin + ray.direction * distance };
            }
            return count;
        }
    }

    /// <summary>
    /// Has no projection: every screen point gives the ray along the camera's forward.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first camera found, tagged or not; Unity's main is the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(); } }
        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position, transform.forward); }
    }

    public static class Screen
    {
        /// <summary>
        /// Plain writable fields fixed at 1920 by 1080; in Unity these are read-only properties
        /// giving the real screen size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// Reads a placeholder bundle: one prefab name a line.
    /// </summary>
    public class AssetBundle : Object
    {
        private string[] names;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] names = Encoding.UTF8.GetString(binary).Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
            return names.Length == 0 ? null : new AssetBundle { names = names };
        }

        /// <summary>
        /// A blank prefab for a name the bundle holds: a GameObject with a Piece, not in the scene.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!names.Contains(name)) return null;
            GameObject prefab = new GameObject(name);
            GameObject.Scene.Remove(prefab);
            prefab.AddComponent<Piece>();
            return prefab as T;
        }
    }
}
