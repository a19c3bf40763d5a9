// Stand-in for the Unity engine, which is not rebuilt here: a plain scene of game objects and
// components, the frame step, coroutines, input, camera and textures, with only the members that the
// puzzle scripts and the example call. Time.Step and the members marked "host" are not Unity's: the
// example, in the Unity player's place, uses them to run frames and hand on the player's input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    /// <summary>
    /// Only a null check: unlike Unity, a destroyed object still counts as true.
    /// </summary>
    public static implicit operator bool(Object o) => o != null;

    /// <summary>
    /// Removes at once, whereas Unity's Destroy waits until the end of the frame.
    /// </summary>
    public static void Destroy(Object o) => DestroyImmediate(o);

    public static void DestroyImmediate(Object o)
    {
        if (o is GameObject g)
        {
            g.Remove();
        }
        else if (o is Component c)
        {
            c.gameObject.components.Remove(c);
        }
    }

    /// <summary>
    /// Copies only the original's own components, not its children, keeps the name without Unity's
    /// "(Clone)" suffix and ignores the rotation; each Renderer gets its own copy of the Material.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
    {
        var copy = new GameObject(original.name) { tag = original.tag };
        foreach (var c in original.components.Skip(1))
        {
            var k = (Component)c.MemberwiseClone();
            k.gameObject = copy;
            if (k is Renderer r)
            {
                r.material = (Material)r.material.MemberwiseClone();
            }
            copy.components.Add(k);
        }
        copy.transform.localScale = original.transform.localScale;
        copy.transform.SetParent(parent);
        copy.transform.position = position;
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> scene = new();
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    bool active = true;

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        scene.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
    string path => transform.parent ? transform.parent.gameObject.path + "/" + name : name;

    public void SetActive(bool value) => active = value;
    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

    public T AddComponent<T>() where T : Component
    {
        var c = (T)Activator.CreateInstance(typeof(T), true);
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    // calls the method on the object's behaviours; one that returns IEnumerator runs as a coroutine
    public void SendMessage(string methodName, object value = null)
    {
        foreach (var b in components.OfType<MonoBehaviour>().ToList())
        {
            b.Call(methodName, value);
        }
    }

    public static GameObject Find(string name) => scene.FirstOrDefault(g => g.activeInHierarchy && ("/" + g.path).EndsWith("/" + name));
    public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

    internal void Remove()
    {
        foreach (var child in transform.children.ToList())
        {
            child.gameObject.Remove();
        }
        transform.SetParent(null);
        scene.Remove(this);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public Component GetComponent(string type) => gameObject.GetComponent(type);
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Vector3 localPosition;
    public Vector3 localScale = new(1, 1, 1);

    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 position
    {
        get => parent ? parent.position + localPosition : localPosition;
        set => localPosition = parent ? value - parent.position : value;
    }

    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class MonoBehaviour : Component
{
    internal static readonly List<IEnumerator> routines = new();
    internal bool started;

    // runs at once up to the first yield, as in Unity
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            routines.Add(routine);
        }
    }

    // an exception from a script is printed and the game goes on, as in Unity
    internal void Call(string methodName, object value = null)
    {
        var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        try
        {
            if (method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }) is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }
        catch (TargetInvocationException e)
        {
            Console.WriteLine(e.InnerException);
        }
    }
}

public static class Time
{
    public static float deltaTime;
    public static float timeScale = 1;

    // host: one frame, in Unity's order: Start of new behaviours, coroutines (WaitForFixedUpdate), Update
    public static void Step(float seconds)
    {
        deltaTime = seconds * timeScale;
        var live = GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        foreach (var b in live.Where(b => !b.started))
        {
            b.started = true;
            b.Call("Start");
        }
        foreach (var r in MonoBehaviour.routines.ToList())
        {
            if (!r.MoveNext())
            {
                MonoBehaviour.routines.Remove(r);
            }
        }
        foreach (var b in live)
        {
            b.Call("Update");
        }
    }
}

public class WaitForFixedUpdate { }

public class HideInInspectorAttribute : Attribute { }

public enum KeyCode { Escape = 27 }

public static class Input
{
    public static Vector3 mousePosition;
    public static readonly HashSet<int> heldMouseButtons = new(); // host
    public static readonly HashSet<KeyCode> heldKeys = new(); // host

    public static bool GetMouseButton(int button) => heldMouseButtons.Contains(button);
    public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
}

// orthographic: a pixel a unit, z the depth from the camera
public class Camera : Component
{
    public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();

    public Vector3 WorldToScreenPoint(Vector3 position) => position - transform.position;
    public Vector3 ScreenToWorldPoint(Vector3 position) => position + transform.position;
}

public class Renderer : Component
{
    public Material material = new();
}

public class Material : Object
{
    public Texture2D mainTexture;
    public Vector2 mainTextureOffset;
    public Vector2 mainTextureScale = new(1, 1);
}

public class Texture2D(int width, int height) : Object
{
    public int width = width, height = height;
}

public static class ImageConversion
{
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        // Reads only the size, not the pixels, and throws on data that is not an image, where
        // Unity's LoadImage returns false.
        using var image = System.Drawing.Image.FromStream(new MemoryStream(data));
        tex.width = image.Width;
        tex.height = image.Height;
        return true;
    }
}

public record struct Vector2(float x, float y);

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

// rotation plays no part here: nothing is rendered
public struct Quaternion
{
    public static Quaternion Euler(Vector3 euler) => new();
}

public static class Mathf
{
    public const float Epsilon = float.Epsilon;

    public static float Abs(float f) => Math.Abs(f);
}

public static class Random
{
    static readonly System.Random generator = new System.Random();

    public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Application
{
    public static event Action quitting;

    /// <summary>
    /// Only raises quitting, whereas Unity's Quit also shuts the player down.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}
