// Stand-in for the Unity engine, the host that loads the scripts: only what the scripts call and
// what the host needs to build a scene and run its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public class Object
{
    private string objectName;
    public virtual string name { get => objectName; set => objectName = value; }
    internal object Clone() => MemberwiseClone();

    /// <summary>
    /// Copies the object with its children and components, field values copied; a field that
    /// points inside the original points at its copy. The copy goes under parent and wakes.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        Dictionary<object, object> copies = new Dictionary<object, object>();
        GameObject copy = original.Copy(copies);
        foreach (Component component in copies.Values.OfType<Component>())
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(component) is object value && copies.TryGetValue(value, out object mapped))
                        field.SetValue(component, mapped);
        copy.transform.parent = parent;
        parent?.children.Add(copy.transform);
        copy.Wake();
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class MonoBehaviour : Component
{
    private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    private bool awoken, started;

    public MonoBehaviour() => behaviours.Add(this);

    /// <summary>
    /// The host's call, one frame: Start once for each behaviour active in the hierarchy, then
    /// Update, then LateUpdate; then pressed keys are released.
    /// </summary>
    public static void RunFrame()
    {
        foreach (MonoBehaviour b in Live().Where(b => !b.started))
        {
            b.started = true;
            b.Call("Start");
        }
        foreach (MonoBehaviour b in Live()) b.Call("Update");
        foreach (MonoBehaviour b in Live()) b.Call("LateUpdate");
        Input.down.Clear();
    }

    private static IEnumerable<MonoBehaviour> Live() => behaviours.ToArray().Where(b => b.gameObject?.activeInHierarchy == true);

    internal void Enable()
    {
        bool first = !awoken;
        awoken = true;
        if (first) Call("Awake");
        Call("OnEnable");
    }

    internal void Copied()
    {
        awoken = started = false;
        behaviours.Add(this);
    }

    /// <summary>As in Unity, an exception is logged and the frame goes on.</summary>
    private void Call(string method)
    {
        try
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }
}

public class GameObject : Object
{
    private List<Component> components = new List<Component>();
    private bool active = true;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        transform.gameObject = this;
        this.components.Add(transform);
    }

    public Transform transform { get; private set; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        if (activeInHierarchy) (component as MonoBehaviour)?.Enable();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>Its own object first, then up the parents.</summary>
    public T GetComponentInParent<T>()
    {
        T found = GetComponent<T>();
        return found != null || transform.parent == null ? found : transform.parent.gameObject.GetComponentInParent<T>();
    }

    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        active = value;
        if (!was) Wake();
    }

    /// <summary>
    /// Awake (once) and OnEnable for the behaviours of an object that has become active in the
    /// hierarchy, and for what lies below it.
    /// </summary>
    internal void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray()) b.Enable();
        foreach (Transform child in transform.children.ToArray()) child.gameObject.Wake();
    }

    internal GameObject Copy(Dictionary<object, object> copies)
    {
        GameObject copy = (GameObject)Clone();
        copies[this] = copy;
        copy.components = components.Select(c =>
        {
            Component k = (Component)c.Clone();
            copies[c] = k;
            k.gameObject = copy;
            (k as MonoBehaviour)?.Copied();
            return k;
        }).ToList();
        copy.transform = (Transform)copies[transform];
        copy.transform.children = transform.children.Select(child => child.gameObject.Copy(copies).transform).ToList();
        copy.transform.children.ForEach(child => child.parent = copy.transform);
        return copy;
    }
}

public class Transform : Component
{
    internal List<Transform> children = new List<Transform>();
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Transform parent { get; internal set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        bool was = gameObject.activeInHierarchy;
        parent?.children.Remove(this);
        parent = newParent;
        parent?.children.Add(this);
        if (!was) gameObject.Wake();
    }
}

public class RectTransform : Transform
{
    public Vector2 anchoredPosition, sizeDelta;
}

public record struct Vector2(float x, float y);

public record struct Vector3(float x, float y, float z);

public class CanvasGroup : Component
{
    public bool interactable = true;
}

public enum KeyCode { Escape = 27 }

public static class Input
{
    internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    /// <summary>The host's call: the key is down for the next frame only.</summary>
    public static void PressKey(KeyCode key) => down.Add(key);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

/// <summary>Kept in PlayerPrefs.json in the working directory, so that a later start sees it.</summary>
public static class PlayerPrefs
{
    private const string FileName = "PlayerPrefs.json";

    private static Dictionary<string, string> Read() =>
        File.Exists(FileName) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) : new Dictionary<string, string>();

    public static string GetString(string key) => Read().GetValueOrDefault(key, "");

    public static void SetString(string key, string value)
    {
        Dictionary<string, string> prefs = Read();
        prefs[key] = value;
        File.WriteAllText(FileName, JsonSerializer.Serialize(prefs));
    }
}

public class AudioClip : Object
{
    private float[] data;
    public int frequency { get; private set; }
    public int channels { get; private set; }
    /// <summary>Samples per channel.</summary>
    public int samples { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

    /// <summary>The interleaved samples from offsetSamples on, as many as the array holds.</summary>
    public bool GetData(float[] data, int offsetSamples)
    {
        Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
        return true;
    }

    public bool SetData(float[] data, int offsetSamples)
    {
        Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
        return true;
    }
}

public class TextAsset : Object
{
    public TextAsset(string text) => this.text = text;
    public string text { get; }
}

public static class Resources
{
    /// <summary>From the Resources folder beside the program, by name without its ending.</summary>
    public static T Load<T>(string path) where T : Object
    {
        string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
        return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
    }
}
