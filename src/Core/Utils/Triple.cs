/*
 * A mutable holder pairing a key with two values; equality compares all three with object.Equals
 * while the hash uses only the key, and ToString prints them as key=value1/value2, e.g. "a=1/2".
 */
using System;

namespace Fenrinix.Core.Utils
{
    public class Triple<TKey,TValue1,TValue2>
    {
       protected TKey	   key;
       protected TValue1 value1;
       protected TValue2 value2;

       #region Constructors

       public Triple()
       {
       }

        public Triple(TKey key, TValue1 value1, TValue2 value2)
        {
            this.key = key;
            this.value1 = value1;
            this.value2 = value2;
        }

        #endregion

        #region Properties

        public TKey Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// Another name for Value1; both read and write the same field.
        /// </summary>
        public TValue1 Value
        {
            get { return value1; }
            set { value1 = value; }
        }

        public TValue1 Value1
        {
            get { return value1; }
            set { value1 = value; }
        }

        public TValue2 Value2
        {
            get { return value2; }
            set { value2 = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Hashes by key alone, using the default object hash when the key is null; changing Key
        /// while stored in a hash-based collection changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (Key != null)
                return Key.GetHashCode();
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or an object of another type becomes null here and compares false.
            return Equals(obj as Triple<TKey, TValue1, TValue2>);
        }

        public bool Equals(Triple<TKey,TValue1,TValue2> triple)
        {
            if (object.ReferenceEquals(triple, null))
                return false;
            if (!object.Equals(key, triple.key))
                return false;
            if (!object.Equals(value1, triple.value1))
                return false;
            if (!object.Equals(value2, triple.value2))
                return false;
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0}={1}/{2}", key, value1, value2);
        }

        #endregion

    }
}
