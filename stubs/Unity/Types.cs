// Stand-in for the Unity engine's value types, attributes and static services (Time, Input, Screen,
// Application, PlayerPrefs, Debug, Resources, ...), with only the members that the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type type) { m_Type0 = type; }
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
    }

    public enum KeyCode
    {
        None = 0, Return = 13,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Time
    {
        static double _time;
        public static float time => (float)_time;
        public static double timeAsDouble => _time;
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Time moves only when this is called, by dt seconds and one frame each time, rather than
        /// with the engine's own frame loop as in Unity.
        /// </summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt;
            _time += dt;
            frameCount++;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static readonly bool[] pendingMouseDown = new bool[3], pendingMouseUp = new bool[3];

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Always zero in this stub, unlike Unity, which reports how far the mouse wheel moved this
        /// frame.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDown[button];
        public static bool GetMouseButtonUp(int button) => mouseUp[button];

        /// <summary>Holds the key down for the next frame (the console's "key" command).</summary>
        internal static void PressKey(KeyCode key) => pendingDown.Add(key);

        internal static void Mouse(int button, bool isDown)
        {
            if (isDown) pendingMouseDown[button] = true; else pendingMouseUp[button] = true;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (var k in pendingDown) down.Add(k);
            pendingDown.Clear();
            for (int i = 0; i < 3; i++)
            {
                mouseDown[i] = pendingMouseDown[i];
                mouseUp[i] = pendingMouseUp[i];
                if (mouseDown[i]) mouseHeld[i] = true;
                if (mouseUp[i]) mouseHeld[i] = false;
                pendingMouseDown[i] = pendingMouseUp[i] = false;
            }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        /// <summary>
        /// A fixed 96 in this stub, unlike Unity, which reports the density of the device's screen.
        /// </summary>
        public static float dpi => 96f;

        /// <summary>
        /// The fullscreen argument is ignored in this stub, and no window is resized; only the
        /// stored width and height change.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (Screen.width != width || Screen.height != height)
                Debug.Log($"Screen.SetResolution {width}x{height}");
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Application
    {
        /// <summary>The product version, set by the build file (AssemblyInformationalVersion).</summary>
        public static string version
        {
            get
            {
                var a = (System.Reflection.AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(
                    typeof(Application).Assembly, typeof(System.Reflection.AssemblyInformationalVersionAttribute));
                return a?.InformationalVersion ?? "1.0.0";
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Unity closes the player here; this stub only logs and raises a flag, so the call returns
        /// and the program keeps running until that flag is acted on.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Player.QuitRequested = true;
        }

        /// <summary>There is no browser here: the URL is written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    /// <summary>Values come from a key=value file named by the UNITY_PLAYERPREFS setting.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> Load()
        {
            var d = new Dictionary<string, string>();
            var path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return d;
            foreach (var line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0) d[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return d;
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Load().TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : defaultValue;
    }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string level, object message)
        {
            lock (gate) Console.Error.WriteLine("[" + level + "] " + message);
        }

        public static void Log(object message) => Write("log", message);
        public static void LogError(object message) => Write("error", message);
        public static void LogException(Exception e) => Write("exception", e);
    }

    /// <summary>Holds the prefabs that the start registers under their Resources paths.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static void Register(string path, GameObject prefab)
        {
            Player.MakePrefab(prefab);
            prefab.SetActiveSilently(true);
            assets[path] = prefab;
        }

        public static Object Load(string path) => assets.TryGetValue(path, out var o) ? o : null;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly int startedFrame;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal Coroutine child;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            startedFrame = Time.frameCount;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done = () => true;
        public bool isDone => done();
    }

    public class Camera : Behaviour
    {
        static Camera _main;
        /// <summary>
        /// Unity picks the first enabled camera tagged MainCamera; this stub takes whatever Camera
        /// it finds first and keeps it for later calls.
        /// </summary>
        public static Camera main => _main ? _main : (_main = Object.FindObjectOfType<Camera>());
        public float orthographicSize { get; set; } = 5f;

        /// <summary>An orthographic camera: one world unit is Screen.height / (2 * size) pixels.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unit = 2f * orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, p.z);
        }
    }

    public static class GL
    {
        /// <summary>
        /// Empty in this stub: Unity hands the callback and eventID to the render thread to run,
        /// here nothing is called.
        /// </summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { rect = rect, name = texture?.name ?? "" };
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB24 = 3 }

    /// <summary>Pixels kept as RGBA bytes, bottom row first as in Unity; PNG through System.Drawing.</summary>
    public class Texture2D : Texture
    {
        internal byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored here, and the buffer always holds four
        /// bytes per pixel, whereas Unity sizes it by the format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data.Length != width * height * 4) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            pixels = (byte[])data.Clone();
        }

        /// <summary>
        /// Empty in this stub: Unity uploads the pixels to the GPU, while here there is no GPU copy
        /// and the pixels array is the only image data.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            using (var bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int i = ((height - 1 - y) * width + x) * 4;
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(pixels[i + 3], pixels[i], pixels[i + 1], pixels[i + 2]));
                    }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Unity returns false for data it cannot decode; here the System.Drawing Bitmap
        /// constructor throws instead, and a load that gets past it always returns true.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var bmp = new System.Drawing.Bitmap(ms))
            {
                width = bmp.Width;
                height = bmp.Height;
                pixels = new byte[width * height * 4];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        var c = bmp.GetPixel(x, y);
                        int i = ((height - 1 - y) * width + x) * 4;
                        pixels[i] = c.R; pixels[i + 1] = c.G; pixels[i + 2] = c.B; pixels[i + 3] = c.A;
                    }
            }
            return true;
        }
    }

    /// <summary>Sound is not played here: a clip is a named placeholder.</summary>
    public class AudioClip : Object
    {
        public static AudioClip Create(string name) => new AudioClip { name = name };
    }

    /// <summary>Records and logs each clip it is asked to play.</summary>
    public class AudioSource : Behaviour
    {
        internal readonly List<string> played = new List<string>();

        public void PlayOneShot(AudioClip clip)
        {
            var n = clip == null ? "null" : clip.name;
            played.Add(n);
            Debug.Log($"AudioSource {gameObject.name} PlayOneShot {n}");
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public static class OnDemandRendering
    {
        public static int renderFrameInterval { get; set; } = 1;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
