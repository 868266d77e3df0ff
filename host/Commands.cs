// The start program's typed commands (see README): calls, set, get, key, press, release, look,
// click, wait, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns one typed line into an action on the running game. Run dispatches on the first word, and
/// any word it does not know is taken as a Type.Method call. CallMethod and Access both find the
/// type with FindType, pick an instance with Target and read arguments with Parse, and Describe
/// turns any result into printable text.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Lets reflection reach private and static members as well as public instance ones, so
    /// commands can call or read anything a script declares.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Runs one command; returns the seconds of frames to run before the next one.</summary>
    public static float Run(string line)
    {
        // Splits the line into at most two pieces, the command word and the untouched rest, so
        // text arguments keep their spaces: "set GameManager.Version 2.0" gives "set" and
        // "GameManager.Version 2.0".
        string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line does nothing and lets the next command run after the next
        // frame.
        if (words.Length == 0)
            return 0;
        string rest = words.Length > 1 ? words[1] : string.Empty;
        try
        {
            switch (words[0])
            {
                case "quit":
                    Application.Quit();
                    break;
                case "wait":
                    // The caller holds back the next command until this many seconds of frame time
                    // have passed. The invariant culture makes "0.5" parse the same under any
                    // system locale.
                    return float.Parse(rest, CultureInfo.InvariantCulture);
                case "key":
                    // The key name is matched without regard to case, so "key escape" gives
                    // KeyCode.Escape.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    break;
                case "press":
                    Input.SetMouseButton(true);
                    break;
                case "release":
                    Input.SetMouseButton(false);
                    break;
                case "look":
                    // Expects two numbers separated by a single space. A missing second number
                    // throws, and the catch below reports it.
                    string[] d = rest.Split(' ');
                    Input.MoveMouse(float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture));
                    break;
                case "click":
                    // Matches the button's object name exactly, and the first active match is
                    // clicked. With no match, First throws and the command is reported as failed.
                    UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == rest).onClick.Invoke();
                    break;
                case "show":
                    Show();
                    break;
                case "set":
                case "get":
                    Access(words[0] == "set", rest);
                    break;
                default:
                    // Any other word names a method as Type.Method, with its arguments in the rest
                    // of the line.
                    CallMethod(words[0], rest);
                    break;
            }
        }
        catch (Exception e)
        {
            // Methods run through reflection have their own exceptions wrapped, so the inner
            // message is the one printed. A failed command still returns 0 and does not stop the
            // loop.
            Console.WriteLine("command failed: " + (e.InnerException ?? e).Message);
        }
        return 0;
    }

    static void CallMethod(string name, string rest)
    {
        // LastIndexOf keeps dots inside a namespaced type name. A name with no dot makes Substring
        // throw, and that is reported as a failed command.
        int dot = name.LastIndexOf('.');
        Type type = FindType(name.Substring(0, dot));
        string method = name.Substring(dot + 1);
        // Among overloads with this name, a parameterless one sorts first when no arguments were
        // typed, and one with parameters sorts first otherwise. "X.Foo" alone picks Foo() over
        // Foo(int), while "X.Foo 3" picks Foo(int). With no match at all, First throws.
        MethodInfo m = type.GetMethods(Members).Where(x => x.Name == method)
            .OrderBy(x => (x.GetParameters().Length == 0) == (rest.Length == 0) ? 0 : 1).First();
        ParameterInfo[] ps = m.GetParameters();
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            args[i] = Parse(ps[i].ParameterType, ref rest, i == ps.Length - 1);
        // Instance methods run on the object Target picks for the declaring type.
        object result = m.Invoke(m.IsStatic ? null : Target(type), args);
        if (m.ReturnType != typeof(void))
            Console.WriteLine(Describe(result));
    }

    static void Access(bool set, string rest)
    {
        // The first word is the member path and the second, if any, is the text of the value to
        // set.
        string[] words = rest.Split(new[] { ' ' }, 2);
        int dot = words[0].LastIndexOf('.');
        Type type = FindType(words[0].Substring(0, dot));
        string member = words[0].Substring(dot + 1);
        // A field wins over a property of the same name, and the property is looked up only when
        // no field exists.
        FieldInfo f = type.GetField(member, Members);
        PropertyInfo p = f == null ? type.GetProperty(member, Members) : null;
        // A property's staticness is read from its getter.
        bool isStatic = f != null ? f.IsStatic : p.GetMethod.IsStatic;
        object target = isStatic ? null : Target(type);
        if (set)
        {
            string text = words.Length > 1 ? words[1] : string.Empty;
            // Passing last as true lets a string value keep every word after the member path.
            object value = Parse(f != null ? f.FieldType : p.PropertyType, ref text, true);
            if (f != null)
                f.SetValue(target, value);
            else
                p.SetValue(target, value);
        }
        else
        {
            Console.WriteLine(words[0] + " = " + Describe(f != null ? f.GetValue(target) : p.GetValue(target)));
        }
    }

    static Type FindType(string name)
    {
        // Searches every loaded assembly and takes the first type whose short or full name
        // matches. Two types that share a short name resolve by assembly order, and a full name
        // removes the doubt.
        Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => t.Name == name || t.FullName == name);
        if (type == null)
            throw new ArgumentException("no type " + name);
        return type;
    }

    /// <summary>The first active component of the type; the own player's where there are several.</summary>
    static Component Target(Type type)
    {
        // Collects every active component the type can be assigned from, so a base type matches
        // its subclasses too.
        Component[] all = UnityEngine.Object.FindObjectsOfType<Component>().Where(c => type.IsInstanceOfType(c)).ToArray();
        // Prefers the component on an object whose PhotonView has an owner and is this client's
        // own. With several players present, commands act on the local one.
        Component own = all.FirstOrDefault(c => c.GetComponent<PhotonView>() != null && c.GetComponent<PhotonView>().owner != null && c.GetComponent<PhotonView>().isMine);
        if (own != null)
            return own;
        if (all.Length == 0)
            throw new ArgumentException("no active " + type.Name);
        return all[0];
    }

    /// <summary>
    /// Consumes one value from the front of rest and leaves the remainder there for the next
    /// parameter. Parsing int then string from "3 hello world" gives 3 and "hello world", with rest
    /// left empty.
    /// </summary>
    static object Parse(Type type, ref string rest, bool last)
    {
        rest = rest.TrimStart();
        string[] split = rest.Split(new[] { ' ' }, 2);
        string word = type == typeof(string) && last ? rest : split[0];
        rest = type == typeof(string) && last ? string.Empty : split.Length > 1 ? split[1] : string.Empty;
        if (type == typeof(string))
            return word;
        if (type.IsEnum)
            return Enum.Parse(type, word, true);
        // A colour is typed as comma-separated channels in the 0..1 range: "1,0,0" is opaque red,
        // and a fourth number sets alpha.
        if (type == typeof(Color))
        {
            float[] c = word.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
        }
        // Everything else, such as int, float or bool, goes through Convert.ChangeType with
        // invariant formatting.
        return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
    }

    static string Describe(object value)
    {
        // Textures print as a size and a count of marked pixels rather than their contents.
        Texture2D t = value as Texture2D;
        if (t != null)
            return Canvas(t);
        Text text = value as Text;
        if (text != null)
            return "\"" + text.text + "\"";
        InputField field = value as InputField;
        if (field != null)
            return "[" + field.text + "]";
        Transform transform = value as Transform;
        // Transforms print their world position and local Euler angles.
        if (transform != null)
            return transform.position + " angles " + transform.localEulerAngles;
        if (value is float)
            return ((float)value).ToString(CultureInfo.InvariantCulture);
        return value == null ? "null" : value.ToString();
    }

    static string Canvas(Texture2D t)
    {
        // Counts pixels whose red, green or blue byte is below 255, and ignores alpha. A 48x48
        // canvas with one black stroke of 10 pixels prints "48x48 non-white 10".
        int marked = t.GetPixels32().Count(c => c.r != 255 || c.g != 255 || c.b != 255);
        return t.width + "x" + t.height + " non-white " + marked;
    }

    static string ColorName(Color c)
    {
        // Converting to Color32 turns each 0..1 channel into a byte, so exact matches below
        // compare whole bytes.
        Color32 k = c;
        // White gives no suffix, so ordinary white text and images print without a colour note.
        if (k.r == 255 && k.g == 255 && k.b == 255)
            return string.Empty;
        if (k.r == 0 && k.g == 255 && k.b == 0)
            return " (green)";
        if (k.r == 255 && k.g == 0 && k.b == 0)
            return " (red)";
        return " (" + k.r + "," + k.g + "," + k.b + ")";
    }

    /// <summary>Prints the level, the active panels and objects, every visible text and field, the canvases and the players.</summary>
    public static void Show()
    {
        // One snapshot of the active components serves every section below.
        Component[] all = UnityEngine.Object.FindObjectsOfType<Component>();
        Console.WriteLine("level: " + Application.loadedLevelName);
        // Panels are RectTransforms that carry no UnityEngine.UI behaviour, which means plain
        // containers rather than texts, buttons or images.
        Console.WriteLine("panels: " + string.Join(", ", all.OfType<RectTransform>()
            .Where(r => !r.GetComponents<Behaviour>().Any(b => b.GetType().Namespace == "UnityEngine.UI")).Select(r => r.name)));
        List<string> objects = new List<string>();
        // Lists, by field name, the public GameObject fields of the three manager types whose
        // objects are currently active in the hierarchy.
        foreach (MonoBehaviour mb in all.OfType<MonoBehaviour>().Where(m => m is GameManager || m is LevelManager || m is MenuManager))
        {
            foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(GameObject)))
            {
                GameObject go = (GameObject)f.GetValue(mb);
                if (go != null && go.activeInHierarchy)
                    objects.Add(f.Name);
            }
        }
        Console.WriteLine("objects: " + string.Join(", ", objects));
        foreach (Component c in all)
        {
            Text text = c as Text;
            // Disabled or empty texts are skipped.
            if (text != null && text.enabled && text.text.Length > 0)
                Console.WriteLine("  " + c.name + ": " + text.text + ColorName(text.color));
            InputField field = c as InputField;
            if (field != null)
                Console.WriteLine("  " + c.name + ": [" + field.text + "]" + (field.isFocused ? " (typing)" : string.Empty));
            Slider slider = c as Slider;
            if (slider != null)
                Console.WriteLine("  " + c.name + ": " + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
        }
        Image[] images = all.OfType<Image>().Where(i => i.enabled).ToArray();
        if (images.Length > 0)
            Console.WriteLine("images: " + string.Join(", ", images.Select(i => i.name + ColorName(i.color))));
        // A canvas is any enabled mesh renderer whose material has a main texture.
        foreach (MeshRenderer r in all.OfType<MeshRenderer>().Where(r => r.enabled && r.material.mainTexture != null))
        {
            Texture2D t = r.material.mainTexture as Texture2D;
            Console.WriteLine("canvas " + r.name + ": " + (t.name != null ? t.name + " " : string.Empty) + Canvas(t));
        }
        // Skinned renderers not on a Player are listed on their own, while player skins appear in
        // the player lines below.
        foreach (SkinnedMeshRenderer r in all.OfType<SkinnedMeshRenderer>().Where(r => r.GetComponent<Player>() == null))
            Console.WriteLine("skin " + r.name + ": " + r.material.mainTexture.name);
        foreach (Player p in all.OfType<Player>())
        {
            PhotonView view = p.GetComponent<PhotonView>();
            // Shows the network owner when one is set and the object name otherwise, and marks the
            // local player with "(own)".
            Console.WriteLine("player " + (view.owner != null ? view.owner.ToString() : p.name) + (view.isMine ? " (own)" : string.Empty)
                + " " + p.GetComponent<SkinnedMeshRenderer>().material.mainTexture.name
                + " at " + p.transform.position + " facing " + p.transform.forward + " points " + p.Points);
        }
    }
}
