// Stand-in of the Unity engine: only the members the plug-in calls and what the host's part reads
// back. The scene is the static list GameObject.all; Physics.Raycast hits the enabled colliders of
// its active objects, each a sphere of radius 0.5 × its object's scale, as CreatePrimitive makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 up = new Vector3(0, 1, 0), down = new Vector3(0, -1, 0);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(Dot(this, this));
        /// <summary>
        /// A zero vector gives NaN components here, because it divides by a zero magnitude; Unity's
        /// normalized returns the zero vector instead.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public Vector3 forward;

        public static Quaternion LookRotation(Vector3 forward) => new Quaternion { forward = forward };

        // Turns v from the axes of a rotation that faces forward with the world's up into world axes.
        public static Vector3 operator *(Quaternion rotation, Vector3 v)
        {
            Vector3 forward = rotation.forward.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
            return right * v.x + Vector3.Cross(forward, right) * v.y + forward * v.z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static readonly Color red = new Color(1, 0, 0), white = new Color(1, 1, 1);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Round(float f) => MathF.Round(f);
    }

    public class Object
    {
        /// <summary>
        /// Unity's operator also gives false for a destroyed object; this stub only tests for null.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public enum PrimitiveType { Sphere }

    public class GameObject : Object
    {
        public static readonly List<GameObject> all = new List<GameObject>();
        public string name;
        public bool activeSelf = true;
        public Transform transform = new Transform();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var obj = new GameObject(type.ToString());
            obj.AddComponent<Renderer>().material = new Material(Shader.Find("Standard"));
            obj.AddComponent<Collider>();
            return obj;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Only Awake runs when a component is added; Unity would also call Start before the
            // first Update, and this stub never calls Start.
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Calls the method of that name on each component, as Unity's loop calls Update.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
                Call(component, methodName);
        }

        private static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public bool enabled = true;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// This stub searches only the component's own object; Unity also searches up through the
        /// parents.
        /// </summary>
        public T GetComponentInParent<T>() => GetComponent<T>();
    }

    public class Transform
    {
        public Vector3 position, localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity's Shader.Find returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader();
    }

    public class Material : Object
    {
        public Color color = Color.white;

        /// <summary>
        /// The shader argument is ignored here, and the colour starts white whatever is passed; in
        /// Unity the material uses the given shader.
        /// </summary>
        public Material(Shader shader)
        {
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public Vector3[] positions = new Vector3[0];

        public int positionCount { get => positions.Length; set => positions = new Vector3[value]; }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public enum TextAnchor { MiddleCenter }

    public enum TextAlignment { Center }

    public class TextMesh : Component
    {
        public string text;
        public int fontSize;
        public float characterSize;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public Color color;
    }

    public class Collider : Component
    {
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            direction = direction.normalized;
            float nearest = maxDistance;
            foreach (var obj in GameObject.all)
            {
                var collider = obj.GetComponent<Collider>();
                if (!obj.activeSelf || collider == null || !collider.enabled)
                    continue;
                // Ray against the sphere: origin + t × direction at distance radius from its centre.
                Vector3 offset = origin - obj.transform.position;
                float radius = 0.5f * obj.transform.localScale.x;
                float b = Vector3.Dot(offset, direction);
                float discriminant = b * b - Vector3.Dot(offset, offset) + radius * radius;
                float t = -b - MathF.Sqrt(discriminant);
                if (discriminant >= 0 && t >= 0 && t <= nearest)
                {
                    nearest = t;
                    hit.point = origin + direction * t;
                    hit.collider = collider;
                }
            }
            return hit.collider != null;
        }
    }
}
