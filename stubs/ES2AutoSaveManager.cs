// Stand-in for Easy Save 2's auto save manager: Save() writes every field whose name begins with
// "s_" of every script in the scene, active or not, to a plain text file under persistentDataPath;
// Load() sets them back. Ints, floats, bools, strings, lists of strings and dates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class ES2AutoSaveManager : MonoBehaviour
{
    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "autosave.txt"); } }

    /// <summary>Each saved field of the scene, keyed by object path, script type and field name.</summary>
    static IEnumerable<KeyValuePair<string, KeyValuePair<MonoBehaviour, FieldInfo>>> SavedFields()
    {
        foreach (var go in Engine.SceneObjects(true))
            foreach (var b in go.GetComponents<MonoBehaviour>())
                foreach (var f in b.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (f.Name.StartsWith("s_"))
                        yield return new KeyValuePair<string, KeyValuePair<MonoBehaviour, FieldInfo>>(
                            Engine.PathOf(go) + "\t" + b.GetType().Name + "\t" + f.Name, new KeyValuePair<MonoBehaviour, FieldInfo>(b, f));
    }

    public void Save()
    {
        var lines = new List<string>();
        foreach (var entry in SavedFields())
            lines.Add(entry.Key + "\t" + Encode(entry.Value.Value.GetValue(entry.Value.Key)));
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllLines(FilePath, lines);
    }

    public void Load()
    {
        if (!File.Exists(FilePath)) return;
        var saved = new Dictionary<string, string>();
        foreach (var line in File.ReadAllLines(FilePath))
        {
            int cut = line.LastIndexOf('\t');
            if (cut > 0) saved[line.Substring(0, cut)] = line.Substring(cut + 1);
        }
        foreach (var entry in SavedFields())
        {
            string text;
            var f = entry.Value.Value;
            if (saved.TryGetValue(entry.Key, out text)) f.SetValue(entry.Value.Key, Decode(text, f.FieldType));
        }
    }

    static string Encode(object value)
    {
        if (value is DateTime d) return d.ToBinary().ToString(CultureInfo.InvariantCulture);
        if (value is List<string> list) return string.Join(",", list.Select(Uri.EscapeDataString));
        if (value is string s) return Uri.EscapeDataString(s);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static object Decode(string text, Type type)
    {
        if (type == typeof(DateTime)) return DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
        if (type == typeof(List<string>)) return text.Length == 0 ? new List<string>() : text.Split(',').Select(Uri.UnescapeDataString).ToList();
        if (type == typeof(string)) return Uri.UnescapeDataString(text);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
