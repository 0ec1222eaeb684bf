namespace DataAccess.Common
{
    /// <summary>
    /// The two errors the linked PrimitiveParser (003_Caldevan/src/DataAccess/Common) raises, as
    /// this assembly's CommonHelper builds them: Overflow() for a number out of range, InvalidCast() for a
    /// character that is not a digit. (The common-components assembly has its own copy over its
    /// exception helper; both are internal.)
    /// </summary>
    internal class ErrorFactory
    {
        internal static System.OverflowException Overflow()
        {
            return Core.Common.CommonHelper.NewOverflowException();
        }

        internal static System.InvalidCastException InvalidCast()
        {
            return Core.Common.CommonHelper.NewInvalidCastException();
        }
    }

    /// <summary>
    /// The 64-bit pattern of a double, as PrimitiveParser reads it.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    internal struct NumericBits
    {
        [System.Runtime.InteropServices.FieldOffset(0)] internal long IntegerValue;
        [System.Runtime.InteropServices.FieldOffset(0)] internal double FloatValue;
    }
}
