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
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonElement map in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                foreach (JsonElement a in map.GetProperty("actions").EnumerateArray())
                    asset.actions.Add(new InputAction(a.GetProperty("name").GetString()));
                InputAction.Binding composite = null;
                foreach (JsonElement b in map.GetProperty("bindings").EnumerateArray())
                {
                    var binding = new InputAction.Binding { Path = b.GetProperty("path").GetString() };
                    if (Flag(b, "isPartOfComposite"))
                    {
                        if (b.GetProperty("name").GetString() == "negative") composite.Negative = binding.Path;
                        else composite.Positive = binding.Path;
                        continue;
                    }
                    if (Flag(b, "isComposite")) composite = binding;
                    asset.FindAction(b.GetProperty("action").GetString()).Bindings.Add(binding);
                }
            }
            return asset;
        }

        public InputAction FindAction(string actionName) =>
            actions.Find(a => a.name.Equals(actionName, StringComparison.OrdinalIgnoreCase));

        static bool Flag(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.True;
    }

    public class InputAction
    {
        internal sealed class Binding
        {
            public string Path, Negative, Positive; // Negative and Positive set for a 1D axis composite
        }

        internal readonly List<Binding> Bindings = new List<Binding>();
        internal readonly string name;
        bool enabled;

        internal InputAction(string name) => this.name = name;

        public void Enable() => enabled = true;

        // A disabled action reads 0; otherwise the sum of its bindings.
        public T ReadValue<T>() => (T)(object)Value();

        // Actuated to or above the default press point 0.5.
        public bool IsPressed() => Math.Abs(Value()) >= 0.5f;

        float Value() => enabled ? Bindings.Sum(b => b.Negative != null || b.Positive != null ? Read(b.Positive) - Read(b.Negative) : Read(b.Path)) : 0f;

        // Keyboard keys by Input's names, and the mouse's movement.
        static float Read(string path) => path switch
        {
            null => 0f,
            "<Mouse>/delta/x" => Input.GetAxisRaw("Mouse X"),
            "<Mouse>/delta/y" => Input.GetAxisRaw("Mouse Y"),
            _ => Input.GetKey(path.Substring("<Keyboard>/".Length)) ? 1f : 0f,
        };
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
