using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VikingFoodPlus
{
    // Baut die Texttabelle einer weiteren Sprache aus ihrer eingebetteten Uebersetzungsdatei.
    internal static class Translator
    {
        /// <summary>
        /// Returns a table with every key of en. A key gets its translation when the data's entry
        /// was made from the same English text (translated), the English text when that text has
        /// changed since (stale), and the English text when the data has no entry (missing).
        /// </summary>
        public static Dictionary<string, string> Build(string lang, Dictionary<string, string> en, out int translated, out int stale)
        {
            translated = 0;
            stale = 0;
            Dictionary<string, string[]> data = Load(lang);
            var result = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in en)
            {
                string[] entry;
                if (data.TryGetValue(kv.Key, out entry))
                {
                    // entry[0] ist der englische Ausgangstext, entry[1] die Uebersetzung.
                    if (entry[0] == kv.Value)
                    {
                        result[kv.Key] = entry[1];
                        translated++;
                        continue;
                    }
                    stale++;        // Englischer Text hat sich geaendert: veraltet
                }
                result[kv.Key] = kv.Value;
            }
            return result;
        }

        // Liest "VikingFoodPlus.Translations.<Sprache>.txt": je Zeile Schluessel, englischer
        // Ausgangstext und Uebersetzung, durch TAB getrennt; Zeilen mit # sind Kommentare.
        private static Dictionary<string, string[]> Load(string lang)
        {
            var data = new Dictionary<string, string[]>();
            using (Stream stream = typeof(Translator).Assembly.GetManifestResourceStream("VikingFoodPlus.Translations." + lang + ".txt"))
            {
                // Keine Datei: keine Uebersetzungen, alles bleibt Englisch.
                if (stream == null) return data;
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line[0] == '#') continue;
                        string[] parts = line.Split('\t');
                        // A line without all three columns or with an empty translation counts as
                        // no entry, so its key stays missing.
                        if (parts.Length < 3 || parts[2].Length == 0) continue;
                        data[parts[0]] = new[] { Unescape(parts[1]), Unescape(parts[2]) };
                    }
                }
            }
            return data;
        }

        // \n wird zum Zeilenumbruch, \\ zum Backslash; alles andere bleibt, wie es ist.
        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[i + 1];
                    if (next == 'n') { sb.Append('\n'); i++; continue; }
                    if (next == '\\') { sb.Append('\\'); i++; continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
