// Stand-in for the outside localisation asset: reads the texts of src/Resources/Languages/ (KEY=text lines).
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads KEY=text files named for the language saved under "language" (EN by default) and caches
/// each file after its first read; a missing file or key returns the key itself.
/// </summary>
public enum LanguageCode
{
    EN,
    RU
}

public static class Language
{
    private static readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

    public static string Get(string key)
    {
        return Lookup(CurrentLanguage().ToString() + ".txt", key);
    }

    public static string Get(string key, string sheet)
    {
        return Lookup(CurrentLanguage().ToString() + "_" + sheet + ".txt", key);
    }

    public static void SwitchLanguage(string code)
    {
        UnityEngine.PlayerPrefs.SetString("language", code);
    }

    public static LanguageCode CurrentLanguage()
    {
        return Enum.Parse<LanguageCode>(UnityEngine.PlayerPrefs.GetString("language", "EN"));
    }

    private static string Lookup(string fileName, string key)
    {
        Dictionary<string, string> texts = Load(fileName);
        string text;
        if (texts.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    private static Dictionary<string, string> Load(string fileName)
    {
        Dictionary<string, string> texts;
        if (files.TryGetValue(fileName, out texts))
        {
            return texts;
        }
        texts = new Dictionary<string, string>();
        string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Languages", fileName);
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    texts[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }
        files[fileName] = texts;
        return texts;
    }
}
