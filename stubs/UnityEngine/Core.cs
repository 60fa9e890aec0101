// Stand-in for the Unity engine (UnityEngine): objects, components and transforms, just enough for
// the game's scripts to run outside Unity. No rendering, physics or sound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects here are plain in-memory instances: Destroy takes effect at once and calls no
    /// OnDestroy, where Unity defers destruction to the end of the current frame.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject;
            if (source == null)
            {
                // Only GameObjects can be cloned, and the copy gets fresh components with default
                // field values and no copied children, where Unity clones any Object with its
                // serialized values and whole child hierarchy.
                throw new ArgumentException("Only GameObjects can be instantiated here: " + original);
            }
            GameObject copy = new GameObject(source.name + "(Clone)");
            if (source.prefabLines != null)
            {
                copy.Build(source.prefabLines);
            }
            else
            {
                foreach (Component c in source.components.Where(c => !(c is Transform)))
                {
                    copy.AddComponent(c.GetType());
                }
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            obj.destroyed = true;
            // Checked with "is", as the object already counts as null once destroyed.
            GameObject go = obj as GameObject;
            if (go is object)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    PlayerLoop.behaviours.Remove(c as MonoBehaviour);
                }
                foreach (Transform child in go.transform.children.ToList())
                {
                    Destroy(child.gameObject);
                }
                go.transform.SetParent(null);
                GameObject.live.Remove(go);
            }
            Component comp = obj as Component;
            if (comp is object)
            {
                comp.gameObject.components.Remove(comp);
                PlayerLoop.behaviours.Remove(comp as MonoBehaviour);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal string[] prefabLines;
        private bool _active = true;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool isLive)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            if (isLive)
            {
                live.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only sets the flag, while Unity would also call OnEnable or OnDisable on the
            // object's behaviours.
            _active = value;
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name exactly, so Unity's slash-separated path form for finding a
            // child is not supported.
            return live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return AddComponent(type, new Dictionary<string, string>());
        }

        internal Component AddComponent(Type type, Dictionary<string, string> hints)
        {
            if (typeof(UI.Button).IsAssignableFrom(type) && GetComponent<UI.Image>() == null)
            {
                AddComponent(typeof(UI.Image));
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Unlike Unity, which leaves reference fields null after AddComponent, null public
            // fields typed as GameObject or as an engine component get new child objects here.
            Wire(c, hints);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                PlayerLoop.behaviours.Add(mb);
                // Only Awake is called at this point, while Unity would also call OnEnable on a
                // newly added enabled behaviour.
                PlayerLoop.Invoke(mb, "Awake");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<MonoBehaviour> BehavioursInChildren()
        {
            return components.OfType<MonoBehaviour>().Concat(transform.children.SelectMany(t => t.gameObject.BehavioursInChildren())).ToList();
        }

        // A prefab file names one component type a line; "field=N" gives an array field of the
        // component above it N elements, "field=Type" puts that component on the field's child.
        internal void Build(string[] lines)
        {
            Type type = null;
            Dictionary<string, string> hints = new Dictionary<string, string>();
            foreach (string raw in lines.Select(l => l.Trim()).Where(l => l.Length > 0).Append(""))
            {
                if (raw.Contains('='))
                {
                    string[] kv = raw.Split('=', 2);
                    hints[kv[0].Trim()] = kv[1].Trim();
                    continue;
                }
                if (type != null)
                {
                    AddComponent(type, hints);
                }
                type = raw.Length > 0 ? FindType(raw) : null;
                hints = new Dictionary<string, string>();
            }
        }

        internal static Type FindType(string name)
        {
            Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            if (t == null)
            {
                throw new InvalidOperationException("Unknown component type in prefab: " + name);
            }
            return t;
        }

        // Fills the fields a prefab would wire to its children with fresh child objects.
        private void Wire(Component c, Dictionary<string, string> hints)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) != null)
                    {
                        continue;
                    }
                    if (f.FieldType.IsArray && IsWired(f.FieldType.GetElementType()))
                    {
                        string length;
                        int n = hints.TryGetValue(f.Name, out length) ? int.Parse(length) : 0;
                        Array arr = Array.CreateInstance(f.FieldType.GetElementType(), n);
                        for (int i = 0; i < n; i++)
                        {
                            arr.SetValue(Child(f.Name + i, f.FieldType.GetElementType(), null), i);
                        }
                        f.SetValue(c, arr);
                    }
                    else if (IsWired(f.FieldType))
                    {
                        string hint;
                        hints.TryGetValue(f.Name, out hint);
                        f.SetValue(c, Child(f.Name, f.FieldType, hint));
                    }
                }
            }
        }

        private static bool IsWired(Type t)
        {
            return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly);
        }

        private object Child(string childName, Type type, string hint)
        {
            GameObject child = new GameObject(childName);
            child.transform.SetParent(transform);
            if (hint != null)
            {
                child.AddComponent(FindType(hint));
            }
            if (type == typeof(GameObject))
            {
                return child;
            }
            return type == typeof(Transform) ? child.transform : child.AddComponent(type);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// Keeps only a position, with no rotation or scale, so a world position is just the sum of the
    /// local positions up the parent chain.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            position = world;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(c);
            c.Step();
            return c;
        }
    }
}
