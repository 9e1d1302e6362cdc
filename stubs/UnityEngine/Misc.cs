// Part of the Unity engine stand-in: Debug, Application, Screen and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only Error, Log and Exception exist in this stub, while Unity's LogType also has Assert and
    /// Warning; the three that exist keep Unity's values (Error 0, Log 3, Exception 4).
    /// </summary>
    public enum LogType { Error, Log = 3, Exception }

    public static class Debug
    {
        private static void Write(string line, string condition, string stackTrace, LogType type)
        {
            Console.Out.WriteLine(line);
            Application.RaiseLog(condition, stackTrace, type);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { string s = Text(message); Write(s, s, string.Empty, LogType.Log); }
        public static void LogError(object message) { string s = Text(message); Write("Error: " + s, s, string.Empty, LogType.Error); }

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            string s = exception.GetType().Name + ": " + exception.Message;
            Write("Exception: " + s, s, exception.StackTrace ?? string.Empty, LogType.Exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool runInBackground { get; set; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null) return;
            try { cb(condition, stackTrace, type); }
            catch (Exception e) { Console.Out.WriteLine("Exception in a log handler: " + e.Message); }
        }

        /// <summary>
        /// In this stub the address is only printed to the console, while Unity passes it to the
        /// operating system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1280 by 720 in this stub, while Unity reports the real
        /// size of the current window or screen.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    // Typed key store, saved to "PlayerPrefs.txt" in the working directory (one line a key:
    // type TAB key TAB value, with backslash escapes for backslash, tab, CR and LF).
    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps PlayerPrefs in platform storage, such as the registry on Windows, not in a
        /// text file in the working directory.
        /// </summary>
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, object> s_Values;

        // Unity also saves on quit.
        static PlayerPrefs() { AppDomain.CurrentDomain.ProcessExit += (sender, e) => Save(); }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null) Load();
                return s_Values;
            }
        }

        private static void Load()
        {
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(FileName)) return;
            foreach (string line in File.ReadAllLines(FileName, Encoding.UTF8))
            {
                if (line.Length == 0) continue;
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]);
                string val = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "int":
                        int i;
                        if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) s_Values[key] = i;
                        break;
                    case "float":
                        float f;
                        if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) s_Values[key] = f;
                        break;
                    case "string":
                        s_Values[key] = val;
                        break;
                }
            }
        }

        private static string Escape(string s)
        {
            StringBuilder b = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': b.Append("\\\\"); break;
                    case '\t': b.Append("\\t"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    default: b.Append(c); break;
                }
            }
            return b.ToString();
        }

        private static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else b.Append(c);
            }
            return b.ToString();
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll()
        {
            s_Values = new Dictionary<string, object>();
            if (File.Exists(FileName)) File.Delete(FileName);
        }

        public static void Save()
        {
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type, val;
                if (kv.Value is int) { type = "int"; val = ((int)kv.Value).ToString(CultureInfo.InvariantCulture); }
                else if (kv.Value is float) { type = "float"; val = ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture); }
                else { type = "string"; val = (string)kv.Value; }
                b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
            }
            File.WriteAllText(FileName, b.ToString(), new UTF8Encoding(false));
        }
    }
}
