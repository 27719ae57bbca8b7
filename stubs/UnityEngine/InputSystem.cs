// Stands in for the engine's Input System package; it reads the same keyboard and mouse state as Input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    // An engine asset (a UnityEngine.Object), so cloned scripts share it.
    public class InputActionAsset : Object
    {
        readonly List<InputAction> actions = new List<InputAction>();

        // Reads the .inputactions layout: maps with actions and bindings (plain, or 1D axis composites).
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using JsonDocument doc = JsonDocument.Parse(json, options);
            asset.name = Text(doc.RootElement, "name");
            foreach (JsonElement map in Items(doc.RootElement, "maps"))
            {
                var mapActions = Items(map, "actions").Select(a => new InputAction(Text(a, "name"), Text(a, "type"), Text(a, "id"))).ToList();
                InputAction.Binding composite = null;
                foreach (JsonElement b in Items(map, "bindings"))
                {
                    string path = Text(b, "path");
                    if (Flag(b, "isPartOfComposite"))
                    {
                        if (composite == null) throw new FormatException("Composite part without a composite: " + path);
                        if (path == "") continue; // unbound
                        InputAction.Read(path); // throws on an unsupported path
                        composite.Parts.Add((Text(b, "name").ToLowerInvariant(), path));
                        continue;
                    }
                    composite = null;
                    string actionRef = Text(b, "action");
                    InputAction action = mapActions.Find(a => a.name.Equals(actionRef, StringComparison.OrdinalIgnoreCase) || a.id == actionRef);
                    var binding = new InputAction.Binding { Path = path };
                    if (Flag(b, "isComposite"))
                    {
                        if (!path.StartsWith("1DAxis") && !path.StartsWith("Axis"))
                            throw new NotSupportedException("Only 1D axis composites are supported: " + path);
                        binding.Parts = new List<(string, string)>();
                        composite = binding;
                    }
                    else if (path == "") continue; // unbound
                    else InputAction.Read(path);
                    action?.Bindings.Add(binding);
                }
                asset.actions.AddRange(mapActions);
            }
            return asset;
        }

        public InputAction FindAction(string actionName) =>
            actions.Find(a => a.name.Equals(actionName, StringComparison.OrdinalIgnoreCase));

        static IEnumerable<JsonElement> Items(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();
        static string Text(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        static bool Flag(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.True;
    }

    public class InputAction
    {
        internal sealed class Binding
        {
            public string Path;
            public List<(string Name, string Path)> Parts; // set for a 1D axis composite
        }

        internal readonly List<Binding> Bindings = new List<Binding>();
        bool enabled;

        public string name { get; }
        public string type { get; }
        public string id { get; }

        internal InputAction(string name, string type, string id)
        {
            this.name = name;
            this.type = type;
            this.id = id;
        }

        public void Enable() => enabled = true;

        // A disabled action reads 0; otherwise the sum of its bindings.
        public T ReadValue<T>() where T : struct =>
            typeof(T) == typeof(float) ? (T)(object)Value() : throw new NotSupportedException("ReadValue<" + typeof(T).Name + ">");

        // Actuated to or above the default press point 0.5.
        public bool IsPressed() => Math.Abs(Value()) >= 0.5f;

        float Value() => enabled ? Bindings.Sum(Evaluate) : 0f;

        // A 1D axis is its positive part minus its negative part (strongest control on each side).
        static float Evaluate(Binding b)
        {
            if (b.Parts == null) return Read(b.Path);
            float negative = 0f, positive = 0f;
            foreach ((string part, string path) in b.Parts)
            {
                if (part == "negative") negative = Math.Max(negative, Read(path));
                else if (part == "positive") positive = Math.Max(positive, Read(path));
            }
            return positive - negative;
        }

        internal static float Read(string path)
        {
            string p = path.ToLowerInvariant();
            if (p.StartsWith("<keyboard>/")) return Input.GetKey(p.Substring(11)) ? 1f : 0f;
            return p switch
            {
                "<mouse>/delta/x" => Input.GetAxisRaw("Mouse X"),
                "<mouse>/delta/y" => Input.GetAxisRaw("Mouse Y"),
                "<mouse>/leftbutton" => Input.GetMouseButton(0) ? 1f : 0f,
                "<mouse>/rightbutton" => Input.GetMouseButton(1) ? 1f : 0f,
                "<mouse>/middlebutton" => Input.GetMouseButton(2) ? 1f : 0f,
                _ => throw new NotSupportedException("Unsupported binding path: " + path),
            };
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl escapeKey { get; } = new KeyControl("escape");
    }

    public class KeyControl
    {
        readonly string key;
        internal KeyControl(string key) { this.key = key; }
        public bool wasPressedThisFrame => Input.WasPressedThisFrame(key);
    }
}
