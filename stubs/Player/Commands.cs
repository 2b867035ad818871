// Host stand-in (Unity's part): the typed commands that play a person's input - a button's click
// (call), typing, toggles, keys, dragging and holding with the mouse, waiting, and reading the
// screen (show).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Commands
{
    // Carries out one command line, a frame after each step it yields
    public IEnumerable<bool> Run(string line)
    {
        List<string> words = Split(line);
        if (words.Count == 0 || words[0].StartsWith("#"))
        {
            yield break;
        }
        IEnumerable<bool> steps;
        try
        {
            steps = Steps(words);
        }
        catch (Exception e)
        {
            Console.WriteLine("player: " + (e.InnerException ?? e).Message);
            steps = Enumerable.Empty<bool>();
        }
        foreach (bool step in steps)
        {
            yield return step;
        }
    }

    private IEnumerable<bool> Steps(List<string> words)
    {
        switch (words[0])
        {
            case "call":
                Call(Find(words[1]), words[2], words.Skip(3).ToArray());
                return Frames(0);
            case "type":
                GameObject field = Find(words[1]);
                string text = string.Join(" ", words.Skip(2));
                if (field.GetComponent<TMP_InputField>() != null)
                {
                    field.GetComponent<TMP_InputField>().text = text;
                }
                else
                {
                    field.GetComponent<TMP_Text>().text = text;
                }
                return Frames(0);
            case "toggle":
                Find(words[1]).GetComponent<Toggle>().isOn = words[2] == "on";
                return Frames(0);
            case "key":
                Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                return Frames(1);
            case "drag":
                return Drag(Find(words[1]).transform, Find(words[2]).transform);
            case "hold":
                return Hold(Find(words[1]).transform, float.Parse(words[2], CultureInfo.InvariantCulture));
            case "wait":
                return Frames((int)Math.Ceiling(float.Parse(words[1], CultureInfo.InvariantCulture) / Host.frameSeconds));
            case "show":
                Show(words.Count > 1 ? Find(words[1]) : null);
                return Frames(0);
            case "quit":
                Host.quitRequested = true;
                return Frames(0);
            default:
                throw new ArgumentException("unknown command '" + words[0] + "'");
        }
    }

    private static IEnumerable<bool> Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return true;
        }
    }

    // Mouse down on the first object, moved over frames onto the second, released there
    private static IEnumerable<bool> Drag(Transform from, Transform to)
    {
        Vector3 start = OnScreen(from);
        Host.SetMouse(start, false);
        yield return true;
        Host.SetMouse(start, true);
        yield return true;
        for (int i = 1; i <= 10; i++)
        {
            Host.SetMouse(Vector3.Lerp(start, OnScreen(to), i / 10f), true);
            yield return true;
        }
        foreach (bool frame in Frames(5))
        {
            yield return frame;
        }
        Host.SetMouse(OnScreen(to), false);
        yield return true;
    }

    private static IEnumerable<bool> Hold(Transform target, float seconds)
    {
        Vector3 point = OnScreen(target);
        Host.SetMouse(point, false);
        yield return true;
        Host.SetMouse(point, true);
        foreach (bool frame in Frames((int)Math.Ceiling(seconds / Host.frameSeconds)))
        {
            yield return frame;
        }
        Host.SetMouse(point, false);
        yield return true;
    }

    private static Vector3 OnScreen(Transform target)
    {
        Vector3 point = Camera.main.WorldToScreenPoint(target.position);
        return new Vector3(point.x, point.y, 0);
    }

    // What a button's click calls: the named method of the object's component (or of the object
    // itself, as GameObject.SetActive), with the words converted to its parameters (an object
    // parameter by its name or path)
    private static void Call(GameObject target, string componentMethod, string[] args)
    {
        int dot = componentMethod.LastIndexOf('.');
        string componentName = componentMethod.Substring(0, dot);
        string methodName = componentMethod.Substring(dot + 1);
        UnityEngine.Object component = componentName == "GameObject" ? target
            : target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == componentName)
            ?? throw new ArgumentException(target.name + " has no " + componentName);
        // A button's event, such as Button.onClick, calls its listeners
        if (component.GetType().GetField(methodName)?.GetValue(component) is UnityEngine.Events.UnityEvent clicked)
        {
            clicked.Invoke();
            return;
        }
        // In Unity a persistent listener set on a Button calls only a public method with at most
        // one argument; this lookup also takes non-public methods and any number of arguments. It
        // picks the first overload whose counts fit, and fills the optional parameters left over
        // from their defaults.
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
            ?? throw new ArgumentException(componentName + " has no method " + methodName + " taking " + args.Length + " arguments");
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            values[i] = i >= args.Length ? parameters[i].DefaultValue
                : type.IsEnum ? Enum.Parse(type, args[i], true)
                : type == typeof(GameObject) ? Find(args[i])
                : typeof(Component).IsAssignableFrom(type) ? Find(args[i]).GetComponent(type)
                : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
        }
        object result = method.Invoke(component, values);
        if (result is IEnumerator routine && component is MonoBehaviour behaviour)
        {
            behaviour.StartCoroutine(routine);
        }
    }

    // An object by name (active first), or a path of names and child indexes such as "Centre/2"
    public static GameObject Find(string path)
    {
        // Unity's GameObject.Find returns only active objects. When it finds nothing, the loop
        // below also searches inactive ones: it tries the longest leading part of the path as a
        // name, then walks the rest as child names or indexes, which GameObject.Find does not
        // accept.
        GameObject found = GameObject.Find(path);
        if (found != null)
        {
            return found;
        }
        string[] parts = path.Split('/');
        for (int split = parts.Length; split > 0 && found == null; split--)
        {
            string name = string.Join("/", parts.Take(split));
            found = Host.SceneObjects().OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault(go => go.name == name);
            for (int i = split; found != null && i < parts.Length; i++)
            {
                Transform t = found.transform;
                found = int.TryParse(parts[i], out int index)
                    ? (index < t.childCount ? t.GetChild(index).gameObject : null)
                    : t.Cast<Transform>().FirstOrDefault(c => c.name == parts[i])?.gameObject;
            }
        }
        return found ?? throw new ArgumentException("no object " + path);
    }

    // The active texts on screen, or one object's position, state, children and texts
    private static void Show(GameObject target)
    {
        if (target == null)
        {
            foreach (GameObject go in Host.SceneObjects().Where(go => go.activeInHierarchy))
            {
                string text = Text(go);
                if (!string.IsNullOrEmpty(text))
                {
                    Console.WriteLine(go.name + ": " + text);
                }
            }
            return;
        }
        Console.WriteLine(Describe(target) + (target.activeInHierarchy ? "" : " (inactive)"));
        for (int i = 0; i < target.transform.childCount; i++)
        {
            Console.WriteLine("  " + i + ": " + Describe(target.transform.GetChild(i).gameObject));
        }
    }

    private static string Describe(GameObject go)
    {
        string description = go.name + " at " + go.transform.position;
        CardController card = go.GetComponent<CardController>();
        Stack stack = go.GetComponent<Stack>();
        if (card != null)
        {
            description += " card " + card.card.cardID;
        }
        if (stack != null)
        {
            description += " stack value " + stack.value + (stack.operation == "" ? "" : " operation " + stack.operation) + ", " + go.transform.childCount + " cards";
        }
        // scale, fade, effect, sound, toggle and panel states
        description += go.transform.localScale == Vector3.one ? "" : " scale " + go.transform.localScale;
        description += go.GetComponent<Renderer>()?.sharedMaterial == null ? "" : " alpha " + go.GetComponent<Renderer>().sharedMaterial.color.a.ToString("F2");
        description += go.GetComponent<ParticleSystem>()?.isPlaying == true ? " playing" : "";
        description += go.GetComponent<AudioSource>()?.mute == true ? " muted" : "";
        description += go.GetComponent<Image>()?.sprite == null ? "" : " sprite " + go.GetComponent<Image>().sprite.name;
        Animator panels = go.GetComponent<OptionsMenuManager>() == null ? null : go.GetComponent<Animator>();
        description += panels == null ? "" : " SelectedPanel " + panels.GetInteger("SelectedPanel") + " AnimToPlay " + panels.GetInteger("AnimToPlay");
        description += go.GetComponent<Toggle>() == null ? "" : go.GetComponent<Toggle>().isOn ? " on" : " off";
        description += go.GetComponent<Animator>()?.GetBool("isOpen") == true ? " open" : "";
        string text = Text(go);
        return string.IsNullOrEmpty(text) ? description : description + ": " + text;
    }

    private static string Text(GameObject go)
    {
        return go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
    }

    // Words split at spaces, a quoted part kept whole
    private static List<string> Split(string line)
    {
        var words = new List<string>();
        bool quoted = false;
        var word = new System.Text.StringBuilder();
        foreach (char c in line.Trim() + " ")
        {
            if (c == '"')
            {
                quoted = !quoted;
            }
            else if (c == ' ' && !quoted)
            {
                if (word.Length > 0)
                {
                    words.Add(word.ToString());
                    word.Clear();
                }
            }
            else
            {
                word.Append(c);
            }
        }
        return words;
    }
}
