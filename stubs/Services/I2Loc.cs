// Stand-in for I2 Localization: terms come from the terms file shipped with the game's assembly
// (src/Resources/I2Languages.tsv: a header "Key<TAB>language..." and one term a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static List<string> languages;
        static Dictionary<string, string[]> terms;
        static string current;

        static void Load()
        {
            if (terms != null) return;
            terms = new Dictionary<string, string[]>();
            languages = new List<string>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string res;
                try { res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("I2Languages.tsv")); }
                catch (NotSupportedException) { continue; }
                if (res == null) continue;
                using (var r = new StreamReader(asm.GetManifestResourceStream(res)))
                {
                    var header = r.ReadLine().Split('\t');
                    languages = header.Skip(1).ToList();
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        if (line.Length == 0) continue;
                        var cols = line.Split('\t');
                        terms[cols[0]] = cols.Skip(1).Select(c => c.Replace("\\n", "\n")).ToArray();
                    }
                }
                break;
            }
        }

        public static string CurrentLanguage
        {
            get { Load(); return current ?? languages.FirstOrDefault(); }
            set { Load(); if (languages.Contains(value)) current = value; }
        }
        /// <summary>
        /// Gives the first language column of the terms file here, while I2 Localization works it
        /// out from the device's system language.
        /// </summary>
        public static string GetCurrentDeviceLanguage() { Load(); return languages.FirstOrDefault(); }
        public static List<string> GetAllLanguages() { Load(); return languages.ToList(); }

        public static string GetTranslation(string Term)
        {
            Load();
            if (Term == null || !terms.TryGetValue(Term, out var t)) return null;
            int i = languages.IndexOf(CurrentLanguage);
            return i >= 0 && i < t.Length && t[i].Length > 0 ? t[i] : t.FirstOrDefault();
        }
        public static string GetTermTranslation(string Term) => GetTranslation(Term);
    }
}
