// Stand-in for Unity's object model: Object, GameObject, Component, Transform, MonoBehaviour,
// ScriptableObject and Resources. Not the engine: only what the app's scripts and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0) => Player.Doom(obj, t);

        /// <summary>
        /// Only a GameObject is accepted; Unity also clones a Component, with its whole object, and
        /// returns the copied component.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            var copy = Clone((GameObject)original, parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject Clone(GameObject src, Transform parent)
        {
            var go = new GameObject(src.name) { active = src.active };
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform)))
            {
                var n = go.AddComponent(c.GetType());
                // Values are copied as they stand, so a field that refers to the original or its
                // children still does in the copy; Unity points such references at the matching
                // cloned objects.
                for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            f.SetValue(n, f.GetValue(c));
            }
            go.transform.SetParent(parent);
            foreach (var child in src.transform.children)
                Clone(child.gameObject, go.transform);
            return go;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            Player.Scene().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed &&
            (transform.parent == null ? Player.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Player.roots.Add(this);
        }

        /// <summary>
        /// Only sets the flag: no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        // A name, or the end of a path of names such as "SalesContent/GPGallery0".
        public static GameObject Find(string name) => Player.Scene().FirstOrDefault(g => Path(g).EndsWith("/" + name));
        static string Path(GameObject g) => (g.transform.parent == null ? "" : Path(g.transform.parent.gameObject)) + "/" + g.name;

        // Every component's method of that name, private ones too, is called at once.
        public void SendMessage(string method, object value = null)
        {
            bool received = false;
            foreach (var c in components.ToArray())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == method && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length == (value == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
                if (m == null) continue;
                received = true;
                var ps = m.GetParameters();
                object arg = ps.Length == 1 && ps[0].ParameterType == typeof(string) ? value?.ToString() : value;
                Player.Run(() => m.Invoke(c, ps.Length == 1 ? new[] { arg } : null));
            }
            if (!received)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public void SendMessage(string method, object value = null) => gameObject.SendMessage(method, value);
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            // No rotation: the parent's position plus the local position times the parent's total
            // scale, where Unity also applies rotations.
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                Vector3 d = value - parent.position, s = parent.lossyScale;
                localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }

        /// <summary>
        /// Keeps the local position and scale, so the world position can change; Unity's SetParent
        /// keeps the world position by default.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (parent != null) parent.children.Remove(this);
            else Player.roots.Remove(gameObject);
            parent = p;
            if (p != null) p.children.Add(this);
            else Player.roots.Add(gameObject);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) position += translation;
            else localPosition += translation;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Player.StopCoroutine(routine);
        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Player.IsInvoking(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        class Node { public string name { get; set; } public string[] components { get; set; } public Node[] children { get; set; } }

        // A prefab is a JSON file under Resources/ beside the program: its name, component types, children.
        public static Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var prefab = Build(JsonSerializer.Deserialize<Node>(File.ReadAllText(file)), null);
            Player.roots.Remove(prefab);
            return prefab;
        }

        static GameObject Build(Node node, Transform parent)
        {
            var go = new GameObject(node.name);
            foreach (var type in node.components ?? new string[0])
                go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).First(t => t != null));
            if (parent != null) go.transform.SetParent(parent);
            foreach (var child in node.children ?? new Node[0])
                Build(child, go.transform);
            return go;
        }
    }
}
