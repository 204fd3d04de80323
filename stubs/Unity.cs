// Stand-in for the Unity engine and player (UnityEngine): what src/ and example/ call, and a text renderer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine;

public class Object
{
    public string name;

    /// <summary>
    /// Unlike Unity, the copy keeps the original's name without (Clone), and components are copied
    /// shallowly, so object fields such as a Button's onClick are shared with the original, where
    /// Unity copies serialized data.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Component
    {
        GameObject copy = new GameObject(original.gameObject.name);
        copy.SetActive(original.gameObject.activeSelf);
        copy.transform.SetParent(parent);
        foreach (Component component in original.gameObject.components.Skip(1))
            copy.Add((Component)component.MemberwiseClone());
        foreach (Transform child in original.transform.children)
            Instantiate(child, copy.transform);
        return (T)copy.components[original.gameObject.components.IndexOf(original)];
    }

    /// <summary>
    /// Here only a GameObject is accepted, and it is just detached at once; Unity destroys objects
    /// or components at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj) => ((GameObject)obj)?.transform.SetParent(null);
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<RectTransform>();
    }

    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)components[0];
    /// <summary>
    /// Only sets the flag here; Unity also calls OnEnable or OnDisable on the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public static GameObject Find(string name) => Player.Active().FirstOrDefault(t => t.gameObject.name == name)?.gameObject;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => Active(gameObject).SelectMany(g => g.components.OfType<T>()).ToArray();
    internal virtual string Describe() => "";

    static IEnumerable<GameObject> Active(GameObject g)
    {
        return g.activeSelf ? g.transform.children.SelectMany(child => Active(child.gameObject)).Prepend(g) : new GameObject[0];
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Transform parent { get; private set; }

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }
}

public class RectTransform : Transform { }

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    /// <summary>
    /// Returns nothing and resumes the routine one frame later whatever it yields; Unity returns a
    /// Coroutine and honours yield instructions such as WaitForSeconds.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Player.Step(routine);
}

public class WaitForEndOfFrame { }

public class Sprite : Object { }

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f)
    {
        this.r = r; this.g = g; this.b = b; this.a = a;
    }

    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public static class Application
{
    static readonly AssemblyName player = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();
    public static string dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/SchoolApp_Data";
    public static string productName = player.Name;
    public static string version = player.Version.ToString(2);
    public static bool isEditor => false;
    public static event Action quitting;
    /// <summary>
    /// Raises quitting only and the process keeps running, whereas a Unity player exits afterwards.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

public static class Screen
{
    public static int width, height;
    public static bool fullScreen;

    public static void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.width = width; Screen.height = height; fullScreen = fullscreen;
    }
}

public static class JsonUtility
{
    public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
}

// Loads a scene (Awake, then Start on its behaviours), runs its frames and renders it.
public static class Player
{
    class MainThread : SynchronizationContext
    {
        internal readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(() => d(state));
    }

    static GameObject scene;
    static MainThread mainThread;
    static List<IEnumerator> waiting;

    public static void Run(GameObject root)
    {
        scene = root;
        waiting = new List<IEnumerator>();
        SynchronizationContext.SetSynchronizationContext(mainThread = new MainThread());
        MonoBehaviour[] behaviours = root.transform.GetComponentsInChildren<MonoBehaviour>();
        foreach (string message in new[] { "Awake", "Start" })
            foreach (MonoBehaviour behaviour in behaviours)
                Call(() => behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(behaviour, null));
    }

    // Runs frames until for 500 ms nothing was posted to the main thread or waited for a frame.
    public static void Settle(Action afterFrame = null)
    {
        for (DateTime last = DateTime.Now; (DateTime.Now - last).TotalMilliseconds < 500; Thread.Sleep(10))
        {
            if (waiting.Count > 0 || !mainThread.queue.IsEmpty)
                last = DateTime.Now;
            List<IEnumerator> resumed = waiting;
            waiting = new List<IEnumerator>();
            while (mainThread.queue.TryDequeue(out Action action))
                Call(action);
            resumed.ForEach(Step);
            afterFrame?.Invoke();
        }
    }

    internal static void Step(IEnumerator routine) => Call(() => { if (routine.MoveNext()) waiting.Add(routine); });

    static void Call(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
        }
    }

    internal static Transform[] Active() => scene.transform.GetComponentsInChildren<Transform>();

    public static string Render()
    {
        return $"Screen {Screen.width}x{Screen.height}{(Screen.fullScreen ? " full screen" : "")}\n" + string.Concat(Active().Select(t =>
            new string(' ', 2 * Depth(t)) + t.gameObject.name + string.Concat(t.gameObject.components.Select(c => c.Describe())) + "\n"));
    }

    static int Depth(Transform t) => t.parent == null ? 0 : 1 + Depth(t.parent);
}
