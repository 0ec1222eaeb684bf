namespace DataAccess.Common
{
    using MiviTra.Common;

    /// <summary>
    /// The two errors the compiled-in PrimitiveParser raises: Overflow() for an exponent out of range,
    /// InvalidCast() for a character that is not a digit.
    /// </summary>
    internal class ErrorFactory
    {
        internal static System.OverflowException Overflow()
        {
            return CEM.Overflow();
        }

        internal static System.InvalidCastException InvalidCast()
        {
            return CEM.InvalidCast();
        }
    }

    /// <summary>
    /// The 64-bit pattern of a double, as PrimitiveParser reads it (003 declares it in Internal.cs
    /// among classes this assembly does not use).
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    internal struct NumericBits
    {
        [System.Runtime.InteropServices.FieldOffset(0)] internal long IntegerValue;
        [System.Runtime.InteropServices.FieldOffset(0)] internal double FloatValue;
    }
}
