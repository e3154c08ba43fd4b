// Stand-in for the Unity engine (a host program that can't run here): only the members that the
// game's scripts, the example and the tests call, with the frame loop, coroutines, prefab cloning
// and WWW downloads that the scripts rely on.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene as Unity's player loop does. Each Frame calls Awake once, Start once, Update,
    /// resumes the coroutines whose wait is over, then carries out the frame's Destroy calls.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(IEnumerator routine, int frame)> routines = new List<(IEnumerator, int)>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>();
        static int frameCount;

        /// <summary>True while a coroutine has not finished, e.g. while it waits for a download.</summary>
        public static bool Waiting => routines.Count > 0;

        /// <summary>Forgets the scene, before a new one is built.</summary>
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            awoken.Clear();
            started.Clear();
        }

        public static void Frame()
        {
            frameCount++;
            foreach (MonoBehaviour c in Live())
                if (awoken.Add(c)) Call(c, "Awake");
            foreach (MonoBehaviour c in Live())
                if (started.Add(c)) Call(c, "Start");
            foreach (MonoBehaviour c in Live())
                Call(c, "Update");
            foreach (var r in routines.ToArray())
            {
                if (r.frame < frameCount && !(r.routine.Current is WWW www && !www.isDone))
                {
                    routines.Remove(r);
                    Resume(r.routine);
                }
            }
            foreach (Object o in doomed)
            {
                if (o is GameObject g)
                {
                    g.transform.SetParent(null);
                    objects.RemoveAll(x => x.transform.IsChildOf(g.transform));
                }
                else if (o is Component k)
                    k.gameObject.components.Remove(k);
            }
            doomed.Clear();
        }

        static MonoBehaviour[] Live()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
        }

        static void Call(Component c, string message)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null) Safe(() => m.Invoke(c, null));
        }

        internal static void Resume(IEnumerator routine)
        {
            Safe(() =>
            {
                if (routine.MoveNext()) routines.Add((routine, frameCount));
            });
        }

        internal static void Destroy(Object obj) => doomed.Add(obj);

        /// <summary>As in Unity, an exception in a script is logged and the game goes on.</summary>
        internal static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                e = e is TargetInvocationException t ? t.InnerException : e;
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Clones the object's GameObject with its children and components, as a prefab instance:
        /// references that lay inside the original point at their clones, the rest stay, and event
        /// listeners added at run time are not copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            Copy(original is Component c ? c.gameObject : original as GameObject, map);
            foreach (Component k in map.Values.OfType<Component>().Where(k => !(k is Transform)))
            {
                for (Type type = k.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(k);
                        if (value is Object o && map.TryGetValue(o, out Object clone))
                            f.SetValue(k, clone);
                        else if (value is Events.UnityEventBase)
                            f.SetValue(k, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            return (T)map[original];
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name + (map.Count == 0 ? "(Clone)" : ""));
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Where(c => !(c is Transform)))
            {
                var k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                copy.components.Add(k);
                map[c] = k;
            }
            for (int i = 0; i < original.transform.childCount; i++)
                Copy(original.transform.GetChild(i).gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Also for a component whose constructor is private.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>Calls the method of that name on every script of this object that has one.</summary>
        public void SendMessage(string methodName, object value)
        {
            var receivers = components.Select(c => (c, m: c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                .Where(r => r.m != null).ToList();
            if (receivers.Count == 0) Debug.LogError("SendMessage " + methodName + " has no receiver!");
            foreach (var (c, m) in receivers)
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        /// <summary>The active object of that name, or null.</summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the coroutine to its first yield at once; the frames resume it.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public bool IsChildOf(Transform parent) => this == parent || (this.parent != null && this.parent.IsChildOf(parent));
    }

    public class Animator : MonoBehaviour
    {
        readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public void SetInteger(string name, int value) => integers[name] = value;
        public int GetInteger(string name) => integers.TryGetValue(name, out int value) ? value : 0;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>Kept in a file beside the program, which Save writes and the next run reads.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static readonly Dictionary<string, string> prefs = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value.ToString();
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(prefs));
    }

    /// <summary>
    /// A GET, or a POST with headers, through HttpClient (which honours http_proxy); file:// URLs
    /// are read from disk. A coroutine that yields it waits until it is done.
    /// </summary>
    public class WWW
    {
        readonly Task<(byte[] bytes, string error)> download;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            download = Download(url, postData, headers);
        }

        static async Task<(byte[], string)> Download(string url, byte[] postData, Hashtable headers)
        {
            try
            {
                if (url.StartsWith("file://"))
                    return (File.ReadAllBytes(new Uri(url).LocalPath), null);
                using var client = new HttpClient();
                HttpResponseMessage response;
                if (postData == null)
                    response = await client.GetAsync(url);
                else
                {
                    var content = new ByteArrayContent(postData);
                    foreach (DictionaryEntry h in headers)
                        content.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
                    response = await client.PostAsync(url, content);
                }
                byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                return (bytes, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }
        }

        public bool isDone => download.IsCompleted;
        public string error => download.Result.error;
        public string text => download.Result.bytes == null ? "" : Encoding.UTF8.GetString(download.Result.bytes);

        /// <summary>Null on error; a PNG's size is read from its header, other data gives 8x8 as Unity's does.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] b = download.Result.bytes;
                if (error != null) return null;
                bool png = b.Length >= 24 && Encoding.ASCII.GetString(b, 1, 3) == "PNG";
                return png ? new Texture2D(BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20))) : new Texture2D(8, 8);
            }
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new Color(1, 1, 1, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public override string ToString() => this == white ? "white" : this == green ? "green" : $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Time
    {
        public static float timeScale = 1;
    }

    public static class Mathf
    {
        public static float Ceil(float f) => (float)Math.Ceiling(f);
    }

    public static class Application
    {
        public static int loadedLevel { get; private set; }

        /// <summary>No scene file exists: the load is logged and recorded.</summary>
        public static void LoadLevel(int index)
        {
            loadedLevel = index;
            Debug.Log("Loading level " + index);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
