/*
 * Wraps a Guid so that a row identifier can be built from a Guid, DBNull, a string, a byte array
 * or any other object. DBNull, null or empty strings and unparseable text all become Guid.Empty.
 * Implicit operators hand the value back as a Guid, plain text or bytes. Equals converts a foreign
 * operand through the object constructor before comparing. ToString gives quoted text, or the word
 * null when the value is empty, and every other IConvertible conversion throws.
 */
using System;
namespace DRABETRO.UI.Controls {
    [Serializable, global::System.CLSCompliant(true)]
    public class fcRowGuid : IConvertible {
        internal Guid id;
        public fcRowGuid() {
            id = Guid.Empty;
        }
        public fcRowGuid(Guid value) {
            id = value;
        }
        public fcRowGuid(global::System.DBNull e) {
            id = Guid.Empty;
        }
        /// <summary>
        /// One leading quote or brace is removed, along with a matching trailing one if present.
        /// For example, "{abc}" is parsed as "abc". Text starting with any other character goes to
        /// the Guid parser unchanged.
        /// </summary>
        public fcRowGuid(string s) {
            if (s == null || s.Length == 0) {
                id = Guid.Empty;
                return;
            }
            switch (s[0]) {
                case '\'':
                    s = s.Substring(1);
                    if (s.EndsWith("'"))
                        s = s.Substring(0, s.Length - 1);
                    break;
                case '{':
                    s = s.Substring(1);
                    if (s.EndsWith("}"))
                        s = s.Substring(0, s.Length - 1);
                    break;
                default:
                    break;
            }
            // Any parse failure leaves Guid.Empty instead of throwing, so malformed text is
            // indistinguishable from an empty identifier.
            try {
                id = new Guid(s);
            }
            catch {
                id = Guid.Empty;
            }
        }
        /// <summary>
        /// Guid(byte[]) needs exactly 16 bytes, and nothing here catches the exception raised for
        /// other lengths.
        /// </summary>
        public fcRowGuid(byte[] b) {
            id = new Guid(b);
        }
        /// <summary>
        /// The type tests run in order. Strings go through the string constructor, so they get the
        /// same quote stripping and fallback to empty. Any other object is parsed from its ToString
        /// text, and a failure there propagates.
        /// </summary>
        public fcRowGuid(object value) {
            if (value is global::System.DBNull) {
                id = Guid.Empty;
                return;
            }
            if (value is Guid) {
                id = (Guid)value;
                return;
            }
            if (value is string) {
                id = ((Guid)new fcRowGuid(value as string));
                return;
            }
            if (value is byte[]) {
                id = new Guid(value as byte[]);
                return;
            }
            id = new Guid(value.ToString());
        }
        public static fcRowGuid NewGuid() {
            return (new fcRowGuid(Guid.NewGuid()));
        }
        /// <summary>
        /// Each read builds a new instance, so compare against it with Equals or isEmpty rather
        /// than by reference.
        /// </summary>
        public static fcRowGuid Empty {
            get {
                return (new fcRowGuid());
            }
        }
        public bool isEmpty {
            get {
                return (this.id.Equals(Guid.Empty));
            }
        }
        public Guid Guid {
            get {
                return (id);
            }
            set {
                id = value;
            }
        }
        /// <summary>
        /// These conversions dereference the argument and so need a non-null instance.
        /// </summary>
        public static implicit operator Guid(fcRowGuid value) {
            return value.id;
        }
        public static implicit operator string(fcRowGuid value) {
            // Gives the bare Guid text, unlike ToString, which adds quotes or returns null.
            return value.id.ToString();
        }
        public static implicit operator byte[](fcRowGuid value) {
            return value.id.ToByteArray();
        }
        public override int GetHashCode() {
            return id.GetHashCode();
        }
        /// <summary>
        /// A Guid, string or byte array is converted first, so a string of the same Guid compares
        /// equal. Unparseable text converts to empty and therefore matches an empty instance. If
        /// the conversion throws, the result is false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return (false);
            if (!(obj is fcRowGuid)) {
                try {
                    obj = new fcRowGuid(obj);
                }
                catch {
                    return (false);
                }
            }
            return (id.Equals((obj as fcRowGuid).id));
        }
        public byte[] ToByteArray() {
            return id.ToByteArray();
        }
        /// <summary>
        /// The quoted form round-trips, because the string constructor strips the quotes again. The
        /// word null, however, does not parse and also comes back as empty.
        /// </summary>
        public override string ToString() {
            if (isEmpty)
                return ("null");
            return (String.Format("'{0}'", id.ToString()));
        }
        /// <summary>
        /// Reporting Object tells Convert that no primitive conversion applies.
        /// </summary>
        public global::System.TypeCode GetTypeCode() {
            return TypeCode.Object;
        }
        public string ToString(IFormatProvider provider) {
            if (isEmpty)
                return ("null");
            return (String.Format("'{0}'", id.ToString()));
        }
        public bool ToBoolean(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public char ToChar(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public byte ToByte(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public DateTime ToDateTime(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public decimal ToDecimal(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public double ToDouble(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public short ToInt16(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public int ToInt32(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public long ToInt64(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public sbyte ToSByte(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public float ToSingle(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        /// <summary>
        /// ToType also refuses, so Convert.ChangeType fails for every target type.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public ushort ToUInt16(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public uint ToUInt32(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
        public ulong ToUInt64(IFormatProvider provider) {
            throw new InvalidCastException("Format not supported");
        }
    }
}
