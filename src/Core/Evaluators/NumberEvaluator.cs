/*
 * Parses and evaluates simple arithmetic expressions whose terms are numbers, percentages of a
 * reference dimension, named arguments written "@name" and parenthesized subexpressions. The
 * string constructor turns the text into a flat list of operations, recursing for each parenthesis
 * level. Evaluate walks that list with a running sum and a current term, so multiply, divide and
 * modulo bind tighter than addition. ToString rebuilds the expression text, and equality and
 * hashing compare that text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Evaluators
{
    public class NumberEvaluator
    {
        /// <summary>
        /// A plain invariant-culture number is tried first and becomes a single added term.
        /// Otherwise the expression parser runs, and any exception it throws is logged and turns
        /// into a null result.
        /// </summary>
        public static NumberEvaluator Parse(string str)
        {
            if (str != null)
            {
                float v;
                if (float.TryParse(str, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out v))
                    return new NumberEvaluator(v);
                int i = 0;
                try { return new NumberEvaluator(str, ref i); }
                catch (Exception ex) { Log.Info(ex); }
            }
            return null;
        }

        /// <summary>
        /// One term of the expression: how it joins the running total, its operand, and whether the
        /// operand is negated.
        /// </summary>
        protected class Operation
        {
            [Flags]
            public enum Types
            {
                None = 0,
                Add = 1 << 0,
                Mul = 1 << 1,
                Div = 1 << 2,
                Mod = 1 << 3,
                Rel = 1 << 4,
                /// <summary>
                /// Mask for the four operator bits. Rel is outside it and marks a value as a
                /// percentage of the dimension.
                /// </summary>
                Op = 0x0F,
            }
            public Operation.Types Type;
            public object Value;
            public bool Minus;
            public Operation(Operation.Types type, object value, bool minus)
            {
                this.Type = type;
                this.Minus = minus;
                this.Value = value;
            }
        }
        protected List<Operation> operations;

        public NumberEvaluator(float value)
            : this(value, false)
        { }
        public NumberEvaluator(float value, bool isRel)
        {
            this.operations = new List<Operation>();
            this.operations.Add(new Operation(Operation.Types.Add | (isRel ? Operation.Types.Rel : 0), value, false));
        }
        /// <summary>
        /// Parses from position i and leaves i just past the text it consumed. The shared index is
        /// what lets a nested call for "(" hand back control after its matching ")". The pending
        /// operator ot starts as Add, so the first operand needs no sign. After each operand ot
        /// resets to None, so the next operand must be preceded by an operator or a minus.
        /// </summary>
        public NumberEvaluator(string str, ref int i)
        {
            Operation.Types ot = Operation.Types.Add;
            bool minus = false;
            this.operations = new List<Operation>();

            while (i < str.Length)
            {
                char c = str[i];
                if (c == '.' || Char.IsDigit(c))
                {
                    int start = i++;
                    while (i < str.Length && (Char.IsDigit(str[i]) || str[i] == '.')) i++;
                    float value = Converter.ToFloat(str.Substring(start, i - start));
                    // A lone minus between operands means subtraction. In "3-2", the 2 arrives
                    // with ot None and minus set and becomes an added, negated term.
                    if (ot == Operation.Types.None && minus) ot = Operation.Types.Add;
                    // A "%" right after the digits marks the number as relative: "50%" later
                    // evaluates to half of dim.
                    if (i < str.Length && str[i] == '%')
                    {
                        ot |= Operation.Types.Rel;
                        i++;
                    }
                    // ot still None here means two operands met without an operator, as in "2 3",
                    // which is rejected.
                    if ((ot & Operation.Types.Op) == 0) throw new ArgumentException();
                    this.operations.Add(new Operation(ot, value, minus));
                    ot = Operation.Types.None;
                    minus = false;
                }
                else if (c == '+')
                {
                    // Two operators in a row, such as "+*", throw. Minus is the exception because
                    // it only toggles a flag.
                    if (ot != Operation.Types.None) throw new ArithmeticException();
                    ot = Operation.Types.Add;
                    i++;
                }
                else if (c == '-')
                {
                    // Each minus flips the sign, so "--2" is positive.
                    minus = !minus;
                    i++;
                }
                else if (c == '*')
                {
                    if (ot != Operation.Types.None) throw new ArithmeticException();
                    ot = Operation.Types.Mul;
                    i++;
                }
                else if (c == '/')
                {
                    if (ot != Operation.Types.None) throw new ArithmeticException();
                    ot = Operation.Types.Div;
                    i++;
                }
                else if (c == '\\')
                {
                    if (ot != Operation.Types.None) throw new ArithmeticException();
                    ot = Operation.Types.Mod;
                    i++;
                }
                else if (c == '@')
                {
                    // The name runs over letters, digits and dots and is kept as a string for a
                    // lookup in args at evaluation time.
                    int start = ++i;
                    while (i < str.Length && (Char.IsLetterOrDigit(str[i]) || str[i] == '.')) i++;
                    if (ot == Operation.Types.None && minus) ot = Operation.Types.Add;
                    if (ot == Operation.Types.None) throw new ArgumentException();
                    this.operations.Add(new Operation(ot, str.Substring(start, i - start), minus));
                    ot = Operation.Types.None;
                    minus = false;
                }
                else if (c == '(')
                {
                    i++;
                    if (ot == Operation.Types.None && minus) ot = Operation.Types.Add;
                    if (ot == Operation.Types.None) throw new ArgumentException();
                    this.operations.Add(new Operation(ot, new NumberEvaluator(str, ref i), minus));
                    ot = Operation.Types.None;
                    minus = false;
                }
                else if (c == ')')
                {
                    // Ends the current nesting level and consumes the ")", so the caller's loop
                    // resumes after it.
                    i++;
                    break;
                }
                else
                {
                    if (Char.IsWhiteSpace(c)) i++;
                    else
                    {
                        throw new ArgumentException("Unexcpeted char ('" + c + "') at " + i);
                    }
                }
            }
        }

        public float Evaluate(float dim)
        {
            return Evaluate(dim, null);
        }
        /// <summary>
        /// Add moves the finished term into result and starts a new term; Mul, Div and Mod change
        /// only the current term. For "2+3*4": after 2, temp = 2; Add 3 gives result 2, temp 3; Mul
        /// 4 gives temp 12; the final flush returns 14.
        /// </summary>
        public float Evaluate(float dim, Dictionary<string, string> args)
        {
            float result = 0;
            float temp = 0;
            foreach (Operation op in this.operations)
            {
                float value = 0;
                if (op.Value is string) 
                {
                    string str;
                    // An argument that is missing, or when args is null, counts as 0. An argument
                    // value ending in "%" is taken relative to dim: "25%" with dim 80 gives 20.
                    if (args != null && args.TryGetValue((string)op.Value, out str))
                    {
                        if (str.EndsWith("%"))
                        {
                            value = Converter.ToFloat(str.Remove(str.Length - 1));
                            value = value * dim * 0.01f;
                        }
                        else
                            value = Converter.ToFloat(str);
                    }
                    else
                        value = 0;
                }
                else if (op.Value is NumberEvaluator) value = ((NumberEvaluator)op.Value).Evaluate(dim, args);
                else
                {
                    value = (float)op.Value;
                    // A relative literal is scaled as value * dim / 100, e.g. 50% with dim 200
                    // gives 100.
                    if ((op.Type & Operation.Types.Rel) != 0) value = value * dim * 0.01f;
                }
                // Negation is applied after any percentage scaling, and to a nested group's whole
                // result.
                if (op.Minus) value = -value;
                switch (op.Type & Operation.Types.Op)
                {
                    case Operation.Types.Add:
                        result += temp;
                        temp = value;
                        break;
                    case Operation.Types.Mul:
                        temp *= value;
                        break;
                    case Operation.Types.Div:
                        try { temp /= value; }
                        catch (Exception) { }
                        break;
                    case Operation.Types.Mod:
                        try { temp %= value; }
                        catch (Exception) { }
                        break;
                }
            }
            result += temp;
            return result;
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (!(obj is NumberEvaluator)) return false;
            return this.Equals((NumberEvaluator)obj);
        }
        /// <summary>
        /// Two evaluators are equal when they have the same number of operations and produce the
        /// same text, which also keeps GetHashCode consistent with equality.
        /// </summary>
        public bool Equals(NumberEvaluator obj)
        {
            if (this.operations.Count != obj.operations.Count) return false;
            if (!this.ToString().Equals(obj.ToString())) return false;
            return true;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < this.operations.Count; i++)
            {
                Operation op = this.operations[i];
                switch (op.Type & Operation.Types.Op)
                {
                    case Operation.Types.Add:
                        // The first term gets no operator. A negated Add term gets no "+" because
                        // its "-" is written next, so the terms Add 2 and negated Add 3 print as
                        // "2-3".
                        if (i > 0 && !op.Minus) str.Append('+');
                        break;
                    case Operation.Types.Mul:
                        if (i > 0) str.Append('*');
                        break;
                    case Operation.Types.Div:
                        if (i > 0) str.Append('/');
                        break;
                    case Operation.Types.Mod:
                        if (i > 0) str.Append('\\');
                        break;
                }
                if (op.Minus) str.Append("-");
                if (op.Value is string) str.AppendFormat("@{0}", op.Value);
                else if (op.Value is NumberEvaluator) str.AppendFormat("({0})", op.Value);
                else
                {
                    str.Append(Converter.ToString((float)op.Value));
                    if ((op.Type & Operation.Types.Rel) != 0)
                        str.Append('%');
                }
            }
            return str.ToString();
        }
    }
}
