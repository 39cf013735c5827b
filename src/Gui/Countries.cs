using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenrinix.Gui
{
    /// <summary>
    /// The countries offered for a user account and a delivery address.
    /// </summary>
    public static class Countries
    {
        /// <summary>
        /// Lower-case two-letter ISO 3166-1 codes, as Preferences.Country gives them.
        /// </summary>
        private static readonly string[] Codes = {
            "ee", "fi", "lv", "lt", "se", "no", "dk", "de", "pl", "ru", "gb", "fr"
        };

        /// <summary>
        /// A new list on every read, in the current language and sorted by name: each entry has the
        /// display name as Key and the code as Value.
        /// </summary>
        public static ICollection List
        {
            get
            {
                List<DictionaryEntry> result = new List<DictionaryEntry>();
                foreach (string code in Codes)
                    result.Add(new DictionaryEntry(Localized.String["iso31661_" + code + ".Country"], code));
                result.Sort(delegate(DictionaryEntry a, DictionaryEntry b) { return String.Compare((string)a.Key, (string)b.Key, StringComparison.CurrentCulture); });
                return result;
            }
        }
    }
}
