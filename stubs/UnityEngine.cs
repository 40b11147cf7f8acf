// Stand-in for the Unity engine: the scene's objects and components, resources, PNG conversion and the
// frame loop, with only the members the game's scripts use. Unity itself is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Makes a new scene object with fresh components of the original's types.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Only GameObjects can be copied here. Each copied component gets default field
            // values, children are not cloned, and worldPositionStays is ignored; Unity clones the
            // hierarchy and serialized values.
            var source = (GameObject)(Object)original;
            var copy = new GameObject(source.name + "(Clone)");
            copy.transform.parent = parent;
            foreach (Component component in source.components.Skip(1))
            {
                copy.AddComponent(component.GetType());
            }

            return (T)(Object)copy;
        }

        public static void Destroy(Object obj)
        {
            // A Component argument throws here, and removal from the scene is immediate. Unity
            // also destroys components and delays destroying the object until the current frame's
            // update is done.
            var go = (GameObject)obj;
            foreach (Transform t in go.GetComponentsInChildren<Transform>())
            {
                GameObject.live.Remove(t.gameObject);
            }

            go.transform.parent = null;
        }

        internal virtual void Read(string file)
        {
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
            AddComponent<RectTransform>();
        }

        // A prefab: loaded from Resources, not in the scene.
        private GameObject()
        {
            AddComponent<RectTransform>();
        }

        // Every object carries a RectTransform here, UI or not.
        public Transform transform { get { return (Transform)components[0]; } }

        public static GameObject Find(string name)
        {
            return live.FirstOrDefault(go => go.name == name);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Neither Awake nor OnEnable runs here; only Start is queued, and only for objects in
            // the scene. Unity calls Awake and OnEnable as the component is added.
            if (component is MonoBehaviour behaviour && live.Contains(this))
            {
                PlayerLoop.unstarted.Add(behaviour);
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.Walk().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        }

        // Lines of component type names.
        internal override void Read(string file)
        {
            foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
            {
                AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(line.Trim())).First(t => t != null));
            }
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

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            if (PlayerLoop.Step(stack))
            {
                PlayerLoop.coroutines.Add(stack);
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
            }
        }

        internal IEnumerable<Transform> Walk()
        {
            return new[] { this }.Concat(_children.SelectMany(c => c.Walk()));
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Component
    {
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public enum FilterMode
    {
        Bilinear
    }

    public class Texture : Object
    {
    }

    /// <summary>
    /// Pixels are stored row by row from the bottom, as in Unity.
    /// </summary>
    public class Texture2D : Texture
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        internal Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            colors.CopyTo(pixels, 0);
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            PngBuilder png = PngBuilder.Create(tex.width, tex.height, true);
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    Color c = tex.pixels[y * tex.width + x];
                    png.SetPixel(new Pixel(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a), false), x, tex.height - 1 - y);
                }
            }

            return png.Save();
        }

        /// <summary>
        /// Replaces the texture's size and pixels with the PNG's.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            Png png = Png.Open(data);
            tex.width = png.Width;
            tex.height = png.Height;
            tex.pixels = new Color[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
            {
                for (int x = 0; x < png.Width; x++)
                {
                    Pixel p = png.GetPixel(x, png.Height - 1 - y);
                    tex.pixels[y * png.Width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
                }
            }

            // Always true when it returns at all. Unity's LoadImage returns false for data it
            // cannot read.
            return true;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255);
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// A settable field that starts null here; in Unity it is a read-only property set by the
        /// platform.
        /// </summary>
        public static string persistentDataPath;
        public static string dataPath = System.AppContext.BaseDirectory;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Loads the files under Resources/ beside the program, by path without extension.
    /// </summary>
    public static class Resources
    {
        // The scripts' untyped loads are prefabs.
        public static Object Load(string path)
        {
            // Always loads as a GameObject. Unity's untyped Load returns the asset at the path
            // whatever its type.
            return Load<GameObject>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(System.AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }

            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileName(path);
            asset.Read(file);
            return asset;
        }
    }

    public class TextAsset : Object
    {
        public string text;

        internal override void Read(string file)
        {
            text = File.ReadAllText(file);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>
    /// The frame loop, in Unity's order: Start of new behaviours, due timers, tweens, coroutines; actions
    /// sent to the main thread run first.
    /// </summary>
    public static class PlayerLoop
    {
        internal static float time;
        internal static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        internal static readonly List<Stack<IEnumerator>> coroutines = new List<Stack<IEnumerator>>();

        public static void RunFrame(float seconds)
        {
            time += seconds;
            UnityFx.Async.AsyncUtility.RunQueued();
            foreach (MonoBehaviour behaviour in unstarted.ToArray())
            {
                unstarted.Remove(behaviour);
                // Start runs even when enabled is false; Unity calls Start only on an enabled
                // script.
                behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }

            Timer.Tick(time);
            Toki.Tween.XTween.Tick(seconds);
            foreach (Stack<IEnumerator> routine in coroutines.ToArray())
            {
                if (!Step(routine))
                {
                    coroutines.Remove(routine);
                }
            }
        }

        /// <summary>
        /// Empties the scene and every pending timer, tween and coroutine, as a new run would.
        /// </summary>
        public static void Reset()
        {
            time = 0;
            GameObject.live.Clear();
            unstarted.Clear();
            coroutines.Clear();
            Timer.pending.Clear();
            Toki.Tween.XTween.playing.Clear();
        }

        // Runs a coroutine to its next yield; a yielded IEnumerator runs to its end first. False once done.
        internal static bool Step(Stack<IEnumerator> routine)
        {
            while (routine.Count > 0)
            {
                IEnumerator top = routine.Peek();
                if (!top.MoveNext())
                {
                    routine.Pop();
                }
                else if (top.Current is IEnumerator inner)
                {
                    routine.Push(inner);
                }
                else
                {
                    // Any other yielded value, null or a wait object alike, resumes on the next
                    // RunFrame; Unity honours waits such as WaitForSeconds.
                    return true;
                }
            }

            return false;
        }
    }
}
