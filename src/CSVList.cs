/*
 * Builds a lookup with lowercased keys from two-column comma-separated text. The text comes from a
 * disk file or from an embedded resource whose name starts with the alias. The path overload opens
 * the source and passes the stream to the stream overload, which does the parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fenrinix.Core.Utils;
using System.Resources;

namespace Fenrinix {
    /// <summary>
    /// CSV Key-value data structure
    /// </summary>
    public class CSVList : Dictionary<string, string> {

        /// <summary>
        /// Only the first character of the location is removed before the resource lookup, so this
        /// prefix must stay one character long.
        /// </summary>
        public const string Alias = "@";

        /// <summary>
        /// Returns null for a null or empty location, or when opening fails, for example because
        /// the file or resource is missing. Such failures are logged, not thrown.
        /// </summary>
        public static CSVList FromFile(string location) {
            CSVList list = null;
            if (!string.IsNullOrEmpty(location)) {
                try {
                    // A location starting with the alias names an embedded resource in
                    // Fenrinix.Resources.Bin. The alias is stripped before lookup.
                    if (location.StartsWith(Alias)) {
                        ResourceManager resourceManager = new ResourceManager(@"Fenrinix.Resources.Bin", Assembly.GetExecutingAssembly());
                        using (Stream stream = new MemoryStream((resourceManager.GetObject(location.Substring(1)) as byte[]))) {
                            list = FromFile(stream);
                        };

                        resourceManager.ReleaseAllResources();
                    } else {
                        using (Stream stream = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.None)) {
                            list = FromFile(stream);
                        };
                    }
                } catch (Exception) {
                    Log.Info(@"File at '{0}' could not be read", location);
                }
            }

            return list;
        }

        /// <summary>
        /// An exception raised after the list exists returns the rows parsed so far.
        /// </summary>
        public static CSVList FromFile(Stream stream) {
            CSVList list = null;
            try {
                using (StreamReader reader = new StreamReader(stream)) {
                    string[] rows = reader.ReadToEnd().Split('\n');
                    list = new CSVList();
                    foreach (string row in rows) {
                        string[] values = row.Split(',');
                        // Blank lines, rows with more columns and values that contain commas are
                        // all skipped.
                        if (values.Length == 2) {
                            // The second field becomes the key and the first field becomes the
                            // value, and a later duplicate overwrites an earlier one. For example,
                            // "Hello", "GREETING" stores the key greeting with the value Hello.
                            list[values[1].Trim('"', ' ', '\n', '\r').ToLower()] = values[0].Trim('"', ' ', '\n', '\r');
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex);
            }

            return list;
        }
    }
}
