// The engine's part: builds the scene, runs frames, takes a player's typed input and prints what is on screen.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        // Invariant culture makes float.Parse read "0.5" and Screen print numbers with a dot,
        // whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var manager = GameScene.Build();
        EngineHost.RunFrame(); // the scene's first frame runs before any input reaches it
        string line;
        while ((line = Console.ReadLine()) != null)
            Run(line.Trim());
        manager.ClientManager.StopConnection();
        return 0;
    }

    private static void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        // The line splits into at most three parts, so "type NameField two words" keeps "two
        // words" whole as words[2].
        string[] words = line.Split(' ', 3);
        // A command with no argument gets "", so wait and look then throw while parsing it.
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                for (int i = int.Parse(argument); i > 0; i--) EngineHost.RunFrame();
                break;
            case "down":
            case "up":
                Press(argument, words[0] == "down");
                break;
            case "tap":
                // The key is held for exactly one frame.
                Press(argument, true);
                EngineHost.RunFrame();
                Press(argument, false);
                break;
            case "look":
                Input.SetMouseMovement(float.Parse(argument), float.Parse(words[2]));
                break;
            case "click":
                // Find sees only active objects, so a button under an inactive parent reports
                // "nothing to click".
                var button = GameScene.Find(argument)?.GetComponent<Button>();
                if (button == null) Console.WriteLine("nothing to click: " + argument);
                else button.onClick.Invoke();
                break;
            case "type":
                var field = GameScene.Find(argument)?.GetComponent<TMP_InputField>();
                if (field == null) Console.WriteLine("no input field: " + argument);
                else field.text = words.Length > 2 ? words[2] : "";
                break;
            case "slide":
                var slider = GameScene.Find(argument)?.GetComponent<Slider>();
                if (slider == null) Console.WriteLine("no slider: " + argument);
                else slider.value = float.Parse(words[2]);
                break;
            case "show":
                Console.Write(Screen());
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    private static void Press(string key, bool down)
    {
        // mouse0 presses button 0 and mouse1 presses button 1.
        if (key.StartsWith("mouse")) Input.SetMouseButton(int.Parse(key.Substring(5)), down);
        else Input.SetKey(key, down);
    }

    /// What is on screen: texts, input fields, sliders, visible images, cameras and the cursor, one line each.
    public static string Screen()
    {
        // Only enabled behaviours count. Images with alpha 0 and all other types give null and are
        // dropped, and the order of lines follows an unsorted FindObjectsByType.
        var lines = UnityEngine.Object.FindObjectsByType<Behaviour>(FindObjectsSortMode.None).Where(b => b.enabled).Select(b => b switch
        {
            TextMeshProUGUI text => $"{b.name}: {text.text.Replace("\n", "\\n")}",
            TMP_InputField field => $"{b.name}: {field.text}",
            Slider slider => $"{b.name}: {slider.value:0.00}",
            Image image when image.color.a > 0 => $"{b.name}: alpha {image.color.a:0.00}, z rotation {image.rectTransform.localEulerAngles.z:0.00}",
            Camera camera => $"{b.name}: position {camera.transform.position}, euler {camera.transform.eulerAngles}",
            _ => null,
        }).Where(l => l != null);
        // The Cursor line always comes last, and the output ends with a newline.
        return string.Join("\n", lines.Append("Cursor: " + Cursor.lockState)) + "\n";
    }
}
