/*
 * Builds a 2D transform from a ';'-separated list of rotate(deg), translate(x[,y]) and matrix(...)
 * items. Parse tries each item kind on every part and keeps the ones it recognizes. Evaluate
 * starts from the identity and appends each item's transform in list order, so item order is part
 * of the result. Rotation depends on the bounds passed in, while translation and matrix items do
 * not. ToString writes the same syntax back out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Evaluators
{
    public class TransformEvaluator
    {
        #region Items
        /// <summary>
        /// One parsed piece of the transform list. It turns the current bounds and arguments into a
        /// Transform.
        /// </summary>
        protected abstract class Item
        {
            public abstract Transform Evaluate(RectangleF bounds, Dictionary<string, string> args);
        }
        protected class MatrixItem : Item
        {
            public readonly Transform Matrix;
            /// <summary>
            /// Accepts only text that starts exactly with "matrix(" and ends with ")". The inner
            /// text goes to Transform.TryParse, and null is returned when any check fails.
            /// </summary>
            public static MatrixItem Parse(string str)
            {
                const string StartsWith = "matrix(";
                const string EndsWith = ")";
                Transform matrix;
                if (str.StartsWith(StartsWith) && str.EndsWith(EndsWith)
                    && Transform.TryParse(str.Substring(StartsWith.Length, str.Length - StartsWith.Length - EndsWith.Length), out matrix))
                    return new MatrixItem(matrix);
                return null;
            }
            public MatrixItem(Transform matrix)
            {
                this.Matrix = matrix;
            }
            public override Transform Evaluate(RectangleF bounds, Dictionary<string, string> args)
            {
                return this.Matrix;
            }
            public override int GetHashCode()
            {
                return this.Matrix.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as MatrixItem);
            }
            public bool Equals(MatrixItem item)
            {
                if (item == null) return false;
                if (item == this) return true;
                if (!this.Matrix.Equals(item.Matrix)) return false;
                return true;
            }
            public override string ToString()
            {
                return string.Format("matrix({0})", this.Matrix.ToString());
            }
        }
        protected class RotateItem : Item
        {
            public readonly int Rotation;
            public static RotateItem Parse(string str)
            {
                const string StartsWith = "rotate(";
                const string EndsWith = ")";
                int rotation;
                if (str.StartsWith(StartsWith) && str.EndsWith(EndsWith))
                {
                    // Exactly one integer is allowed between the parentheses. int.TryParse accepts
                    // surrounding spaces inside them, but any space before "rotate(" makes the
                    // part unrecognized.
                    string[] parts = str.Substring(StartsWith.Length, str.Length - StartsWith.Length - EndsWith.Length).Split(',');
                    if (parts.Length == 1
                        && int.TryParse(parts[0], out rotation))
                        return new RotateItem(rotation);
                }
                return null;
            }
            public RotateItem(int rotation)
            {
                this.Rotation = rotation;
            }
            public override Transform Evaluate(RectangleF bounds, Dictionary<string, string> args)
            {
                Transform matrix = Transform.Identity;
                // The rotation is in degrees, around the point Geometry.Mid gives for the current
                // bounds. The same item therefore yields different matrices for different bounds.
                matrix.RotateInDegrees(this.Rotation, Geometry.Mid(bounds));
                return matrix;
            }
            public override int GetHashCode()
            {
                return this.Rotation.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as RotateItem);
            }
            public bool Equals(RotateItem item)
            {
                if (item == null) return false;
                if (item == this) return true;
                if (this.Rotation != item.Rotation) return false;
                return true;
            }
            public override string ToString()
            {
                return string.Format("rotate({0})", this.Rotation);
            }
        }
        protected class TranslateItem : Item
        {
            public readonly int X;
            public readonly int Y;
            public static TranslateItem Parse(string str)
            {
                const string StartsWith = "translate(";
                const string EndsWith = ")";
                int x;
                int y;
                if (str.StartsWith(StartsWith) && str.EndsWith(EndsWith))
                {
                    string[] parts = str.Substring(StartsWith.Length, str.Length - StartsWith.Length - EndsWith.Length).Split(',');
                    // One or two comma-separated integers are accepted, and the first must parse,
                    // otherwise null is returned.
                    if (parts.Length != 0 && parts.Length < 3
                        && int.TryParse(parts[0], out x))
                    {
                        // A single value, or a second value that does not parse, uses x for both
                        // axes: "translate(5)" gives (5,5).
                        if (parts.Length == 1 || !int.TryParse(parts[1], out y)) y = x;
                        return new TranslateItem(x, y);
                    }
                }
                return null;
            }
            public TranslateItem(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
            public override Transform Evaluate(RectangleF bounds, Dictionary<string, string> args)
            {
                // A pure offset by (X, Y), independent of bounds and args.
                return new Transform(1, 0, 0, 1, this.X, this.Y);
            }
            public override int GetHashCode()
            {
                // Only X is hashed. Items that Equals accepts share X, so they still hash alike.
                return this.X.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as TranslateItem);
            }
            public bool Equals(TranslateItem item)
            {
                if (item == null) return false;
                if (item == this) return true;
                if (this.X != item.X) return false;
                if (this.Y != item.Y) return false;
                return true;
            }
            public override string ToString()
            {
                // Both coordinates are always written, so "translate(5)" prints as
                // "translate(5,5)" and still parses back to the same item.
                return string.Format("translate({0},{1})", this.X, this.Y);
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Parts that no item kind recognizes are skipped silently. If no part is recognized, or
        /// the input is null or empty, the result is null instead of an empty evaluator.
        /// </summary>
        public static TransformEvaluator Parse(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                TransformEvaluator evaluator = new TransformEvaluator();
                string[] parts = str.Split(';');
                foreach (string part in parts)
                {
                    Item item;
                    // The three prefixes differ, so at most one parser can accept a given part and
                    // the trying order does not change the result.
                    item = RotateItem.Parse(part);
                    if (item == null) item = TranslateItem.Parse(part);
                    if (item == null) item = MatrixItem.Parse(part);
                    if (item == null) continue;
                    evaluator.items.Add(item);
                }
                if (evaluator.items.Count > 0)
                    return evaluator;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Items in the order they are appended during Evaluate, and compared in Equals.
        /// </summary>
        protected List<Item> items;

        #region Public Constructors
        public TransformEvaluator()
        {
            this.items = new List<Item>();
        }
        public TransformEvaluator(int rotation)
            : this()
        {
            this.items.Add(new RotateItem(rotation));
        }
        public TransformEvaluator(int x, int y)
            : this()
        {
            this.items.Add(new TranslateItem(x, y));
        }
        public TransformEvaluator(Transform matrix)
            : this()
        {
            this.items.Add(new MatrixItem(matrix));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// An evaluator with no items returns Transform.Identity. The args are passed on to each
        /// item, though none of the item kinds here read them.
        /// </summary>
        public virtual Transform Evaluate(RectangleF bounds, Dictionary<string, string> args)
        {
            Transform matrix = Transform.Identity;
            foreach (Item item in this.items)
                matrix.Append(item.Evaluate(bounds, args));
            return matrix;
        }
        #endregion

        #region Object Overrides
        public override int GetHashCode()
        {
            // Only the item count is hashed. It is cheap, and consistent with Equals because equal
            // evaluators must have equal counts.
            return this.items.Count.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TransformEvaluator);
        }
        public bool Equals(TransformEvaluator evaluator)
        {
            if (evaluator == null) return false;
            if (evaluator == this) return true;
            // Items are compared by position, because the same items in another order append to a
            // different transform.
            if (this.items.Count != evaluator.items.Count) return false;
            for (int i = 0; i < this.items.Count; i++)
                if (!this.items[i].Equals(evaluator.items[i])) return false;
            return true;
        }
        public override string ToString()
        {
            // Items are joined with ";", the separator Parse splits on, so the output can be
            // parsed back into an equal evaluator.
            string str = "";
            foreach (Item item in this.items)
            {
                if (str.Length > 0) str += ";";
                str += item.ToString();
            }
            return str;
        }
        #endregion
    }
}
