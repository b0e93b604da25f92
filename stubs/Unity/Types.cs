// Stand-in for Unity's small value types and services that the scripts call: vectors, colours,
// PlayerPrefs (kept in a file), JsonUtility (through Newtonsoft.Json), WWWForm, audio, the
// Android bridge, the editor attributes and the yield instructions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    }

    /// <summary>Keeps the Euler angles it was made from; nothing here turns anything.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity { get { return new Quaternion(); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        internal string Hex()
        {
            return "#" + string.Concat(new[] { r, g, b }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")));
        }
    }

    public static class ColorUtility
    {
        /// <summary>#RGB, #RGBA, #RRGGBB and #RRGGBBAA in hex; anything else gives false.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 0);
            // Any string that does not start with '#' gives false in this stub, whereas Unity also
            // accepts colour names such as "red".
            if (htmlString == null || !htmlString.StartsWith("#"))
                return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v))
                return false;
            if (hex.Length == 6)
                v = v << 8 | 0xFF;
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    /// <summary>Key/value lines in the file PLAYERPREFS_FILE names, read and written on each call.</summary>
    public static class PlayerPrefs
    {
        static string FileName { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt"; } }

        static Dictionary<string, string> Read()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (File.Exists(FileName))
                    foreach (string line in File.ReadAllLines(FileName))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                        prefs[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            return prefs;
        }

        static void Write(Dictionary<string, string> prefs)
        {
            File.WriteAllLines(FileName, prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static string GetString(string key)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Write(prefs);
        }

        public static void DeleteKey(string key)
        {
            Dictionary<string, string> prefs = Read();
            if (prefs.Remove(key))
                Write(prefs);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // Newtonsoft.Json also fills public properties and dictionaries, which Unity's
            // JsonUtility skips because it reads only serializable fields.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>An application/x-www-form-urlencoded body.</summary>
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0)
                body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        internal byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>There is no sound here: Play does nothing.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play()
        {
        }
    }

    /// <summary>There is no Android here: GetStatic answers default(T).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
