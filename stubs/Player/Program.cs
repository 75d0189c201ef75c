// Stands in for the Unity player: loads the Main layout, runs frames on a simulated clock and takes a user's
// taps, typing and waits as commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--prefs") StandInSettings.PrefsFile = args[i + 1];
            else if (args[i] == "--music") StandInSettings.MusicFolder = args[i + 1];
            else if (args[i] == "--mic") StandInSettings.MicrophoneFile = args[i + 1];
            else { Console.Error.WriteLine("usage: Player [--prefs FILE] [--music DIR] [--mic FILE.wav]"); return 2; }
        }
        Engine.LoadScene("Main");
        Engine.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Engine.Frame();
        }
        Engine.Quit();
        return 0;
    }

    static void Run(string line)
    {
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "screen":
                foreach (GameObject g in rest == "" ? Engine.All().Where(g => g.transform.parent == null).ToList() : new List<GameObject> { Find(rest) })
                    Print(g, 0);
                break;
            case "tap":
                GameObject target = Touch(parts[0]);
                Button button = target.GetComponent<Button>();
                Toggle toggle = target.GetComponent<Toggle>();
                // Only activeInHierarchy and Button.enabled are checked. Unity's Button and Toggle
                // also ignore a click when interactable is false, but this command fires onClick
                // or flips isOn anyway.
                if (!target.activeInHierarchy || button != null && !button.enabled) throw new Exception(parts[0] + " takes no tap now");
                if (button != null) button.onClick.Invoke();
                else if (toggle != null) toggle.isOn = !toggle.isOn;
                else throw new Exception(parts[0] + " is no button or toggle");
                break;
            case "type":
                InputField input = Touch(parts[0]).GetComponent<InputField>();
                // The whole text is set in one step, so onValueChanged fires once with the full
                // string. Typing in Unity fires it once for each character entered.
                input.text = rest.Substring(parts[0].Length).Trim();
                input.onEndEdit.Invoke(input.text);
                break;
            case "slide":
                GameObject slider = Touch(parts[0]);
                if (!slider.activeInHierarchy) throw new Exception(parts[0] + " is hidden");
                slider.GetComponent<Slider>().value = float.Parse(parts[1], CultureInfo.InvariantCulture);
                slider.GetComponent<EventTrigger>()?.endDrag.Invoke();
                break;
            case "set":
                string[] member = parts[1].Split('.');
                Component component = Touch(parts[0]).GetComponents<Component>().First(c => c.GetType().Name == member[0]);
                FieldInfo field = component.GetType().GetField(member[1]);
                field.SetValue(component, Layout.ConvertArg(parts[2], field.FieldType));
                break;
            case "send":
                Touch(parts[0]).SendMessage(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : null);
                break;
            case "wait":
                for (double t = 0; t < double.Parse(parts[0], CultureInfo.InvariantCulture) - 1e-9; t += Engine.FrameTime) Engine.Frame();
                break;
            case "light":
                BluetoothPlugin.PutInRange(parts[0], parts[1]);
                break;
            case "bluetooth":
                BluetoothPlugin.SetBluetooth(parts[0] == "on");
                break;
            case "background":
                Engine.Pause(parts[0] == "on");
                break;
            case "notify":
                NotificationService.Deliver(rest);
                break;
            default:
                throw new Exception("unknown command: " + words[0]);
        }
    }

    /// <summary>A path of object names from a scene root, or from the object of that name drawn on top (the last active one).</summary>
    static GameObject Find(string path)
    {
        string first = path.Split('/')[0];
        List<GameObject> all = Engine.All().ToList();
        GameObject start = all.FirstOrDefault(g => g.transform.parent == null && g.name == first)
            ?? all.LastOrDefault(g => g.name == first && g.activeInHierarchy) ?? all.FirstOrDefault(g => g.name == first)
            ?? throw new Exception("no object " + path);
        return Layout.Find(path, new[] { start });
    }

    /// <summary>The object a touch at this path reaches: none while an active panel that covers the screen is drawn over
    /// it (later in the same canvas, the object not inside the panel).</summary>
    static GameObject Touch(string path)
    {
        GameObject target = Find(path);
        List<GameObject> drawn = Engine.All().ToList();
        GameObject cover = drawn.Skip(drawn.IndexOf(target) + 1).TakeWhile(g => g.transform.parent != null)
            .FirstOrDefault(g => g.coversScreen && g.activeInHierarchy);
        if (cover != null) throw new Exception(path + " is under " + cover.name + ", which covers the screen");
        return target;
    }

    static void Print(GameObject g, int depth)
    {
        if (!g.activeInHierarchy) return;
        var line = new StringBuilder(new string(' ', depth * 2) + g.name);
        foreach (Component c in g.GetComponents<Component>())
        {
            if (c is Text text) line.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
            else if (c is InputField input) line.Append(" [input \"" + input.text + "\"]");
            else if (c is Button button) line.Append(button.enabled ? " [button]" : " [button off]");
            else if (c is Toggle toggle) line.Append(toggle.isOn ? " [on]" : " [off]");
            else if (c is Slider slider) line.Append(" [slider " + slider.value.ToString(CultureInfo.InvariantCulture) + "]");
        }
        Console.WriteLine(line);
        foreach (Transform child in g.transform) Print(child.gameObject, depth + 1);
    }
}
