// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private string objectName;

    // A component's name is its GameObject's name.
    public string name
    {
        get { return NameOwner().objectName; }
        set { NameOwner().objectName = value; }
    }

    private Object NameOwner()
    {
        return this is Component c && c.gameObject != null ? c.gameObject : this;
    }

    /// <summary>
    /// Only a null reference gives false here; Unity's conversion also gives false for an Object
    /// that has been destroyed.
    /// </summary>
    public static implicit operator bool(Object o)
    {
        return o is not null;
    }

    public static T Instantiate<T>(T original) where T : Object
    {
        if (original is null)
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        if (original is GameObject gameObject)
        {
            return (T)(Object)Scene.Clone(gameObject, out _);
        }
        if (original is Component component && component.gameObject != null)
        {
            Scene.Clone(component.gameObject, out Dictionary<Object, Object> map);
            return (T)map[component];
        }
        // Unity also instantiates other kinds of Object, such as ScriptableObjects, which this
        // stub rejects.
        throw new ArgumentException("The stand-in only instantiates GameObjects and attached Components.");
    }

    // Components of type T on active scene objects, in the order they were created.
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        List<T> found = new List<T>();
        List<Component> components = new List<Component>();
        foreach (GameObject gameObject in Scene.objects)
        {
            if (!gameObject.activeInHierarchy)
            {
                continue;
            }
            if (gameObject is T t)
            {
                found.Add(t);
            }
            foreach (Component component in gameObject.components)
            {
                if (component is T)
                {
                    components.Add(component);
                }
            }
        }
        components.Sort((a, b) => a.serial.CompareTo(b.serial));
        foreach (Component component in components)
        {
            found.Add((T)(Object)component);
        }
        return found.ToArray();
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool inScene;
    private bool active = true;

    public GameObject(string name)
    {
        this.name = name;
        inScene = true;
        Scene.objects.Add(this);
        transform = new Transform();
        Attach(transform, false);
    }

    /// <summary>
    /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for any
    /// other value.
    /// </summary>
    public int layer { get; set; }

    public Transform transform { get; }

    public bool activeSelf => active;

    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only Awake runs on activation here; Unity also calls OnEnable when an object becomes active
    /// and OnDisable when it goes inactive.
    /// </summary>
    public void SetActive(bool value)
    {
        if (active == value)
        {
            return;
        }
        active = value;
        if (activeInHierarchy)
        {
            Scene.AwakeHierarchy(this);
        }
    }

    // Sets activeSelf without running Awake (used while cloning).
    internal void SetActiveQuietly(bool value)
    {
        active = value;
    }

    /// <summary>
    /// Awake runs here when the object is active, but OnEnable, which Unity also calls on an
    /// enabled Behaviour, does not.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        T component = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
        Attach(component, true);
        return component;
    }

    internal void Attach(Component component, bool awake)
    {
        component.gameObject = this;
        components.Add(component);
        if (component is Collider collider)
        {
            Scene.colliders.Add(collider);
        }
        if (component is Camera camera)
        {
            Scene.cameras.Add(camera);
        }
        if (awake && activeInHierarchy)
        {
            Scene.Awake(component);
        }
    }

    public T GetComponent<T>()
    {
        foreach (Component component in components)
        {
            if (component is T t)
            {
                return t;
            }
        }
        return default(T);
    }
}

public class Component : Object
{
    private static long nextSerial;
    internal readonly long serial = nextSerial++;
    internal bool awoken;
    internal bool started;

    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject == null ? null : gameObject.transform;

    public T GetComponent<T>()
    {
        return gameObject.GetComponent<T>();
    }

    // Copies the state of a clone's original: the serialized fields of script classes, then the
    // stand-in's own state (see CopyEngineState).
    internal void CopyStateFrom(Component source, Func<object, object> remap)
    {
        Assembly engine = typeof(Component).Assembly;
        for (Type type = GetType(); type != null && type.Assembly != engine; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (IsSerialized(field))
                {
                    // Values other than Objects and one-dimensional Object arrays are assigned as
                    // they are, so a list or a serializable class instance is shared with the
                    // original; Unity's Instantiate gives the clone its own copies of these.
                    field.SetValue(this, remap(field.GetValue(source)));
                }
            }
        }
        CopyEngineState(source);
    }

    private static bool IsSerialized(FieldInfo field)
    {
        if (field.IsStatic || field.IsLiteral || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
        {
            return false;
        }
        return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
    }

    internal virtual void CopyEngineState(Component source)
    {
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain flag here: changing it calls no OnEnable or OnDisable, as Unity does.
    /// </summary>
    public bool enabled { get; set; } = true;

    internal override void CopyEngineState(Component source)
    {
        enabled = ((Behaviour)source).enabled;
    }
}

public class MonoBehaviour : Behaviour
{
}

public class Transform : Component
{
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    internal Transform()
    {
    }

    public Vector3 localPosition { get; set; } = Vector3.zero;
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent => parentTransform;

    // Product of the local scales up the chain.
    internal Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

    public Vector3 position
    {
        get
        {
            if (parentTransform == null)
            {
                return localPosition;
            }
            return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
        }
        set
        {
            if (parentTransform == null)
            {
                localPosition = value;
                return;
            }
            Vector3 rotated = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
            localPosition = Divide(rotated, parentTransform.lossyScale);
        }
    }

    public Quaternion rotation
    {
        get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
        set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    public Vector3 forward => rotation * Vector3.forward;

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        for (Transform t = parent; t != null; t = t.parentTransform)
        {
            if (t == this)
            {
                return;
            }
        }
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        Vector3 worldScale = lossyScale;
        if (parentTransform != null)
        {
            parentTransform.children.Remove(this);
        }
        parentTransform = parent;
        if (parent != null)
        {
            parent.children.Add(this);
        }
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
            localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
        }
        if (gameObject != null && gameObject.activeInHierarchy)
        {
            Scene.AwakeHierarchy(gameObject);
        }
    }

    // Attaches without keeping the world values (used while cloning).
    internal void AttachTo(Transform parent)
    {
        parentTransform = parent;
        parent.children.Add(this);
    }

    private static Vector3 Divide(Vector3 a, Vector3 b)
    {
        return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public static class Resources
{
    // The prefab registered under that name (see Host.RegisterPrefab), or its root component of type T.
    public static T Load<T>(string path) where T : Object
    {
        if (path == null || !Scene.prefabs.TryGetValue(path, out GameObject prefab))
        {
            return null;
        }
        if (prefab is T asT)
        {
            return asT;
        }
        foreach (Component component in prefab.components)
        {
            if (component is T t)
            {
                return t;
            }
        }
        return null;
    }
}

// The stand-in's scene: its objects, registries, cloning and the calls of Awake, Start and Update.
internal static class Scene
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Collider> colliders = new List<Collider>();
    internal static readonly List<Camera> cameras = new List<Camera>();
    internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    internal static void Clear()
    {
        objects.Clear();
        colliders.Clear();
        cameras.Clear();
        prefabs.Clear();
    }

    internal static GameObject Clone(GameObject original, out Dictionary<Object, Object> map)
    {
        Dictionary<Object, Object> pairs = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        map = pairs;
        List<(Component, Component)> copies = new List<(Component, Component)>();
        GameObject root = CloneObject(original, null, pairs, copies);
        root.name = original.name + "(Clone)";
        Func<object, object> remap = value => Remap(value, pairs);
        foreach ((Component source, Component copy) in copies)
        {
            copy.CopyStateFrom(source, remap);
        }
        if (root.activeInHierarchy)
        {
            AwakeHierarchy(root);
        }
        return root;
    }

    private static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> copies)
    {
        GameObject clone = new GameObject(original.name);
        clone.layer = original.layer;
        clone.SetActiveQuietly(original.activeSelf);
        map[original] = clone;
        map[original.transform] = clone.transform;
        if (parent != null)
        {
            clone.transform.AttachTo(parent);
        }
        clone.transform.localPosition = original.transform.localPosition;
        clone.transform.localRotation = original.transform.localRotation;
        clone.transform.localScale = original.transform.localScale;
        foreach (Component component in original.components.ToArray())
        {
            if (component is Transform)
            {
                continue;
            }
            Component copy = (Component)Activator.CreateInstance(component.GetType(), nonPublic: true);
            clone.Attach(copy, false);
            map[component] = copy;
            copies.Add((component, copy));
        }
        foreach (Transform child in original.transform.children.ToArray())
        {
            CloneObject(child.gameObject, clone.transform, map, copies);
        }
        return clone;
    }

    // Objects of the cloned hierarchy become their clones; arrays of Objects are copied the same way.
    private static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o)
        {
            return map.TryGetValue(o, out Object clone) ? clone : o;
        }
        if (value is Array array && array.Rank == 1 && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
        {
            Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                copy.SetValue(Remap(array.GetValue(i), map), i);
            }
            return copy;
        }
        return value;
    }

    internal static void AwakeHierarchy(GameObject gameObject)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        foreach (Component component in gameObject.components.ToArray())
        {
            if (component.gameObject == gameObject)
            {
                Awake(component);
            }
        }
        foreach (Transform child in gameObject.transform.children.ToArray())
        {
            AwakeHierarchy(child.gameObject);
        }
    }

    internal static void Awake(Component component)
    {
        if (component.awoken)
        {
            return;
        }
        component.awoken = true;
        Call(component, "Awake");
    }

    // Calls a parameterless instance method found by name on the type or a base type; an exception
    // is written to standard error and swallowed, as Unity logs it and goes on.
    internal static void Call(Component component, string methodName)
    {
        MethodInfo method = FindMethod(component.GetType(), methodName);
        if (method == null)
        {
            return;
        }
        try
        {
            method.Invoke(component, null);
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine($"Exception in {component.GetType().Name}.{methodName}: {e.InnerException ?? e}");
        }
    }

    private static MethodInfo FindMethod(Type type, string methodName)
    {
        if (methods.TryGetValue((type, methodName), out MethodInfo cached))
        {
            return cached;
        }
        MethodInfo found = null;
        for (Type t = type; t != null && found == null; t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name == methodName && method.GetParameters().Length == 0 && !method.IsGenericMethodDefinition)
                {
                    found = method;
                    break;
                }
            }
        }
        methods[(type, methodName)] = found;
        return found;
    }
}
