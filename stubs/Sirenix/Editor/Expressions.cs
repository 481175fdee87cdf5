// Stand-in for Odin Inspector's member references and "@" expressions (member paths, ! == != < > <= >= && || ( ), literals).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>Reads members by name (field, property or parameterless method, any visibility, also of base classes).</summary>
    public static class MemberAccess
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MemberInfo> Cache = new Dictionary<(Type, string), MemberInfo>();

        public static MemberInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var found))
                    return found;
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (var m in t.GetMember(name, Flags))
                    {
                        if (m is FieldInfo || m is PropertyInfo p && p.GetIndexParameters().Length == 0 || m is MethodInfo mi && mi.GetParameters().Length == 0)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                return Cache[(type, name)] = found;
            }
        }

        /// <summary>The member's value on the target (null target: static members only).</summary>
        public static object Get(MemberInfo member, object target)
        {
            try
            {
                switch (member)
                {
                    case FieldInfo f: return f.GetValue(f.IsStatic ? null : target);
                    case PropertyInfo p: return p.GetValue(p.GetMethod != null && p.GetMethod.IsStatic ? null : target);
                    case MethodInfo m: return m.Invoke(m.IsStatic ? null : target, null);
                }
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            return null;
        }

        /// <summary>Invokes a method by name with no argument, or with the given one if it takes one.</summary>
        public static void Call(object target, string name, object argument = null)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMember(name, Flags))
                {
                    if (m is MethodInfo mi && mi.GetParameters().Length <= 1)
                    {
                        var args = mi.GetParameters().Length == 0 ? null : new[] { argument };
                        var result = mi.Invoke(mi.IsStatic ? null : target, args);
                        PropertyTree.WatchTask(result);
                        return;
                    }
                }
            }
            UnityEngine.Debug.LogError($"Odin: no method {name} on {target.GetType().Name}");
        }

        /// <summary>Odin's truth of a value: bools as they are, null/destroyed objects false, numbers non-zero.</summary>
        public static bool Truth(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case UnityEngine.Object o: return o != null;
                case string s: return true;
                case IConvertible c when value.GetType().IsPrimitive || value is Enum: return Convert.ToDouble(c, CultureInfo.InvariantCulture) != 0;
                default: return true;
            }
        }

        /// <summary>Resolves "@expression", a member name, or (for strings) a literal.</summary>
        public static object Resolve(object target, string text, Type wanted)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            if (text[0] == '@')
                return Expression.Evaluate(target, text.Substring(1));
            // A bare name that matches a member resolves to that member even when a string is
            // wanted. So a ValueResolver<string> given "Title" on an object with a Title member
            // returns the member's value. Odin reads a string without "$" or "@" as literal text.
            var name = text[0] == '$' ? text.Substring(1) : text;
            var member = target == null ? null : Find(target.GetType(), name);
            if (member != null)
                return Get(member, target);
            return wanted == typeof(string) ? text : null;
        }
    }

    /// <summary>Evaluates Odin's "@" expressions over a target object.</summary>
    public class Expression
    {
        readonly string text;
        int pos;
        object target;

        Expression(string text, object target)
        {
            this.text = text;
            this.target = target;
        }

        public static object Evaluate(object target, string text)
        {
            var e = new Expression(text, target);
            var value = e.Or(true);
            e.Skip();
            if (e.pos < text.Length)
                throw new FormatException($"Odin: cannot read expression '{text}' at {e.pos}");
            return value;
        }

        void Skip()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        bool Eat(string token)
        {
            Skip();
            if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0)
                return false;
            pos += token.Length;
            return true;
        }

        // Each level evaluates only when 'run' is true, so && and || short-circuit like C#.
        object Or(bool run)
        {
            var left = And(run);
            while (Eat("||"))
            {
                var leftTrue = run && MemberAccess.Truth(left);
                var right = And(run && !leftTrue);
                left = leftTrue || run && MemberAccess.Truth(right);
            }
            return left;
        }

        object And(bool run)
        {
            var left = Compare(run);
            while (Eat("&&"))
            {
                var leftTrue = run && MemberAccess.Truth(left);
                var right = Compare(leftTrue);
                left = leftTrue && MemberAccess.Truth(right);
            }
            return left;
        }

        object Compare(bool run)
        {
            var left = Unary(run);
            foreach (var op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (!Eat(op))
                    continue;
                var right = Unary(run);
                if (!run)
                    return null;
                switch (op)
                {
                    case "==": return Same(left, right);
                    case "!=": return !Same(left, right);
                    default:
                        var a = Convert.ToDouble(left, CultureInfo.InvariantCulture);
                        var b = Convert.ToDouble(right, CultureInfo.InvariantCulture);
                        return op == "<" ? a < b : op == ">" ? a > b : op == "<=" ? a <= b : a >= b;
                }
            }
            return left;
        }

        static bool Same(object a, object b)
        {
            if (a is UnityEngine.Object ua && b == null)
                return ua == null;
            if (b is UnityEngine.Object ub && a == null)
                return ub == null;
            if (a == null || b == null)
                return a == null && b == null;
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            return a.Equals(b);
        }

        static bool IsNumber(object v) => v is IConvertible && (v.GetType().IsPrimitive && !(v is bool) && !(v is char) || v is decimal || v is Enum);

        object Unary(bool run)
        {
            if (Eat("!"))
                return run ? !MemberAccess.Truth(Unary(run)) : Unary(false);
            return Primary(run);
        }

        object Primary(bool run)
        {
            Skip();
            if (Eat("("))
            {
                var inner = Or(run);
                if (!Eat(")"))
                    throw new FormatException($"Odin: missing ) in '{text}'");
                return inner;
            }
            if (pos >= text.Length)
                throw new FormatException($"Odin: expression '{text}' ends early");
            var c = text[pos];
            if (c == '"')
            {
                var end = text.IndexOf('"', pos + 1);
                var s = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return s;
            }
            if (char.IsDigit(c))
            {
                var start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                var number = text.Substring(start, pos - start);
                if (pos < text.Length && "fFdDmM".IndexOf(text[pos]) >= 0)
                    pos++;
                return number.Contains(".") ? double.Parse(number, CultureInfo.InvariantCulture) : (object)int.Parse(number, CultureInfo.InvariantCulture);
            }
            // The first name is always looked up as a member of the target. A type name for a
            // static member therefore gives MissingMemberException. Odin's "$value" and
            // "$property" names give FormatException from Identifier.
            var value = target;
            var first = true;
            do
            {
                var name = Identifier();
                if (first && name == "true") return true;
                if (first && name == "false") return false;
                if (first && name == "null") return null;
                if (first && name == "this") continue;
                // Only an empty argument list is skipped. A call with arguments, which Odin's
                // expressions allow, stops parsing at its "(" and Evaluate then throws.
                Eat("()");
                // A null partway along a path makes the whole result null here. Member access in
                // C#, which Odin's expressions follow, throws instead.
                if (run && value != null)
                {
                    var member = MemberAccess.Find(value.GetType(), name);
                    if (member == null)
                        throw new MissingMemberException(value.GetType().Name, name);
                    value = MemberAccess.Get(member, value);
                }
                first = false;
            }
            while (Eat("."));
            return run ? value : null;
        }

        string Identifier()
        {
            Skip();
            var start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                pos++;
            if (start == pos)
                throw new FormatException($"Odin: expected a name in '{text}' at {pos}");
            return text.Substring(start, pos - start);
        }
    }
}
