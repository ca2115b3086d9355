// A plain stand-in for the Unity engine: only the members called here. The scene is one list of
// objects, and RunFrame, which is not Unity's, runs a frame of it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; }

    // Copies the GameObject with its components into the scene.
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        // Only the object's own components are copied, not its child objects, unlike Unity, which
        // copies the whole hierarchy.
        var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
        copy.transform.SetParent(parent);
        copy.transform.position = parent.position + original.transform.position;
        foreach (var component in original.components)
        {
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        return copy;
    }

    /// <summary>
    /// The rotation is ignored in this stub, unlike Unity, which applies it to the copy.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
    {
        var copy = Instantiate(original, parent);
        copy.transform.position = position;
        return copy;
    }

    /// <summary>
    /// The object leaves the scene at once and its children stay in it, whereas Unity destroys the
    /// object and its children after the current frame's updates.
    /// </summary>
    public static void Destroy(GameObject obj)
    {
        GameObject.Scene.Remove(obj);
        obj.transform.SetParent(null);
    }
}

public class GameObject : Object
{
    // The scene's objects: every new GameObject joins it, and a prefab is one taken out of it.
    public static readonly List<GameObject> Scene = new List<GameObject>();

    internal readonly List<Component> components = new List<Component>();

    public string tag;

    public int layer;

    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Scene.Add(this);
    }

    // Calls each behaviour's Start the first time and its Update every frame, found by name.
    public static void RunFrame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        foreach (var behaviour in Scene.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
        {
            if (!behaviour.started) Call(behaviour, "Start");
            behaviour.started = true;
            Call(behaviour, "Update");
        }
    }

    private static void Call(MonoBehaviour behaviour, string method)
    {
        behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public bool CompareTag(string tag) => this.tag == tag;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    private readonly List<Transform> children = new List<Transform>();

    private Transform parent;

    // World position: no parent moves here.
    public Vector3 position;

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public class Collider2D : Component
{
}

public static class Physics2D
{
    // Finds the scene's colliders by their object's layer and position; shapes are not modelled.
    public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
    {
        int count = 0;
        foreach (var gameObject in GameObject.Scene)
        {
            var collider = gameObject.GetComponent<Collider2D>();
            if (collider != null && count < results.Length && (layerMask & 1 << gameObject.layer) != 0
                && Vector2.Distance(gameObject.transform.position, point) <= radius)
                results[count++] = collider;
        }
        return count;
    }
}

public struct Vector2
{
    public float x, y;

    public static float Distance(Vector2 a, Vector2 b) => Numerics.Vector2.Distance(new(a.x, a.y), new(b.x, b.y));

    public static implicit operator Vector2(Vector3 v) => new Vector2 { x = v.x, y = v.y };
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0, 0, 0);

    public static Vector3 up => new Vector3(0, 1, 0);

    public static Vector3 forward => new Vector3(0, 0, 1);

    // Zero for a vector too short to normalize, as in Unity.
    public Vector3 normalized => ((Numerics.Vector3)this).Length() > 1e-5f ? (Vector3)Numerics.Vector3.Normalize(this) : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static implicit operator Numerics.Vector3(Vector3 v) => new(v.x, v.y, v.z);

    public static implicit operator Vector3(Numerics.Vector3 v) => new(v.X, v.Y, v.Z);
}

public struct Quaternion
{
    private Numerics.Quaternion value;

    public static Quaternion identity => new Quaternion { value = Numerics.Quaternion.Identity };

    public static Quaternion AngleAxis(float angle, Vector3 axis)
        => new Quaternion { value = Numerics.Quaternion.CreateFromAxisAngle(axis, angle * System.MathF.PI / 180) };

    public static Vector3 operator *(Quaternion rotation, Vector3 point) => Numerics.Vector3.Transform(point, rotation.value);
}

public static class Time
{
    public static float deltaTime;
}

public static class Random
{
    public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);

    /// <summary>
    /// The "Error: " prefix is this stub's own. The tests look for it in the output.
    /// </summary>
    public static void LogError(object message) => System.Console.WriteLine("Error: " + message);
}
