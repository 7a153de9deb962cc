// Stand-in for the Unity engine: a tree of game objects with components, no rendering.
using System.Reflection;

namespace UnityEngine;

public class Object {
    internal static readonly List<Component> loaded = new();

    public virtual string name { get; set; } = "";

    /// <summary>
    /// Unlike Unity, this stub does not run Awake on the copies.
    /// </summary>
    public static GameObject Instantiate(GameObject original) {
        var copies = new Dictionary<Object, Object>();
        var copy = original.CopyTree(null, copies);
        copy.name = original.name + "(Clone)";
        foreach (var component in copies.Values.OfType<Component>()) {
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (field.GetValue(component) is Object target && copies.TryGetValue(target, out var targetCopy))
                    field.SetValue(component, targetCopy);
            }
        }
        return copy;
    }

    /// <summary>
    /// Does nothing in this stub; Unity keeps the object across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) {
    }

    /// <summary>
    /// Only a GameObject is marked, and at once; Unity also removes components, and destroys after
    /// the current update.
    /// </summary>
    public static void Destroy(Object target) {
        if (target is GameObject gameObject)
            gameObject.destroyed = true;
    }

    public static T[] FindObjectsOfType<T>() where T : Component =>
        loaded.OfType<T>().Where(component => component.gameObject.activeInHierarchy).ToArray();
}

public class GameObject : Object {
    readonly List<Component> components = new();

    public GameObject(string name = "") {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    internal bool destroyed;

    internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new() {
        var component = new T { gameObject = this };
        components.Add(component);
        loaded.Add(component);
        // Runs even when the object is inactive, where Unity waits for activation to call Awake.
        component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Searches inactive children too, which Unity's default skips.
    /// </summary>
    public T GetComponentInChildren<T>() =>
        transform.children.Select(child => child.gameObject.GetComponentInChildren<T>()).Prepend(GetComponent<T>()).FirstOrDefault(found => found != null);

    internal GameObject CopyTree(Transform? parent, Dictionary<Object, Object> copies) {
        var copy = new GameObject(name);
        copies[this] = copy;
        copies[transform] = copy.transform;
        copy.transform.SetParent(parent);
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localScale = transform.localScale;
        foreach (var component in components.Where(component => component is not Transform)) {
            var componentCopy = (Component)component.Copy();
            copy.components.Add(componentCopy);
            loaded.Add(componentCopy);
            copies[component] = componentCopy;
        }
        foreach (var child in transform.children)
            child.gameObject.CopyTree(copy.transform, copies);
        return copy;
    }
}

public class Component : Object {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal object Copy() => MemberwiseClone();
}

public class MonoBehaviour : Component {
}

public class Transform : Component {
    internal readonly List<Transform> children = new();
    Transform? parentTransform;

    public Vector3 localPosition;
    public Vector3 localScale = new(1f, 1f, 1f);

    public Transform parent { get => parentTransform; set => SetParent(value); }

    /// <summary>
    /// Keeps local position and scale, where Unity's default keeps the world ones.
    /// </summary>
    public void SetParent(Transform? newParent) {
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
    }

    public Transform GetChild(int index) => children[index];
}

public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z = 0f) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
}

public class Sprite : Object {
}

public class SpriteRenderer : Component {
    public Sprite sprite;
    public int sortingLayerID;
    public int sortingOrder;
}
