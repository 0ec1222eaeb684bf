/*
 * Overlays a 64-bit integer and a double at the same offset, so writing one field and reading the
 * other reuses the same eight bytes.
 */
namespace MiviTra.Common
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit)]
        internal struct Int64DoubleUnion
    {
        [FieldOffset(0)]
        internal Int64 Int64;
        [FieldOffset(0)]
        internal double Double;
    };
}
