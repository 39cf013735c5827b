/*
 * Holds a mutable key and value pair, where equality compares both the key and the value but the
 * hash code comes from the key alone.
 */
using System;

namespace Fenrinix.Core.Utils
{
    public class Duple<TKey, TValue>
    {
        protected TKey key;
        protected TValue value;
        
        public Duple() { }
        public Duple(TKey key, TValue value)
        {
            this.key = key;
            this.value = value;
        }

        public TKey Key { get { return key; } set { key = value; } }
        public TValue Value { get { return value; } set { this.value = value; } }
        
        /// <summary>
        /// Only the key feeds the hash, so pairs with the same non-null key share a hash code
        /// whatever their values are.
        /// </summary>
        public override int GetHashCode() { return (Key == null) ? base.GetHashCode() : Key.GetHashCode(); }
        public override bool Equals(object obj) { return Equals(obj as Duple<TKey, TValue>); }
        public bool Equals(Duple<TKey, TValue> duple)
        {
            if (duple == null) return false;
            // Object.Equals accepts null on either side, so null keys or values compare without
            // throwing.
            if (!Object.Equals(key, duple.key)) return false;
            else if (!Object.Equals(value, duple.value)) return false;
            return true;
        }
        public override string ToString() { return String.Format("{0}='{1}'", key, value); }
    }
}
