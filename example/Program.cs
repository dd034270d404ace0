// The start: does the engine's part. Builds the scene "Main", runs it to the main menu, then reads
// commands from standard input, one a line, until the input ends (a word that begins with '#'
// starts a comment).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Host drives the scene from text commands. Main calls Start once, then passes each input line to
/// Execute.
/// </summary>
public static class Host
{
    /// <summary>
    /// Stops at end of input (ReadLine returns null) or after quit.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Execute(line)) break;
    }

    /// <summary>Builds the scene "Main" and runs it to the main menu.</summary>
    public static void Start()
    {
        // Resets the time scale and unmutes FMOD events. It then registers the builder before
        // loading and runs one frame to reach the main menu.
        Time.timeScale = 1f;
        FMODUnity.RuntimeManager.MuteAllEvents(false);
        SceneManager.Register("Main", MainScene.Build);
        Engine.LoadScene("Main");
        Engine.Frame();
    }

    /// <summary>Runs one command; false after quit.</summary>
    public static bool Execute(string line)
    {
        // Stops at the first word starting with '#': "tap # again" runs as "tap". A line that is
        // only a comment or blank is skipped without an echo.
        var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).TakeWhile(w => !w.StartsWith("#")).ToArray();
        if (words.Length == 0) return true;
        Console.WriteLine("> " + string.Join(" ", words));
        // Missing arguments (such as "click" alone) raise IndexOutOfRangeException, and bad
        // numbers raise FormatException. Both print and continue; other exceptions propagate.
        try { return Run(words); }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) { Console.WriteLine("bad command: " + e.Message); }
        return true;
    }

    /// <summary>
    /// Returns false only for quit, which also broadcasts OnApplicationQuit.
    /// </summary>
    static bool Run(string[] words)
    {
        switch (words[0])
        {
            // Invariant culture, so "0.5" parses the same in every locale.
            case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "press": Input.SetMouseButton(true); Engine.Frame(); break;
            case "release": Input.SetMouseButton(false); Engine.Frame(); break;
            // Press and release, with a frame after each: two frames in all.
            case "tap": Input.SetMouseButton(true); Engine.Frame(); Input.SetMouseButton(false); Engine.Frame(); break;
            case "pause": Engine.Broadcast("OnApplicationPause", true); break;
            case "resume": Engine.Broadcast("OnApplicationPause", false); break;
            case "quit": Engine.Broadcast("OnApplicationQuit"); return false;
            case "click": Click(words[1]); break;
            case "send": Send(words); break;
            case "hit":
                if (!Engine.Contact(Find(words[1]), Find(words[2]))) Console.WriteLine("no contact: " + words[1] + " " + words[2]);
                break;
            case "show": Show(words); break;
            case "find":
                foreach (var go in GameObject.FindGameObjectsWithTag(words[1])) Console.WriteLine(Engine.PathOf(go));
                break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
        return true;
    }

    /// <summary>An object by PATH: names from a scene root separated by '/', Name#2 the third of that name among its siblings.</summary>
    public static GameObject Find(string path)
    {
        var level = Engine.SceneObjects(true).Where(g => g.transform.parent == null);
        GameObject found = null;
        foreach (var part in path.Split('/'))
        {
            string name = part;
            int index = 0, cut = part.LastIndexOf('#');
            if (cut > 0 && int.TryParse(part.Substring(cut + 1), out index)) name = part.Substring(0, cut);
            found = level.Where(g => g.name == name).Skip(index).FirstOrDefault();
            if (found == null) return null;
            level = found.transform.Cast<Transform>().Select(t => t.gameObject);
        }
        return found;
    }

    /// <summary>
    /// Prints the path when nothing is found, so each caller only needs to return.
    /// </summary>
    static GameObject Require(string path)
    {
        var go = Find(path);
        if (go == null) Console.WriteLine("no object: " + path);
        return go;
    }

    /// <summary>
    /// Checks run in order: a Button component, active in the hierarchy, then interactable. Only
    /// then is onClick invoked directly.
    /// </summary>
    static void Click(string path)
    {
        var go = Require(path);
        if (go == null) return;
        var button = go.GetComponent<Button>();
        if (button == null) Console.WriteLine("not a button: " + path);
        else if (!go.activeInHierarchy) Console.WriteLine("not active: " + path);
        else if (!button.interactable) Console.WriteLine("not interactable: " + path);
        else button.onClick.Invoke();
    }

    // What an animation event or event trigger calls in this scene; send reaches nothing else.
    static readonly string[] Sendable = { "OnTapDown", "OnTapUp", "SetMainMenuActive", "ShowLevelStartAnim",
                                          "FlipperUpAnim", "FlipperDownAnim", "DisableBar", "SmoothValue" };

    /// <summary>
    /// The message name is checked before the path. An optional fourth word is sent as a float if
    /// it parses, otherwise as the object at that path, otherwise as the raw string. "send Canvas
    /// SmoothValue 0.5" sends 0.5f.
    /// </summary>
    static void Send(string[] words)
    {
        if (!Sendable.Contains(words[2]))
        {
            Console.WriteLine("not sendable: " + words[2] + " (send reaches " + string.Join(", ", Sendable) + ")");
            return;
        }
        var go = Require(words[1]);
        if (go == null) return;
        object arg = null;
        if (words.Length > 3)
        {
            float number;
            if (float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out number)) arg = number;
            else arg = (object)Find(words[3]) ?? words[3];
        }
        go.SendMessage(words[2], arg);
    }

    /// <summary>
    /// Given field names, it searches every MonoBehaviour on the object for each name, public or
    /// private. It prints every match and stays silent for names no script has.
    /// </summary>
    static void Show(string[] words)
    {
        var go = Require(words[1]);
        if (go == null) return;
        if (words.Length > 2)
        {
            foreach (var field in words.Skip(2))
                foreach (var script in go.GetComponents<MonoBehaviour>())
                {
                    var f = script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) Console.WriteLine(field + " = " + Format(f.GetValue(script)));
                }
            return;
        }
        // "active, parent inactive" means the object's own flag is on while an ancestor is off.
        Console.WriteLine(Engine.PathOf(go) + ": " + (go.activeInHierarchy ? "active" : go.activeSelf ? "active, parent inactive" : "inactive")
                          + ", tag " + go.tag + ", position " + go.transform.position + ", scale " + go.transform.localScale
                          + (go.transform is RectTransform rect ? ", sizeDelta " + rect.sizeDelta : ""));
        var text = go.GetComponent<Text>();
        if (text != null) Console.WriteLine("  Text \"" + text.text + "\" alpha " + text.alpha);
        var image = go.GetComponent<Image>();
        if (image != null) Console.WriteLine("  Image " + Format(image.sprite) + " " + image.color + " alpha " + image.alpha);
        var sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null) Console.WriteLine("  SpriteRenderer " + Format(sprite.sprite) + (sprite.enabled ? "" : " (disabled)") + " " + sprite.color);
        var button = go.GetComponent<Button>();
        if (button != null) Console.WriteLine("  Button " + (button.interactable ? "interactable" : "not interactable"));
        var body = go.GetComponent<Rigidbody2D>();
        if (body != null) Console.WriteLine("  Rigidbody2D velocity " + body.velocity);
        var textMesh = go.GetComponent<TextMesh>();
        if (textMesh != null) Console.WriteLine("  TextMesh \"" + textMesh.text + "\"");
        var anim = go.GetComponent<Animation>();
        if (anim != null) Console.WriteLine("  Animation played [" + string.Join(", ", anim.played) + "]");
        var scripts = go.GetComponents<MonoBehaviour>().Select(s => s.GetType().Name).ToArray();
        if (scripts.Length > 0) Console.WriteLine("  scripts: " + string.Join(", ", scripts));
        if (go.transform.childCount > 0) Console.WriteLine("  children: " + string.Join(", ", go.transform.Cast<Transform>().Select(t => t.name)));
    }

    /// <summary>
    /// Unity objects print their name, or "null" when the object's bool test fails. Strings are
    /// checked before IEnumerable so they print quoted rather than as characters. Lists are
    /// formatted element by element.
    /// </summary>
    static string Format(object value)
    {
        if (value is UnityEngine.Object o) return o ? o.name : "null";
        if (value is string s) return "\"" + s + "\"";
        if (value is IEnumerable list) return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
        return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
