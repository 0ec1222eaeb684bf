/*
 * Abstract base whose subclasses supply a char array for conversion to Unicode and the byte used
 * for undefined characters.
 */
namespace MiviTra.Utility
{
    abstract class UtilTransliterationTable
    {
        internal const string footprint = "$Revision:   1.4.6.0  $";
        internal UtilTransliterationTable()
        {
        }

        internal abstract byte UndefinedCharByte { get; }

        internal abstract char[] ToUnicodeTable { get; }
    }
}
