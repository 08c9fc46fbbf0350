// Stand-in for the Boo runtime (Boo.Lang.Runtime.RuntimeServices): coercion, equality, truth and string helpers.
using System;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        // A checked cast: null and values already of the type pass unchanged; otherwise a user-defined
        // conversion operator, then an IConvertible conversion (numbers, enums, strings); else InvalidCastException.
        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value)) return value;
            Type from = value.GetType();
            MethodInfo op = FindConversion("op_Implicit", from, toType) ?? FindConversion("op_Explicit", from, toType);
            if (op != null) return op.Invoke(null, new object[] { value });
            if (value is IConvertible)
            {
                try
                {
                    if (toType.IsEnum)
                        return Enum.ToObject(toType, Convert.ChangeType(value, Enum.GetUnderlyingType(toType), CultureInfo.InvariantCulture));
                    return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
                }
                catch (FormatException e) { throw CannotCoerce(from, toType, e); }
                catch (OverflowException e) { throw CannotCoerce(from, toType, e); }
            }
            throw CannotCoerce(from, toType, null);
        }

        // Null-safe ==: a user-defined op_Equality of either side wins (so a destroyed Unity object equals
        // null); numbers compare by value across types; anything else by Equals.
        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            MethodInfo op = FindEquality(lhs, rhs, lhs) ?? FindEquality(lhs, rhs, rhs);
            if (op != null) return (bool)op.Invoke(null, new object[] { lhs, rhs });
            if (lhs == null || rhs == null) return false;
            if (IsNumber(lhs) && IsNumber(rhs))
            {
                if (IsFloating(lhs) || IsFloating(rhs))
                    return Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
                return Convert.ToDecimal(lhs, CultureInfo.InvariantCulture) == Convert.ToDecimal(rhs, CultureInfo.InvariantCulture);
            }
            return lhs.Equals(rhs);
        }

        // String concatenation; the other side goes through ToString() and null gives "".
        public static string op_Addition(string lhs, string rhs) { return string.Concat(lhs, rhs); }
        public static string op_Addition(string lhs, object rhs) { return string.Concat(lhs, rhs); }
        public static string op_Addition(object lhs, string rhs) { return string.Concat(lhs, rhs); }

        // Truth of a value: null is false, a bool is itself, a number is true when not zero, a type with an
        // implicit conversion to bool (a Unity object) answers through it, anything else is true.
        public static bool ToBool(object value)
        {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            if (IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
            MethodInfo op = FindConversion("op_Implicit", value.GetType(), typeof(bool));
            if (op != null) return (bool)op.Invoke(null, new object[] { value });
            return true;
        }

        // Any boxed number (or numeric string) to int / uint, as IConvertible converts it.
        public static int UnboxInt32(object value)
        {
            if (value is int) return (int)value;
            return AsConvertible(value, typeof(int)).ToInt32(CultureInfo.InvariantCulture);
        }

        public static uint UnboxUInt32(object value)
        {
            if (value is uint) return (uint)value;
            return AsConvertible(value, typeof(uint)).ToUInt32(CultureInfo.InvariantCulture);
        }

        static IConvertible AsConvertible(object value, Type toType)
        {
            IConvertible c = value as IConvertible;
            if (c == null) throw CannotCoerce(value == null ? null : value.GetType(), toType, null);
            return c;
        }

        static InvalidCastException CannotCoerce(Type from, Type toType, Exception inner)
        {
            string name = from == null ? "null" : from.FullName;
            return new InvalidCastException("Cannot convert " + name + " to " + toType.FullName + ".", inner);
        }

        static bool IsNumber(object value)
        {
            if (value is Enum) return false;
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        static bool IsFloating(object value) { return value is float || value is double; }

        // A conversion operator (name op_Implicit or op_Explicit) declared on either type or their bases
        // that takes a `from` and gives a `to`.
        static MethodInfo FindConversion(string name, Type from, Type to)
        {
            foreach (Type owner in new[] { from, to })
                for (Type t = owner; t != null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || !to.IsAssignableFrom(m.ReturnType)) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                    }
            return null;
        }

        // An op_Equality declared on the type of `side` or its bases that accepts both operands.
        static MethodInfo FindEquality(object lhs, object rhs, object side)
        {
            if (side == null) return null;
            for (Type t = side.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != "op_Equality" || m.ReturnType != typeof(bool)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 2 && Accepts(ps[0].ParameterType, lhs) && Accepts(ps[1].ParameterType, rhs)) return m;
                }
            return null;
        }

        static bool Accepts(Type parameter, object value)
        {
            if (value == null) return !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null;
            return parameter.IsInstanceOfType(value);
        }
    }
}
