// Stand-in for the IKVM java.util / java.math / java.lang members that PantheonApi.Common.DataUtils calls.
// Only those members; they hand on to System.Guid, System.Numerics.BigInteger and System.Text.StringBuilder.
using System.Text;
using NumericBigInteger = System.Numerics.BigInteger;

namespace java.util
{
    internal sealed class UUID
    {
        private readonly long _mostSignificantBits;
        private readonly long _leastSignificantBits;

        private UUID(byte[] bytes)
        {
            _mostSignificantBits = System.BitConverter.ToInt64(bytes, 0);
            _leastSignificantBits = System.BitConverter.ToInt64(bytes, 8);
        }

        public static UUID randomUUID() => new UUID(System.Guid.NewGuid().ToByteArray());

        public long getMostSignificantBits() => _mostSignificantBits;

        public long getLeastSignificantBits() => _leastSignificantBits;
    }
}

namespace java.math
{
    internal sealed class BigInteger
    {
        private readonly NumericBigInteger _value;

        public static readonly BigInteger ZERO = new BigInteger(NumericBigInteger.Zero);

        private BigInteger(NumericBigInteger value) { _value = value; }

        public BigInteger(string value) : this(NumericBigInteger.Parse(value)) { }

        public BigInteger shiftLeft(int bits) => new BigInteger(_value << bits);

        public BigInteger add(BigInteger other) => new BigInteger(_value + other._value);

        public BigInteger abs() => new BigInteger(NumericBigInteger.Abs(_value));

        public bool equals(object other) => other is BigInteger big && big._value == _value;

        public BigInteger[] divideAndRemainder(BigInteger divisor)
        {
            var quotient = NumericBigInteger.DivRem(_value, divisor._value, out var remainder);
            return new[] { new BigInteger(quotient), new BigInteger(remainder) };
        }

        public int intValue() => (int)_value;
    }
}

namespace java.lang
{
    internal static class String
    {
        public static string valueOf(int value) => value.ToString();
    }

    internal sealed class StringBuffer
    {
        private readonly StringBuilder _builder = new StringBuilder();

        public StringBuffer append(char value) { _builder.Append(value); return this; }

        public StringBuffer reverse()
        {
            var chars = _builder.ToString().ToCharArray();
            System.Array.Reverse(chars);
            _builder.Clear().Append(chars);
            return this;
        }

        public string toString() => _builder.ToString();
    }
}
