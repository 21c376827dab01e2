// Stand-in for Unity's engine (UnityEngine): objects, components, maths, input and the frame loop
// that Unity itself runs, with only the members that the plug-in and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private readonly int _id = ++s_nextId;

        public int GetInstanceID() => _id;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        /// <summary>
        /// The name argument is ignored in this stub, unlike Unity, where it becomes the object's
        /// name.
        /// </summary>
        public GameObject(string name)
        {
            transform = new Transform { gameObject = this };
            EngineLoop.s_objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here: unlike Unity, no OnEnable or OnDisable is sent to the
        /// components.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        /// <summary>
        /// This stub runs Awake even when the object is inactive, unlike Unity, which holds Awake
        /// back until the object first becomes active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            // Unity runs Awake as the component is added, before AddComponent returns.
            EngineLoop.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return _components.OfType<T>()
                .Concat(transform._children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();

        /// <summary>
        /// A plain stored value in this stub, unrelated to the parent, whereas Unity's position is
        /// in world space and moves with the parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Transform parent { get; private set; }
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// Starts at zero here, unlike Unity, where the aspect follows the screen's width over
        /// height until set.
        /// </summary>
        public float aspect { get; set; }
        public float orthographicSize { get; set; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public float sqrMagnitude => x * x + y * y;

        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
        {
            float length = Mathf.Sqrt(vector.sqrMagnitude);
            return length > maxLength ? vector * (maxLength / length) : vector;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object other) => other is Vector2 v && x == v.x && y == v.y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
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
    }

    public struct Bounds
    {
        private Vector3 _min, _max;

        public Bounds(Vector3 center, Vector3 size)
        {
            _min = new Vector3(center.x - size.x / 2f, center.y - size.y / 2f, center.z - size.z / 2f);
            _max = new Vector3(center.x + size.x / 2f, center.y + size.y / 2f, center.z + size.z / 2f);
        }

        public Vector3 center => new Vector3((_min.x + _max.x) / 2f, (_min.y + _max.y) / 2f, (_min.z + _max.z) / 2f);
        public Vector3 size => new Vector3(_max.x - _min.x, _max.y - _min.y, _max.z - _min.z);

        public void Encapsulate(Bounds bounds)
        {
            _min = new Vector3(Mathf.Min(_min.x, bounds._min.x), Mathf.Min(_min.y, bounds._min.y), Mathf.Min(_min.z, bounds._min.z));
            _max = new Vector3(Mathf.Max(_max.x, bounds._max.x), Mathf.Max(_max.y, bounds._max.y), Mathf.Max(_max.z, bounds._max.z));
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Abs(float value) => Math.Abs(value);
        public static float Pow(float value, float power) => MathF.Pow(value, power);
        public static float Sqrt(float value) => MathF.Sqrt(value);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Round(float value) => MathF.Round(value);
        public static int RoundToInt(float value) => (int)MathF.Round(value);
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        }
    }

    public enum KeyCode
    {
        None, Space, Escape,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift, RightControl, LeftControl,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        /// <summary>The host's key press: the key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => s_down.Add(key);

        internal static void ForgetFrame()
        {
            s_down.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Both start at zero and are set by the host here, whereas Unity reports the real screen
        /// and lets scripts only read them.
        /// </summary>
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float deltaTime)
        {
            frameCount++;
            unscaledDeltaTime = deltaTime;
        }
    }

    public static class Application
    {
        public static bool isFocused { get; set; }
    }

    /// <summary>
    /// The part of Unity's player loop that the host drives: every object that exists takes part,
    /// in the order it was made, and one call of Frame is one frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly HashSet<Component> s_started = new HashSet<Component>();

        /// <summary>Forgets every object, for a new world.</summary>
        public static void Clear()
        {
            s_objects.Clear();
            s_started.Clear();
            Input.ForgetFrame();
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            List<Component> live = s_objects.Where(o => o.activeInHierarchy).SelectMany(o => o._components).ToList();
            foreach (Component component in live.Where(s_started.Add))
            {
                Call(component, "Start");
            }
            live.ForEach(component => Call(component, "Update"));
            GUI.s_drawn.Clear();
            // Only these two events reach OnGUI in this stub; Unity also sends it input events
            // such as mouse and key presses.
            foreach (EventType type in new[] { EventType.Layout, EventType.Repaint })
            {
                Event.current.type = type;
                live.ForEach(component => Call(component, "OnGUI"));
            }
            Input.ForgetFrame();
        }

        internal static void Call(Component component, string message)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException exception)
                {
                    // Unity logs a script's exception and goes on with the other scripts.
                    Console.WriteLine($"[Error  :Unity] {exception.InnerException}");
                }
                return;
            }
        }
    }
}
