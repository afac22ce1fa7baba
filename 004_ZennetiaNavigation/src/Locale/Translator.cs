using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zennetia.Navigation.Locale
{
    /// <summary>
    /// Translates keys like "/pages/navbar/map" from the translation table shipped with the app:
    /// a tab-separated text file whose first line names the columns ("key", then one LocaleType
    /// per column), one key a line after it; lines starting with # are comments. A key missing
    /// in a language falls back to en_US, then to the key itself.
    /// </summary>
    public class Translator : ITranslator
    {
        public const string TableFileName = "translations.txt";

        readonly Dictionary<LocaleType, Dictionary<string, string>> _tables = new Dictionary<LocaleType, Dictionary<string, string>>();

        public Translator(string tablePath)
        {
            var lines = File.ReadAllLines(tablePath).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
            var locales = lines[0].Split('\t').Skip(1).Select(c => (LocaleType)Enum.Parse(typeof(LocaleType), c.Trim())).ToList();
            foreach (var locale in locales) _tables[locale] = new Dictionary<string, string>();
            foreach (var line in lines.Skip(1))
            {
                var cells = line.Split('\t');
                for (int i = 1; i < cells.Length && i <= locales.Count; i++)
                {
                    if (cells[i].Length > 0) _tables[locales[i - 1]][cells[0]] = cells[i].Replace("\\n", "\n");
                }
            }
        }

        public LocaleType Locale { get; set; } = LocaleType.en_US;

        public string Translate(string key) => Translate(key, Locale);

        public string Translate(string key, LocaleType locale)
        {
            if (key == null) return null;
            if (_tables.TryGetValue(locale, out var table) && table.TryGetValue(key, out var text)) return text;
            if (_tables.TryGetValue(LocaleType.en_US, out table) && table.TryGetValue(key, out text)) return text;
            return key;
        }
    }
}
