// Stand-in for the boxing side of Java.Lang.Object (Mono.Android): the conversions of int, bool and string to
// and from Java objects (View.Tag and the like), Class, and the Java boxes Integer, Long, Boolean, String.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Object : IJavaObject
    {
        internal object Boxed;

        public Class Class => Class.FromType(GetType());

        public override string ToString()
        {
            return Boxed != null ? Convert.ToString(Boxed, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();
        }

        public virtual bool Equals(Object obj)
        {
            return Boxed != null && obj != null ? Boxed.Equals(obj.Boxed) : ReferenceEquals(this, obj);
        }

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.Boxed);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Boxed);
        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class Class : Object
    {
        readonly Type _type;

        Class(Type type)
        {
            _type = type;
        }

        internal Type Type => _type;
        public string SimpleName => _type.Name;
        /// <summary>
        /// The .NET full name (Java.Lang.Integer); Mono.Android's Class gives the Java class name
        /// (java.lang.Integer).
        /// </summary>
        public string Name => _type.FullName;

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }

    public sealed class Integer : Object, System.IConvertible
    {
        public Integer(int value)
        {
            Boxed = value;
        }

        public int IntValue()
        {
            return (int)Boxed;
        }

        public static explicit operator int(Integer value) => (int)value.Boxed;

        // Xamarin's Integer is an IConvertible (the app calls Convert.ToInt32 on it)
        System.IConvertible Value => (int)Boxed;
        public System.TypeCode GetTypeCode() => System.TypeCode.Int32;
        public bool ToBoolean(System.IFormatProvider p) => Value.ToBoolean(p);
        public byte ToByte(System.IFormatProvider p) => Value.ToByte(p);
        public char ToChar(System.IFormatProvider p) => Value.ToChar(p);
        public System.DateTime ToDateTime(System.IFormatProvider p) => Value.ToDateTime(p);
        public decimal ToDecimal(System.IFormatProvider p) => Value.ToDecimal(p);
        public double ToDouble(System.IFormatProvider p) => Value.ToDouble(p);
        public short ToInt16(System.IFormatProvider p) => Value.ToInt16(p);
        public int ToInt32(System.IFormatProvider p) => Value.ToInt32(p);
        public long ToInt64(System.IFormatProvider p) => Value.ToInt64(p);
        public sbyte ToSByte(System.IFormatProvider p) => Value.ToSByte(p);
        public float ToSingle(System.IFormatProvider p) => Value.ToSingle(p);
        public string ToString(System.IFormatProvider p) => Value.ToString(p);
        public object ToType(System.Type t, System.IFormatProvider p) => Value.ToType(t, p);
        public ushort ToUInt16(System.IFormatProvider p) => Value.ToUInt16(p);
        public uint ToUInt32(System.IFormatProvider p) => Value.ToUInt32(p);
        public ulong ToUInt64(System.IFormatProvider p) => Value.ToUInt64(p);
    }

    public sealed class Long : Object
    {
        public Long(long value)
        {
            Boxed = value;
        }
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value)
        {
            Boxed = value;
        }

        public static Boolean True { get; } = new Boolean(true);
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string toCopy)
        {
            Boxed = toCopy;
        }
    }

    /// <summary>
    /// Declares only ToString, while Mono.Android's ICharSequence also has CharAt and Length.
    /// </summary>
    public interface ICharSequence
    {
        string ToString();
    }

    public interface IRunnable
    {
        void Run();
    }
}
