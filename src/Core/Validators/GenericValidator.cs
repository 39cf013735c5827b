/*
 * Validator over an explicit set of location strings, held as dictionary keys whose values are
 * always true. Add, Remove, Clear and the Location setter invalidate only when the set actually
 * changes, while Toggle always invalidates. A Background is matched by its Location.
 */
using System.Collections.Generic;
using Fenrinix.Core;

namespace Fenrinix
{
    namespace Core
    {
        namespace Validators
        {
            public class GenericValidator : Validator
            {
                /// <summary>
                /// The keys form the set. Because the dictionary is public, editing it directly
                /// skips Invalidate.
                /// </summary>
                public readonly Dictionary<string, bool> Locations;
                
                public GenericValidator()
                {
                    Locations = new Dictionary<string, bool>();
                }
                /// <summary>
                /// The getter returns the only key when exactly one location is held, and null for
                /// zero or several. The setter replaces the whole set unless the value equals the
                /// current result. Example: with {"a","b"}, setting "a" clears the set, leaves
                /// {"a"} and invalidates.
                /// </summary>
                public string Location // Convenience property for single-valued queries
                {
                    get
                    {
                        if (Locations.Count == 1)
                        {
                            foreach (KeyValuePair<string, bool> pair in Locations)
                            {
                                return pair.Key;
                            }
                        }
                        return null;
                    }
                    set
                    {
                        if (!string.Equals(Location, value))
                        {
                            Locations.Clear();
                            if (value != null)
                            {
                                Locations[value] = true;
                            }
                            Invalidate();
                        }
                    }
                }
                public void Add(string location)
                {
                    // Dictionary operations throw ArgumentNullException for a null key. Add,
                    // Remove, Toggle and Contains therefore require a non-null location.
                    if (!Locations.ContainsKey(location))
                    {
                        Locations[location] = true;
                        Invalidate();
                    }
                }
                public void Remove(string location)
                {
                    if (Locations.ContainsKey(location))
                    {
                        Locations.Remove(location);
                        Invalidate();
                    }
                }
                public void Clear()
                {
                    if (Locations.Count > 0)
                    {
                        Locations.Clear();
                        Invalidate();
                    }
                }
                public void Toggle(string location)
                {
                    if (Locations.ContainsKey(location))
                    {
                        Locations.Remove(location);
                    }
                    else
                    {
                        Locations[location] = true;
                    }
                    // Invalidates on both branches, whether the location was added or removed.
                    Invalidate();
                }
                public override bool Contains(string location)
                {
                    return Locations.ContainsKey(location);
                }
                public override bool Contains(object obj)
                {
                    if (obj is Background)
                    {
                        return Contains(((Background)obj).Location);
                    }
                    return base.Contains(obj);
                }
            }
        }
    }
}
