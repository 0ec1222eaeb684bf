namespace MiviTra.Utility
{
    using System;
    using System.Text;

    /// <summary>
    /// Code page and character set name registry of the table encodings: IANA names are those of
    /// the framework's encoding list, ICU map names are "IBM-" followed by the code page.
    /// </summary>
    internal class UtilTransliterator
    {
        private const string ICUMapPrefix = "IBM-";

        /// <summary>
        /// Null when no character set with that code page is known.
        /// </summary>
        internal static string CodepageToIANAName(int codePage)
        {
            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                if (info.CodePage == codePage)
                    return info.Name.ToUpperInvariant();
            }
            return null;
        }

        /// <summary>
        /// 0 when the name is not a known character set name.
        /// </summary>
        internal static int IANANameToCodepage(string name)
        {
            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                if (string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase))
                    return info.CodePage;
            }
            return 0;
        }

        internal static string CodepageToICUMapName(int codePage)
        {
            return (codePage > 0) ? ICUMapPrefix + codePage.ToString() : null;
        }

        /// <summary>
        /// 0 when the name does not have the form "IBM-" and a code page number.
        /// </summary>
        internal static int ICUMapNameToCodepage(string mapName)
        {
            int codePage;
            if (mapName.StartsWith(ICUMapPrefix, StringComparison.OrdinalIgnoreCase)
                && int.TryParse(mapName.Substring(ICUMapPrefix.Length), out codePage))
                return codePage;
            return 0;
        }
    }

    /// <summary>
    /// Encodings by character set name: the framework's encodings first ("UTF-16LE" and
    /// "UTF-16BE" included), else a single-byte table, else an ICU map.
    /// </summary>
    internal class Utils
    {
        internal static Encoding GetEncoding(string name)
        {
            return GetEncoding(name, null, null);
        }

        internal static Encoding GetEncoding(string name, EncoderFallback encoderFallback, DecoderFallback decoderFallback)
        {
            string frameworkName = name;
            if (string.Equals(name, "UTF-16LE", StringComparison.OrdinalIgnoreCase))
                frameworkName = "utf-16";
            else if (string.Equals(name, "UTF-16BE", StringComparison.OrdinalIgnoreCase))
                frameworkName = "unicodeFFFE";

            try
            {
                if (encoderFallback == null)
                    return Encoding.GetEncoding(frameworkName);
                return Encoding.GetEncoding(frameworkName, encoderFallback, decoderFallback);
            }
            catch (ArgumentException)
            {
                // not a framework encoding
            }

            if (UtilTransliteratorUsingTable.HasEncoding(name))
                return UtilTransliteratorUsingTable.GetEncoding(name, encoderFallback, decoderFallback);
            return UtilTransliteratorUsingICUTable.GetEncoding(name, encoderFallback, decoderFallback);
        }
    }
}
