// Stands in for the engine's logging, saved prefs, input, cursor, camera, audio, particle, line and attribute types (no renderer, no sound device).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
    }

    // Saved in Folder/prefs.txt, one key=value a line (both URI-escaped), rewritten on each Set.
    public static class PlayerPrefs
    {
        static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "fps-game");
        static Dictionary<string, string> values;

        public static string Folder
        {
            get => folder;
            set { folder = value; values = null; }
        }

        static string FilePath => Path.Combine(folder, "prefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) values[Uri.UnescapeDataString(line[..eq])] = Uri.UnescapeDataString(line[(eq + 1)..]);
                    }
                return values;
            }
        }

        static string Get(string key) => Values.TryGetValue(key, out string v) ? v : null;

        static void Set(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(folder);
            File.WriteAllLines(FilePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }

        public static float GetFloat(string key) =>
            float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static int GetInt(string key) =>
            int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static string GetString(string key) => Get(key) ?? "";
        public static void SetString(string key, string value) => Set(key, value ?? "");
    }

    public enum KeyCode { W, A, S, D, Space, Alpha1, Alpha2, R, Escape, O, P }

    // Keyboard and mouse state set by the host. A press reads as held from then on and as
    // "down" during the next frame only; mouse movement lasts one frame.
    public static class Input
    {
        // Key names by KeyCode value, then mouse buttons 0..2 (the engine's "mouse 0" names).
        static readonly string[] names = { "w", "a", "s", "d", "space", "1", "2", "r", "escape", "o", "p", "mouse 0", "mouse 1", "mouse 2" };
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
        static float mouseX, mouseY;

        static string Check(string name) =>
            Array.IndexOf(names, name) >= 0 ? name : throw new ArgumentException("Input Key named: " + name + " is unknown");
        static string Mouse(int button) => Check("mouse " + button);

        public static void SetKey(string name, bool isDown)
        {
            Check(name);
            if (!isDown) held.Remove(name);
            else if (held.Add(name)) down.Add(name);
        }

        public static void SetMouseButton(int button, bool isDown) => SetKey(Mouse(button), isDown);

        public static void SetMouseMovement(float dx, float dy)
        {
            mouseX = dx;
            mouseY = dy;
        }

        internal static bool WasPressedThisFrame(string name) => down.Contains(Check(name));

        internal static void EndFrame()
        {
            down.Clear();
            mouseX = mouseY = 0f;
        }

        internal static void ResetState()
        {
            held.Clear();
            EndFrame();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public static bool GetKey(string name) => held.Contains(Check(name));
        public static bool GetKey(KeyCode key) => GetKey(names[(int)key]);
        public static bool GetKeyDown(string name) => WasPressedThisFrame(name);
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(names[(int)key]);
        public static bool GetMouseButton(int button) => held.Contains(Mouse(button));
        public static bool GetMouseButtonDown(int button) => down.Contains(Mouse(button));

        public static float GetAxisRaw(string axis) => axis switch
        {
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            _ => throw new ArgumentException("Input Axis " + axis + " is not set up."),
        };
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main =>
            FindObjectsByType<Camera>(FindObjectsSortMode.None)
                .FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
    }

    public class Renderer : Behaviour { }

    public class LineRenderer : Renderer
    {
        // A new line has two points; arrays are replaced, never changed in place.
        [SerializeField] Vector3[] points = { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get => points.Length;
            set { Vector3[] p = points; Array.Resize(ref p, Math.Max(0, value)); points = p; }
        }

        // Like the engine, only the first positionCount points are used.
        public void SetPositions(Vector3[] positions)
        {
            Vector3[] p = (Vector3[])points.Clone();
            Array.Copy(positions, p, Math.Min(p.Length, positions.Length));
            points = p;
        }

        public Vector3 GetPosition(int index) => points[index];
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    public class AudioSource : Behaviour
    {
        // No sound device: each sound is logged.
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Debug.Log("sound: " + (clip != null ? clip.name : "none") + ", volume " + volumeScale.ToString("0.00", CultureInfo.InvariantCulture));
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public class ParticleSystem : Component
    {
        [SerializeField] bool playing;
        [SerializeField] ParticleSystemScalingMode scaling = ParticleSystemScalingMode.Local;

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);

        public void Play() => playing = true;

        // Writes through to its system, as the engine's modules do.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public ParticleSystemScalingMode scalingMode
            {
                get => system.scaling;
                set => system.scaling = value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace Unity.Collections
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : System.Attribute { }
}

namespace Unity.VisualScripting
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public sealed class SerializeAttribute : System.Attribute { }
}
