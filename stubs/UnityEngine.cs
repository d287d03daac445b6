// Stand-in for the Unity engine: only the members this project uses, with no renderer.
// Scene, Input's fields and Camera.main's setter are the handles by which the example plays the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public Vector2 normalized
        {
            get
            {
                float length = MathF.Sqrt(x * x + y * y);
                return length > 1e-5f ? new Vector2(x / length, y / length) : new Vector2(0, 0);
            }
        }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz < 1e-10f;
        }
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => 0;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// Euler stores the angles as given and eulerAngles returns them unchanged, so -90 stays
        /// -90; Unity's eulerAngles reports values from 0 to 360, so the same rotation would read
        /// 270.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Only the object and its components are copied, each by a shallow member copy; Unity's
        /// Instantiate also clones the object's children.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.SetActive(original.activeSelf);
            foreach (Component c in original.components)
            {
                copy.components.Add(c.CopyTo(copy));
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.parent = parent;
            return copy;
        }

        public static void Destroy(GameObject obj) => Scene.destroyed.Add(obj);

        public static void print(object message) => Console.WriteLine(message);
    }

    public static class Scene
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();

        public static void New()
        {
            objects.Clear();
            destroyed.Clear();
        }

        public static void EndFrame()
        {
            foreach (GameObject g in destroyed)
            {
                objects.Remove(g);
                g.transform.parent = null;
            }
            destroyed.Clear();
            Input.buttonDown = null;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        internal List<Component> components = new List<Component>();

        // A prefab is made with inScene false: it is never hit and only its instances are in the scene.
        public GameObject(string name, bool inScene = true)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            if (inScene)
            {
                Scene.objects.Add(this);
            }
        }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        /// <summary>
        /// Calls the method on this component only and throws when it is missing, whereas Unity's
        /// SendMessage reaches every MonoBehaviour on the object and only logs an error; exceptions
        /// arrive wrapped by reflection's Invoke.
        /// </summary>
        public void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// Each object stores its own position, which does not follow the parent; in Unity, moving
        /// a parent moves its children.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component { public Sprite sprite; }
    public class BoxCollider2D : Behaviour { public Vector2 size = new Vector2(1, 1); }

    public struct RaycastHit2D
    {
        public BoxCollider2D collider;
        public Transform transform => collider?.transform;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            direction = direction.normalized;
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (GameObject g in Scene.objects)
            {
                BoxCollider2D box = g.GetComponent<BoxCollider2D>();
                if (box == null || !g.activeSelf)
                {
                    continue;
                }
                float enter = 0, exit = float.MaxValue;
                Vector3 centre = g.transform.position;
                if (Slab(origin.x, direction.x, centre.x, box.size.x, ref enter, ref exit)
                    && Slab(origin.y, direction.y, centre.y, box.size.y, ref enter, ref exit)
                    && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = box;
                }
            }
            return hit;
        }

        // Narrows [enter, exit], the ray's distances inside the box along one axis; false when nothing is left.
        private static bool Slab(float origin, float direction, float centre, float size, ref float enter, ref float exit)
        {
            float low = centre - size / 2, high = centre + size / 2;
            if (direction == 0)
            {
                return origin >= low && origin <= high;
            }
            float a = (low - origin) / direction, b = (high - origin) / direction;
            enter = Math.Max(enter, Math.Min(a, b));
            exit = Math.Min(exit, Math.Max(a, b));
            return enter <= exit;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main;

        // Orthographic, on an 800x600 screen showing 10 world units top to bottom, centred on the camera.
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - 400) / 60, p.y + (screen.y - 300) / 60, p.z + screen.z);
        }
    }

    public static class Input
    {
        public static string buttonDown;
        public static float horizontal, vertical;
        public static Vector3 mousePosition;

        public static bool GetButtonDown(string buttonName) => buttonName == buttonDown;

        /// <summary>
        /// An unknown axis name gives 0 here, whereas Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal" ? horizontal : axisName == "Vertical" ? vertical : 0;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain field here; in Unity it reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }
}
