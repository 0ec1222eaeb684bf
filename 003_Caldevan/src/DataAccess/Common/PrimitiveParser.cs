/*
 * Turns text held in char arrays, each passed as an array, a start index and a character count,
 * into .NET values: decimal and hex integers, byte arrays, GUIDs, dates and times, decimals and
 * doubles. BytesToHex formats bytes as hex text in the other direction. The wider parsers are
 * built from the narrow ones: signed integers wrap the unsigned loops, ParseGuid uses the hex
 * parsers, and ParseDecimal and ParseDouble read their exponent with ParseInt32, with ParseDouble
 * also building its mantissa through ParseInt64. ParseDouble then passes an integer mantissa and a
 * decimal exponent to ScaleByPowerOfTen or ScaleByNegativePowerOfTen, which multiply by a tabled
 * power of ten in 128-bit integer arithmetic and assemble the double's bit pattern themselves.
 * Culture symbols are read once, when the type initializes, and every call shares them.
 */
using System;
using System.Text;

namespace DataAccess.Common
{
    /// <summary>
    /// A static-only helper with no instance state; the symbol fields and lookup tables are
    /// readonly once the type has initialized.
    /// </summary>
    internal class PrimitiveParser
    {
        /// <summary>
        /// Converts an array of bytes into a string of hex characters.  This uses
        /// the methods of StringBuilder instead of forming a new string from strings because
        /// strings are immutable and we would therefore create a lot of strings.  StringBuilder
        /// is significantly faster.
        /// </summary>
        internal static string BytesToHex(byte[] value, int index, int count) {
            // For {0x0A, 0xFF} the result is "0aff": each byte gives exactly two lowercase digits,
            // and a count of 0 gives an empty string.
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < count; i++) {
                // value[index] through value[index + count - 1] must exist, or the indexer throws
                // IndexOutOfRangeException.
                builder.AppendFormat("{0:x2}", value[index + i]);
            }
            return builder.ToString();
        } // ConvertBytesToHex

        /// <summary>
        /// Only the clock part of ParseDateTime's result is kept, so every date and time form it
        /// accepts works here. The 10-character date-only forms give a zero TimeSpan.
        /// </summary>
        internal static System.TimeSpan ParseTimeSpan(char[] value, int index, int count) {
            return ParseDateTime(value, index, count).TimeOfDay;
        }

        /// <summary>
        /// Runs once before the type is first used. maxInt64Digits is 19, the number of digits in
        /// long.MaxValue, and ParseDouble compares integer lengths against it before calling
        /// ParseInt64.
        /// </summary>
        static PrimitiveParser() {
            invariantCalendar = System.Globalization.CultureInfo.InvariantCulture.Calendar;
            maxInt64Digits = 19;
        } // cctor
        /// <summary>
        /// These symbols are taken from CurrentCulture at type initialization, so a culture change
        /// made after that is not seen. ParseDouble compares only the first two characters of the
        /// NaN symbol, the first three of the positive infinity symbol and the first four of the
        /// negative infinity symbol.
        /// </summary>
        private static readonly string nanSymbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NaNSymbol;
        private static readonly string positiveInfinitySymbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PositiveInfinitySymbol;
        private static readonly string negativeInfinitySymbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NegativeInfinitySymbol;
        /// <summary>
        /// Only the first character of the culture's negative sign and of its number decimal
        /// separator is kept, because the parsers compare one char at a time. A multi-character
        /// sign or separator is matched by its first character alone.
        /// </summary>
        private static readonly char negativeSign = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NegativeSign[0];
        private static readonly char decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
        /// <summary>
        /// HasHexPrefix, ParseHexBytes, DecodeHexInto, ParseHexInt32 and ParseHexInt16 each test
        /// the first two characters against both spellings, so "0x" and "0X" are treated alike.
        /// </summary>
        private static readonly string upperHexPrefix = "0X";
        private static readonly string lowerHexPrefix = "0x";
        /// <summary>
        /// Set in the static constructor. ParseDateTime uses it to add the parsed zone hours and
        /// minutes, so that arithmetic does not depend on the current culture's calendar.
        /// </summary>
        private static readonly System.Globalization.Calendar invariantCalendar;
        private static readonly int maxInt64Digits;
        /// <summary>
        /// Converts a sequence of characters into a datetime.  The number of expected
        /// characters is given by the length.
        /// There are a few fixed formats supported based on the number of characters
        /// present.  In characters, these are:
        /// 
        /// 7                  |  H:MM:SS
        /// 8                  |  HH:MM:SS
        /// 10                 |  YYYY-MM-DD, MM/DD/YYYY, DD.MM.YYYY
        /// 18                 |  YYYY-MM-DD H:MM:SS
        /// 19                 |  YYYY-MM-DD HH:MM:SS
        /// Any other length is split into fields at the separators.
        /// </summary>
        internal static System.DateTime ParseDateTime(char[] value, int index, int count) {
            // The fixed-length branches fill year through second directly. field is used only by
            // the general branch, where it counts separators.
            int year, month, day, hour, minute, second, field;
            // Seven characters: a one-digit hour at offset 0, minutes at offsets 2-3 and seconds
            // at offsets 5-6.
            if (count == 7) {
                if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 2] < '0' || value[index + 2] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 5] < '0' || value[index + 5] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();

                // c & 15 keeps the low four bits, which for '0' to '9' (0x30 to 0x39) is the digit
                // value 0 to 9. For "9:05:30" this gives hour 9, minute 0 x 10 + 5 = 5 and second
                // 3 x 10 + 0 = 30.
                hour = value[index] & 15;
                minute = (value[index + 2] & 15) * 10 + (value[index + 3] & 15);
                second = (value[index + 5] & 15) * 10 + (value[index + 6] & 15);
                // A time-only input is placed on today's local date, so the same text gives
                // different results on different days.
                System.DateTime now = System.DateTime.Now;
                // The digit checks allow any two digits, so the DateTime constructor is what
                // rejects a minute or second above 59, by throwing ArgumentOutOfRangeException.
                return new System.DateTime(now.Year, now.Month, now.Day, hour, minute, second);
            } else if (count == 8) {
                if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 4] < '0' || value[index + 4] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 7] < '0' || value[index + 7] > '9') throw ErrorFactory.InvalidCast();

                // For "23:59:07" this gives hour 2 x 10 + 3 = 23, minute 5 x 10 + 9 = 59 and
                // second 0 x 10 + 7 = 7. An hour such as 24 passes the digit checks and is then
                // rejected by the constructor.
                hour = (value[index] & 15) * 10 + (value[index + 1] & 15);
                minute = (value[index + 3] & 15) * 10 + (value[index + 4] & 15);
                second = (value[index + 6] & 15) * 10 + (value[index + 7] & 15);
                System.DateTime now = System.DateTime.Now;
                return new System.DateTime(now.Year, now.Month, now.Day, hour, minute, second);
            } else if (count == 10) {
                if (value[index + 2] == '/') {
                    // Month-first layout: month at offsets 0-1, day at 3-4 and a four-digit year
                    // at 6-9.
                    if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 4] < '0' || value[index + 4] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 7] < '0' || value[index + 7] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 8] < '0' || value[index + 8] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 9] < '0' || value[index + 9] > '9') throw ErrorFactory.InvalidCast();

                    month = (value[index] & 15) * 10 + (value[index + 1] & 15);
                    day = (value[index + 3] & 15) * 10 + (value[index + 4] & 15);
                    // The four year digits are combined by place value, thousands first.
                    year = (value[index + 6] & 15) * 1000 + (value[index + 7] & 15) * 100 + (value[index + 8] & 15) * 10 + (value[index + 9] & 15);
                } else if (value[index + 2] == '.') {
                    // Day-first layout with '.': day at offsets 0-1, month at 3-4 and year at 6-9.
                    if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 4] < '0' || value[index + 4] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 7] < '0' || value[index + 7] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 8] < '0' || value[index + 8] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 9] < '0' || value[index + 9] > '9') throw ErrorFactory.InvalidCast();

                    day = (value[index] & 15) * 10 + (value[index + 1] & 15);
                    month = (value[index + 3] & 15) * 10 + (value[index + 4] & 15);
                    year = (value[index + 6] & 15) * 1000 + (value[index + 7] & 15) * 100 + (value[index + 8] & 15) * 10 + (value[index + 9] & 15);
                } else {
                    // Any other third character selects the year-first layout: year at offsets
                    // 0-3, month at 5-6 and day at 8-9.
                    if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 2] < '0' || value[index + 2] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 5] < '0' || value[index + 5] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 8] < '0' || value[index + 8] > '9') throw ErrorFactory.InvalidCast();
                    if (value[index + 9] < '0' || value[index + 9] > '9') throw ErrorFactory.InvalidCast();

                    year = (value[index] & 15) * 1000 + (value[index + 1] & 15) * 100 + (value[index + 2] & 15) * 10 + (value[index + 3] & 15);
                    month = (value[index + 5] & 15) * 10 + (value[index + 6] & 15);
                    day = (value[index + 8] & 15) * 10 + (value[index + 9] & 15);
                }
                // The time is midnight. The constructor throws ArgumentOutOfRangeException for a
                // month outside 1 to 12 or a day past the end of its month, including 29 February
                // in a non-leap year.
                return new System.DateTime(year, month, day);
            } else if (count == 18) {
                if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 2] < '0' || value[index + 2] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 5] < '0' || value[index + 5] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 8] < '0' || value[index + 8] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 9] < '0' || value[index + 9] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 11] < '0' || value[index + 11] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 13] < '0' || value[index + 13] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 14] < '0' || value[index + 14] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 16] < '0' || value[index + 16] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 17] < '0' || value[index + 17] > '9') throw ErrorFactory.InvalidCast();

                year = (value[index] & 15) * 1000 + (value[index + 1] & 15) * 100 + (value[index + 2] & 15) * 10 + (value[index + 3] & 15);
                month = (value[index + 5] & 15) * 10 + (value[index + 6] & 15);
                day = (value[index + 8] & 15) * 10 + (value[index + 9] & 15);
                // With a single hour digit this form covers hours 0 to 9 only. Later hours need
                // the 19-character form.
                hour = value[index + 11] & 15;
                minute = (value[index + 13] & 15) * 10 + (value[index + 14] & 15);
                second = (value[index + 16] & 15) * 10 + (value[index + 17] & 15);

                return new System.DateTime(year, month, day, hour, minute, second);
            } else if (count == 19) {
                if (value[index] < '0' || value[index] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 1] < '0' || value[index + 1] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 2] < '0' || value[index + 2] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 3] < '0' || value[index + 3] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 5] < '0' || value[index + 5] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 6] < '0' || value[index + 6] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 8] < '0' || value[index + 8] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 9] < '0' || value[index + 9] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 11] < '0' || value[index + 11] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 11] < '0' || value[index + 12] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 14] < '0' || value[index + 14] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 15] < '0' || value[index + 15] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 17] < '0' || value[index + 17] > '9') throw ErrorFactory.InvalidCast();
                if (value[index + 18] < '0' || value[index + 18] > '9') throw ErrorFactory.InvalidCast();

                year = (value[index] & 15) * 1000 + (value[index + 1] & 15) * 100 + (value[index + 2] & 15) * 10 + (value[index + 3] & 15);
                month = (value[index + 5] & 15) * 10 + (value[index + 6] & 15);
                day = (value[index + 8] & 15) * 10 + (value[index + 9] & 15);
                hour = (value[index + 11] & 15) * 10 + (value[index + 12] & 15);
                minute = (value[index + 14] & 15) * 10 + (value[index + 15] & 15);
                second = (value[index + 17] & 15) * 10 + (value[index + 18] & 15);

                // The fixed-length forms apply no zone, so the result comes from the plain
                // constructor without any offset.
                return new System.DateTime(year, month, day, hour, minute, second);
            } else {
                // Any other length is split into numeric fields at separators. Each digit extends
                // the current field, each separator moves on to the next one, and the number of
                // separators seen at the end decides how the fields are read.
                field = 0;
                bool inFraction = false;
                int fractionDigits = 0;
                // With a date, the slots run year, month, day, hour, minute and second, followed
                // by a fraction and offset fields. A time-only input uses the first three or four.
                // field indexes this array, so the input can hold at most eight separators.
                int[] parts = new int[9];
                // Sign of the zone offset. It stays 1 unless a '-' is read in the offset position.
                int sign = 1;


                for (int i = 0; i < count; i++) {
                    char c = value[index + i];
                    if (c >= '0' && c <= '9') {
                        // Builds the current field decimally. For "12:30:45.25" the last field
                        // becomes 2 x 10 + 5 = 25, and fractionDigits counts 2.
                        parts[field] = parts[field] * 10 + (c & 15);
                        // fractionDigits counts every digit read after a '.' separator. It later
                        // selects the divisor for the fraction field.
                        if (inFraction) {
                            ++fractionDigits;
                        }
                    } else if (field > 4 && (c == '+' || c == '-')) {
                        if (c == '-') {
                            sign = -1;
                        }
                    } else if (c != '.' &&
                        c != ' ' &&
                        c != ':' &&
                        c != '-' &&
                        c != '/') {
                        // Any character that is not a digit, an allowed separator or a sign in the
                        // offset position rejects the whole value.
                        throw ErrorFactory.InvalidCast();
                    } else {
                        // Only '.' starts a fraction. Any other separator ends it, so the digits
                        // after it do not count toward fractionDigits.
                        inFraction = c == '.';
                        ++field;
                    }
                }


                // field holds the separator count, so the number of fields read is field + 1. Two
                // separators mean hour, minute and second on today's date.
                if (field == 2) {
                    System.DateTime now = System.DateTime.Now;
                    return new System.DateTime(now.Year, now.Month, now.Day, parts[0], parts[1], parts[2]);
                } else if (field == 3) {
                    System.DateTime now = System.DateTime.Now;
                    // Three separators add a fraction: ticks = parts[3] / 10^fractionDigits x
                    // 10,000,000. For "12:30:45.25" that is 25 / 100 x 10^7 = 2,500,000 ticks, a
                    // quarter second. decimalScales holds 10^0 through 10^18, which bounds
                    // fractionDigits.
                    return (new System.DateTime(now.Year, now.Month, now.Day, parts[0], parts[1], parts[2])).AddTicks((long)((double)parts[3] / decimalScales[fractionDigits] * 10000000d));
                } else if (field == 5) {
                    // Five separators: a full date and time, with parts[0] as the year through
                    // parts[5] as the second.
                    return new System.DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                } else if (field == 6) {
                    // Six separators: a full date and time plus a fraction in parts[6], scaled the
                    // same way as the time-only fraction.
                    return new System.DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]).AddTicks((long)((double)parts[6] / decimalScales[fractionDigits] * 10000000d));
                } else if (fractionDigits > 0) {
                    System.DateTime result;
                    result = (new System.DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5])).AddTicks((long)((double)parts[6] / decimalScales[fractionDigits] * 10000000d));
                    // The parsed sign is applied to both the hours and the minutes before they are
                    // added. The calendar arithmetic rolls the date over when the offset crosses
                    // midnight.
                    result = invariantCalendar.AddHours(result, sign * parts[7]);
                    return invariantCalendar.AddMinutes(result, sign * parts[8]);
                } else {
                    System.DateTime result;
                    // No fraction, so the seconds end the date part and parts[6] and parts[7] hold
                    // the offset hours and minutes.
                    result = new System.DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                    result = invariantCalendar.AddHours(result, sign * parts[6]);
                    return invariantCalendar.AddMinutes(result, sign * parts[7]);
                }
            }  //if
        }
        /// <summary>
        /// Parses plain or exponent notation into a decimal. A first pass finds the first and last
        /// significant digits, the separator and the exponent. A second pass builds the digits as
        /// an integer in four 24-bit words, and the words are then packed into the three 32-bit
        /// parts that System.Decimal takes, with a negative power of ten becoming the scale.
        /// </summary>
        internal static decimal ParseDecimal(char[] value, int index, int count) {
            // The result is negative only when the very first character is the culture's negative
            // sign. A space before the sign leaves the result positive.
            bool negative = (value[index] == negativeSign);
            int exponentIndex = -1, exponentDigitIndex = -1, pointIndex = -1, firstDigit = -1, lastDigit = -1, exponent, extraZeros, partsLeft;
            // word0 to word3 each hold 24 bits of the 96-bit digit value, lowest first. The 8
            // spare bits in each uint mean that multiplying by 10 and adding 9 (below 2^28) cannot
            // overflow before the carry is taken off.
            uint carry, word3 = 0, word2 = 0, word1 = 0, word0 = 0;
            int digit;
            uint low, middle, high;
            for (int i = 0; i < count; i++) {
                char c = value[index + i];
                // Besides digits, the allowed characters are 'e' or 'E', space, the negative sign,
                // '+' and the decimal separator. Any other character throws.
                if (c < '0' || c > '9') {
                    if (c != 'e' && c != 'E' && c != ' ' && c != negativeSign && c != '+' && c != decimalSeparator)
                        throw ErrorFactory.InvalidCast();
                }
                // firstDigit is the first character that is not a space, a zero, the negative sign
                // or the separator. Leading zeros are therefore skipped: for "007" the digit loop
                // starts at the 7.
                if ((firstDigit == -1) && (c != ' ') && (c != '0') && (c != negativeSign) && (c != decimalSeparator))
                    firstDigit = i;
                if (c == 'e' || c == 'E') {
                    exponentIndex = i;    /* 'e' */
                } else if (c == decimalSeparator) {
                    pointIndex = i;    /* decimal point */
                } else if ((c != '0') && (c != ' ')) {     // skip 0's or spaces
                    if (exponentIndex < 0) {
                        lastDigit = i; /* LOC. OF LAST DIGIT */
                    } else if (exponentDigitIndex < 0) {
                        // The exponent text starts at the first character after 'e' that is not a
                        // zero or a space. A '-' or '+' there is kept, because ParseInt32 reads
                        // the sign.
                        exponentDigitIndex = i; /* INDEX OF 1ST DIGIT AFTER E */
                    } // if
                } //if
            }
            exponent = 0;
            if (exponentDigitIndex >= 0) {
                // For "1.5E-3" the exponent text is "-3", giving -3. The separator step below
                // subtracts one more for the 5, so the value is 15 with exponent -4, that is
                // 0.0015.
                exponent = (int)ParseInt32(value, index + exponentDigitIndex, count - exponentDigitIndex); /* EXP VALUE */
            }
            // With no separator every character up to the end, or up to the 'e', counts as a digit.
            // With one, each significant digit after it lowers the exponent by one, which later
            // becomes the decimal scale; when none follows it, the digits end just before it.
            if (pointIndex == -1) {
                lastDigit = (exponentIndex < 0 ? count : exponentIndex) - 1; /* NO DECIMAL */
            } else if (lastDigit > pointIndex) {
                exponent -= lastDigit - pointIndex;
            } else {
                lastDigit = pointIndex - 1;
            }
            // extraZeros is the number of zero digits to append when the exponent is positive,
            // because a decimal scale cannot be negative.
            extraZeros = 0;
            // Exponents below -28 go past decimal's largest scale and return zero without reading
            // the digits. An input with no significant digit also returns zero, so "-0.000" gives
            // an unsigned zero.
            if (exponent < -28 || firstDigit == -1) {
                return System.Decimal.Zero;
            }
            // For "12e2" the digits end before the 'e' and the exponent is 2, so two zero digits
            // are appended, giving 1200 with scale 0.
            if (exponent > 0) {
                extraZeros = exponent;
            }
            // partsLeft is the number of words above word0 not yet in use. While the value still
            // fits in fewer words, the higher ones are skipped.
            partsLeft = 3; /* NUMBER OF PARTS REMAINING */
            word3 = word2 = word1 = word0 = 0;
            digit = 0;
            // A lastDigit still at -1 at this point is widened to the whole input, so the loop
            // below has a defined upper bound.
            if (lastDigit == -1) {
                lastDigit = count;
            }
            // Walks from the first significant digit to lastDigit, then takes extraZeros more
            // steps that feed zero digits.
            for (int position = firstDigit; position < lastDigit + 1 + extraZeros; position++) {
                if ((extraZeros == 0) || (position < lastDigit + 1)) {
                    char c = value[index + position];
                    // A separator inside the digit span is skipped. Any other non-digit there,
                    // such as a space or a sign between digits, throws.
                    if (c < '0' || c > '9') {
                        if (c != decimalSeparator)
                            throw ErrorFactory.InvalidCast();
                        continue;
                    }
                    digit = (int)(c & 15);
                } else {
                    digit = 0;
                }
                // Multiply-by-ten-and-add on the lowest word; the bits above 24 become the carry
                // into word1, so the chain is long multiplication in base 2^24. For word0 =
                // 16777215 times 10 plus 0, the product 167772150 gives carry 9 and leaves word0
                // at 16777206.
                word0 = (word0 * 10) + ((uint)(digit));
                carry = word0 >> 24;
                word0 &= 0xffffff;
                // While partsLeft is 3 the upper words are still zero, so a zero carry means
                // nothing above needs changing and the loop moves on. The first carry brings word1
                // into use, and from then on word1 is updated for every digit.
                if (partsLeft == 3) {
                    if (carry == 0)
                        continue;
                    partsLeft = 2;
                }
                // word1 absorbs word0's carry in the same base-2^24 step, and its own overflow
                // passes up to word2.
                word1 = word1 * 10 + (carry);
                carry = (word1 >> 24);
                word1 &= 0xffffff;
                if (partsLeft == 2) {
                    if (carry == 0)
                        continue;
                    partsLeft = 1;
                }
                word2 = (word2 * 10) + (carry);
                carry = (word2 >> 24);
                word2 &= 0xffffff;
                if (partsLeft == 1) {
                    if (carry == 0)
                        continue;
                    partsLeft = 0;
                }
                // word3 holds the top 24 of the 96 bits. If multiplying it sets anything above bit
                // 23, the value no longer fits.
                word3 = (word3 * 10) + (carry);
                // Saturates instead of failing: decimal(-1, -1, -1, sign, 0) has all 96 bits set,
                // which is decimal.MaxValue, or decimal.MinValue when negative.
                if ((word3 >> 24) != 0)
                    return negative ? new decimal(-1, -1, -1, true, (Byte)0) : new decimal(-1, -1, -1, false, (Byte)0);
            }

            // Packs the four 24-bit words into three 32-bit parts. low is word0 plus the bottom 8
            // bits of word1 at its top. middle is the rest of word1 plus the bottom 16 bits of
            // word2. high is the top 8 bits of word2 plus word3 shifted up by 8.
            low = middle = high = 0;
            if (partsLeft == 0) {
                high = word3 << 8;
            }
            if (partsLeft < 2) {
                high |= word2 >> 16;
                middle = word2 << 16;
            }
            if (partsLeft < 3) {
                middle |= word1 >> 8;
                low = word1 << 24;
            }
            low |= word0;
            // A positive exponent has already been turned into appended zeros, so the scale is 0.
            if (exponent > 0) {
                return new System.Decimal((int)low, (int)middle, (int)high, negative, (Byte)0);
            }
            // A zero or negative exponent becomes the scale. The earlier early return keeps it
            // between 0 and 28.
            return new System.Decimal((int)low, (int)middle, (int)high, negative, (Byte)(-exponent));

        }
        /// <summary>
        /// Parses a double. The culture's NaN and infinity symbols are tried first, then plain
        /// integers through ParseInt64. Anything else becomes an integer mantissa with a decimal
        /// exponent, which a power-of-ten table scales into double bits.
        /// </summary>
        internal static double ParseDouble(char[] value, int index, int count) {
            // Each symbol test needs at least as many characters as it compares, so shorter inputs
            // skip straight to the numeric parse.
            if (count > 1 && value[index] == nanSymbol[0] && value[index + 1] == nanSymbol[1]) {
                return System.Double.NaN;
            } else if (count > 2 && value[index] == positiveInfinitySymbol[0] && value[index + 1] == positiveInfinitySymbol[1] && value[index + 2] == positiveInfinitySymbol[2]) {
                return System.Double.PositiveInfinity;
            } else if (count > 3 && value[index] == negativeInfinitySymbol[0] && value[index + 1] == negativeInfinitySymbol[1] && value[index + 2] == negativeInfinitySymbol[2] && value[index + 3] == negativeInfinitySymbol[3]) {
                return System.Double.NegativeInfinity;
            } //if

            // As in ParseDecimal, the result is negative only when the first character is the
            // negative sign. The sign is applied after scaling, so the scalers only ever see a
            // non-negative mantissa.
            bool negative = (value[index] == negativeSign);
            int exponentIndex = -1;   // INDEX FOR 'E' IN EXP
            int exponentDigitIndex = -1;    // INDEX OF FIRST DIGIT AFTER E
            int pointIndex = -1;   // INDEX FOR DEC. POINT
            int firstDigit = -1;   // INDEX OF FIRST SIGNIFICANT PRECISION CHARACTER
            int lastDigit = -1; // INDEX OF LAST SIGNIFICANT PRECISION CHARACTER

            int exponent, digitCount, maxDigits;
            long mantissa;

            // Same scan as ParseDecimal, except that firstDigit is taken only before an 'e'. The
            // exponent's digits therefore never become the start of the mantissa.
            for (int i = 0; i < count; i++) {
                char c = value[index + i];
                if (c < '0' || c > '9') {
                    if (c != 'e' && c != 'E' && c != ' ' && c != negativeSign && c != '+' && c != decimalSeparator)
                        throw ErrorFactory.InvalidCast();
                } //if
                if (firstDigit < 0 && exponentIndex < 0 && c != 'e' && c != 'E' && c != ' ' && c != '0' && c != negativeSign && c != decimalSeparator)
                    firstDigit = i;
                if (c == 'e' || c == 'E') {
                    exponentIndex = i;    /* 'e' */
                } else if (c == decimalSeparator) {
                    pointIndex = i;    /* decimal point */
                } else if (c != '0' && c != ' ') {     // skip 0's or spaces
                    if (exponentIndex < 0) {
                        lastDigit = i; /* LOC. OF LAST DIGIT */
                    } else if (exponentDigitIndex < 0) {
                        exponentDigitIndex = i; /* INDEX OF 1ST DIGIT AFTER E */
                    } // if
                } //if
            }
            // No non-zero digit: the value is zero, as in ParseDecimal.
            if (firstDigit < 0)
                return 0;

            // With neither a separator nor an exponent, the text is read as an integer.
            if (pointIndex < 0 && exponentIndex < 0) {
                // More than 19 characters from firstDigit onward cannot go through ParseInt64
                // whole. The digits are cut to at most 18 significant ones and the rest become a
                // power of ten: for "1234567890123456789012345", lastDigit moves to 17, the
                // mantissa is 123456789012345678 and it is multiplied by 10^(25 - 18) = 10^7.
                if ((count - firstDigit) > maxInt64Digits) {
                    if ((lastDigit - firstDigit) > maxInt64Digits - 2) {
                        lastDigit = firstDigit + maxInt64Digits - 2;
                    } //if
                    // Parsing starts at index, not at firstDigit, so a leading sign or leading
                    // zeros are read by ParseInt64. Digits after lastDigit are dropped, not
                    // rounded.
                    mantissa = (long)ParseInt64(value, index, lastDigit + 1);
                    return mantissa * System.Math.Pow(10, count - lastDigit - 1);
                } else {
                    // Inputs of up to 19 characters are parsed whole and then converted, which is
                    // exact only for magnitudes up to 2^53. Larger values are rounded by the
                    // conversion.
                    return (double)ParseInt64(value, index, count);
                } //if
            } else {
                // Each significant digit after the separator lowers the exponent by one. With an
                // exponent and no separator, the digits end at the 'e'.
                if (pointIndex < 0)
                    pointIndex = exponentIndex;
                // The exponent text runs from the first non-zero character after 'e' to the end.
                // For "2.5e0" exponentDigitIndex stays unset, so the exponent stays 0.
                exponent = 0;
                if (exponentDigitIndex >= 0)
                    exponent = (int)ParseInt32(value, index + exponentDigitIndex, count - exponentDigitIndex);
                // digitCount counts the significant characters from firstDigit to lastDigit, minus
                // one when the separator lies between them.
                digitCount = lastDigit - firstDigit + 1;
                if (pointIndex > firstDigit && pointIndex < lastDigit)
                    digitCount -= 1;
                // At most 18 significant digits are kept so that the mantissa fits a long. When
                // the separator falls inside the kept span, lastDigit moves one further to make up
                // for it.
                maxDigits = 18;
                if (digitCount >= maxDigits) {
                    lastDigit = firstDigit + maxDigits - 1;
                    if (pointIndex > firstDigit && pointIndex <= lastDigit)
                        lastDigit += 1;
                } //if
                // Joins the integer digits and the fraction digits into a single integer. For
                // "12.5", mantissa = 12 x 10 + 5 = 125 and the exponent ends at -1. Integer digits
                // after lastDigit are left out and raise the exponent instead.
                if (pointIndex > firstDigit) {
                    mantissa = ParseInt64(value, index + firstDigit, System.Math.Min(pointIndex, lastDigit + 1) - firstDigit);
                    if (pointIndex < lastDigit) {
                        // The integer part is shifted left by one decimal place for each kept
                        // fraction digit, 17 at most, before the fraction digits are added.
                        mantissa *= (long)(decimalScales[lastDigit - pointIndex]);
                        mantissa += ParseInt64(value, index + pointIndex + 1, lastDigit - pointIndex);
                    } else {
                        // When the separator comes after every kept digit, the skipped integer
                        // digits, including trailing zeros, raise the exponent instead. For
                        // "1200.0" the mantissa is 12 and the exponent grows by 4 - 1 - 1 = 2.
                        exponent += pointIndex - lastDigit - 1;
                    } //if
                } else {
                    // The separator comes before the first significant digit, so every kept digit
                    // is a fraction digit. For "0.05" the mantissa is 5, and the step below lowers
                    // the exponent by 3 - 1 = 2, giving 5 x 10^-2.
                    mantissa = ParseInt64(value, index + firstDigit, lastDigit - firstDigit + 1);
                } //if
                if (lastDigit > pointIndex) {
                    exponent -= lastDigit - pointIndex;
                } //if
                // Exponents outside -325..308 throw ErrorFactory.Overflow(). This range also keeps the
                // indexes into the power tables in bounds.
                if (exponent > 308 || exponent < -325) {
                    throw ErrorFactory.Overflow();
                } //if
                // Exponents 0 to 308 use the positive table directly. Exponents -1 to -325 use the
                // negative table with the sign flipped, so its index 0 is never read.
                if (exponent >= 0) {
                    return negative ? -ScaleByPowerOfTen(mantissa, exponent) : ScaleByPowerOfTen(mantissa, exponent);
                }
                return (negative) ? -ScaleByNegativePowerOfTen(mantissa, -exponent) : ScaleByNegativePowerOfTen(mantissa, -exponent);
            } //if
        } //ConvertCharToDouble

        /// <summary>
        /// Parses at double precision and rounds once to float. Magnitudes beyond the float range
        /// become infinity through the cast.
        /// </summary>
        internal static float ParseSingle(char[] value, int index, int count) {
            return (float)ParseDouble(value, index, count);
        }
        /// <summary>
        /// Lengths 1 to 3 are computed directly from the low four bits of each character. Other
        /// lengths use the loop below, which rejects non-digits. In an unchecked context the cast
        /// keeps only the low 8 bits, so "300" yields 300 - 256 = 44.
        /// </summary>
        internal static byte ParseByte(char[] value, int index, int count) {
            switch (count) {
                case 1:
                    return (byte)(value[index] & 15);
                case 2:
                    return (byte)((value[index] & 15) * 10 + (value[index + 1] & 15));
                case 3:
                    return (byte)((value[index] & 15) * 100 + (value[index + 1] & 15) * 10 + (value[index + 2] & 15));
            } //switch
            // Longer inputs such as "0042" are accumulated and cut back to 8 bits after every
            // step. A count of 0 returns 0.
            byte result = 0;
            char c;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                // if data is out of range, throw an error
                if (c < '0' || c > '9') throw ErrorFactory.InvalidCast();
                result = (byte)(result * 10 + (c & 15));
            }
            return result;
        }  // ConvertCharToByte
        /// <summary>
        /// A leading '-' parses the rest as a byte and negates it, so "-5" gives -5. A leading '+'
        /// is not recognised and goes to ParseByte as is.
        /// </summary>
        internal static sbyte ParseSByte(char[] value, int index, int count) {
            if (value[index] == '-') {
                return (sbyte)(-1 * (sbyte)ParseByte(value, index + 1, count - 1));
            } //if
            return (sbyte)ParseByte(value, index, count);

        }
        /// <summary>
        /// True when the slice has at least two characters and starts with "0x" or "0X".
        /// </summary>
        internal static bool HasHexPrefix(char[] value, int index, int count) {
            if ((count >= 2) && ((value[index] == lowerHexPrefix[0] && value[index + 1] == lowerHexPrefix[1]) || (value[index] == upperHexPrefix[0] && value[index + 1] == upperHexPrefix[1]))) {
                return true;
            }
            return false;
        }
        internal static byte[] ParseHexBytes(char[] value, int index, int count) {
            byte[] result;
            // The output length is half the number of hex digits after any prefix, rounded down.
            // "0x1F2E" gives 2 bytes.
            if ((count >= 2) && ((value[index] == lowerHexPrefix[0] && value[index + 1] == lowerHexPrefix[1]) || (value[index] == upperHexPrefix[0] && value[index + 1] == upperHexPrefix[1]))) {
                result = new byte[(count - 2) / 2];
            } else
                result = new byte[count / 2];
            DecodeHexInto(value, index, count, result, 0);
            return result;
        }
        /// <summary>
        /// Writes count / 2 bytes into buffer starting at offset, high nibble first. The caller
        /// supplies a buffer with room for them.
        /// </summary>
        internal static void DecodeHexInto(char[] value, int index, int count, byte[] buffer, int offset) {
            // if there is a leading 0x, then skip it
            if ((count >= 2) && ((value[index] == lowerHexPrefix[0] && value[index + 1] == lowerHexPrefix[1]) || (value[index] == upperHexPrefix[0] && value[index + 1] == upperHexPrefix[1]))) {
                index += 2;
                count -= 2;
            } //if

            // Each byte slot is zeroed first, because the loop adds nibbles into it with +=.
            System.Array.Clear(buffer, offset, count / 2);
            int position = offset;
            char c;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                // For letters, c & 15 gives 1 to 6 in either case ('A' is 0x41, 'a' is 0x61), so
                // adding 9 gives 10 to 15.
                if ((c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f')) {
                    buffer[position] += (byte)((c & 15) + 9);
                } else if (c >= '0' && c <= '9') {
                    buffer[position] += (byte)(c & 15);
                } else {
                    throw ErrorFactory.InvalidCast();
                } // if
                // Digits at even positions are high nibbles: after being added, the byte is
                // shifted left by 4 to make room. For "1F", 1 becomes 0x10, then F adds 15 to make
                // 0x1F and the position moves on.
                if (i % 2 == 0) {
                    buffer[position] <<= 4;
                } else
                    position++;
            }
        } //CharToByteArray

        /// <summary>
        /// After an optional prefix, the hex digits are folded in four bits at a time. More than
        /// eight digits shift the earliest ones out of the 32 bits, and "FFFFFFFF" gives -1 because
        /// the top bit lands in the sign.
        /// </summary>
        internal static int ParseHexInt32(char[] value, int index, int count) {
            // if there is a leading 0x, then skip it
            if ((count >= 2) && ((value[index] == lowerHexPrefix[0] && value[index + 1] == lowerHexPrefix[1]) || (value[index] == upperHexPrefix[0] && value[index + 1] == upperHexPrefix[1]))) {
                index += 2;
                count -= 2;
            } //if

            int result = 0;
            char c;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                if ((c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f')) {
                    result = (result << 4) + ((c & 15) + 9);
                } else if (c >= '0' && c <= '9') {
                    result = (result << 4) + (c & 15);
                } else {
                    throw ErrorFactory.InvalidCast();
                } // if
            }
            return result;
        } //ConvertCharToInt32

        /// <summary>
        /// Same fold as ParseHexInt32, cut to 16 bits after each digit. "FFFF" gives -1, and a
        /// fifth digit pushes out the first.
        /// </summary>
        internal static short ParseHexInt16(char[] value, int index, int count) {
            // if there is a leading 0x, then skip it
            if ((count >= 2) && ((value[index] == lowerHexPrefix[0] && value[index + 1] == lowerHexPrefix[1]) || (value[index] == upperHexPrefix[0] && value[index + 1] == upperHexPrefix[1]))) {
                index += 2;
                count -= 2;
            } //if

            short result = 0;
            char c;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                if ((c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f')) {
                    result = (short)((result << 4) + ((c & 15) + 9));
                } else if (c >= '0' && c <= '9') {
                    result = (short)((result << 4) + (c & 15));
                } else {
                    throw ErrorFactory.InvalidCast();
                } // if
            }
            return result;
        } //ConvertCharToInt16

        /// <summary>
        /// Reads fixed offsets and ignores count. It takes eight hex digits at 0 for the int, four
        /// at 9 and four at 14 for the two shorts, then 16 hex digits from 19 that ParseHexBytes
        /// turns into the 8 bytes the Guid constructor needs. The characters at offsets 8, 13 and
        /// 18 are skipped.
        /// </summary>
        internal static System.Guid ParseGuid(char[] value, int index, int count) {
            return new System.Guid(ParseHexInt32(value, index, 8), ParseHexInt16(value, index + 9, 4), ParseHexInt16(value, index + 14, 4), ParseHexBytes(value, index + 19, 16));
        }
        /// <summary>
        /// Accepts plain decimal digits only, with no sign. Each step is cast back to 16 bits, so
        /// values above 65535 wrap: "65536" gives 0.
        /// </summary>
        internal static System.UInt16 ParseUInt16(char[] value, int index, int count) {
            System.UInt16 result;
            char c;
            result = 0;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                // if data is out of range, throw an error
                if (c < '0' || c > '9') throw ErrorFactory.InvalidCast();
                result = (System.UInt16)(result * 10 + (c & 15));
            }
            return result;
        }  // ConvertCharToUShort

        /// <summary>
        /// Only '-' is recognised as a sign. The unsigned value is cast to Int16 before negation,
        /// so "-32768" comes out as -32768 through the wrap of 32768.
        /// </summary>
        internal static System.Int16 ParseInt16(char[] value, int index, int count) {
            if (value[index] == '-') {
                return (System.Int16)(-1 * (System.Int16)ParseUInt16(value, index + 1, count - 1));
            } //if
            return (System.Int16)ParseUInt16(value, index, count);

        }
        /// <summary>
        /// Unchecked uint arithmetic wraps values above 4294967295. A count of 0 yields 0.
        /// </summary>
        internal static System.UInt32 ParseUInt32(char[] value, int index, int count) {
            System.UInt32 result;
            char c;
            result = 0;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                // if data is out of range, throw an error
                if (c < '0' || c > '9') throw ErrorFactory.InvalidCast();
                result = (System.UInt32)(result * 10 + (c & 15));
            }
            return result;
        }  // ConvertCharToUInt


        /// <summary>
        /// Accepts a leading '-' or '+'. The unsigned value is cast to int before negation, so
        /// "-2147483648" reaches int.MinValue through the wrap of 2147483648. The sign test reads
        /// value[index] even when count is 0.
        /// </summary>
        internal static System.Int32 ParseInt32(char[] value, int index, int count) {
            // negative integer
            if (value[index] == '-') {
                return -(System.Int32)ParseUInt32(value, index + 1, count - 1);
            } else if (value[index] == '+') {
                return (System.Int32)ParseUInt32(value, index + 1, count - 1);
            } //if
            return (System.Int32)ParseUInt32(value, index, count);
        }  // ConvertCharIntToInt
        /// <summary>
        /// Accumulates into a ulong, so values above ulong.MaxValue wrap modulo 2^64.
        /// </summary>
        internal static System.UInt64 ParseUInt64(char[] value, int index, int count) {
            System.UInt64 result;
            char c;
            result = 0;
            for (int i = 0; i < count; i++) {
                c = value[index + i];
                // if data is out of range, throw an error
                if (c < '0' || c > '9') throw ErrorFactory.InvalidCast();
                result = result * 10 + (System.UInt64)(c & 15);
            }
            return result;
        }  // ConvertCharToULong
        /// <summary>
        /// Same sign rules as ParseInt32. ParseDouble passes it spans that can start with a sign.
        /// </summary>
        internal static System.Int64 ParseInt64(char[] value, int index, int count) {
            if (value[index] == '-') {
                return -(System.Int64)ParseUInt64(value, index + 1, count - 1);
            } else if (value[index] == '+') {
                return (System.Int64)ParseUInt64(value, index + 1, count - 1);
            } else return (System.Int64)ParseUInt64(value, index, count);
        }

        /// <summary>
        /// Significands for 10^-1 through 10^-350, indexed by the power. Each is paired with the
        /// binary exponent at the same index in negativePowersOfTenExponents, and entry k times
        /// 2^(exponent - 62) approximates 10^-k: 7378697629483820646 x 2^-66 is about 0.1.
        /// </summary>
        private static readonly long[] negativePowersOfTen = new long[] {0, // 10^0 = 1
            7378697629483820646L, // 10^-1
            5902958103587056517L, // 10^-2
            4722366482869645214L, // 10^-3
            7555786372591432342L, // 10^-4
            6044629098073145874L, // 10^-5
            4835703278458516699L, // 10^-6
            7737125245533626718L, // 10^-7
            6189700196426901374L, // 10^-8
            4951760157141521100L, // 10^-9
            7922816251426433759L, // 10^-10
            6338253001141147007L, // 10^-11
            5070602400912917606L, // 10^-12
            8112963841460668170L, // 10^-13
            6490371073168534536L, // 10^-14
            5192296858534827629L, // 10^-15
            8307674973655724206L, // 10^-16
            6646139978924579365L, // 10^-17
            5316911983139663492L, // 10^-18
            8507059173023461587L, // 10^-19
            6805647338418769269L, // 10^-20
            5444517870735015415L, // 10^-21
            8711228593176024665L, // 10^-22
            6968982874540819732L, // 10^-23
            5575186299632655785L, // 10^-24
            8920298079412249257L, // 10^-25
            7136238463529799405L, // 10^-26
            5708990770823839524L, // 10^-27
            9134385233318143239L, // 10^-28
            7307508186654514591L, // 10^-29
            5846006549323611673L, // 10^-30
            4676805239458889338L, // 10^-31
            7482888383134222941L, // 10^-32
            5986310706507378353L, // 10^-33
            4789048565205902682L, // 10^-34
            7662477704329444292L, // 10^-35
            6129982163463555433L, // 10^-36
            4903985730770844347L, // 10^-37
            7846377169233350955L, // 10^-38
            6277101735386680764L, // 10^-39
            5021681388309344611L, // 10^-40
            8034690221294951378L, // 10^-41
            6427752177035961102L, // 10^-42
            5142201741628768882L, // 10^-43
            8227522786606030211L, // 10^-44
            6582018229284824169L, // 10^-45
            5265614583427859335L, // 10^-46
            8424983333484574936L, // 10^-47
            6739986666787659949L, // 10^-48
            5391989333430127959L, // 10^-49
            8627182933488204734L, // 10^-50
            6901746346790563787L, // 10^-51
            5521397077432451030L, // 10^-52
            8834235323891921648L, // 10^-53
            7067388259113537318L, // 10^-54
            5653910607290829855L, // 10^-55
            9046256971665327767L, // 10^-56
            7237005577332262214L, // 10^-57
            5789604461865809771L, // 10^-58
            4631683569492647817L, // 10^-59
            7410693711188236507L, // 10^-60
            5928554968950589206L, // 10^-61
            4742843975160471365L, // 10^-62
            7588550360256754183L, // 10^-63
            6070840288205403347L, // 10^-64
            4856672230564322677L, // 10^-65
            7770675568902916284L, // 10^-66
            6216540455122333027L, // 10^-67
            4973232364097866422L, // 10^-68
            7957171782556586274L, // 10^-69
            6365737426045269020L, // 10^-70
            5092589940836215216L, // 10^-71
            8148143905337944345L, // 10^-72
            6518515124270355476L, // 10^-73
            5214812099416284381L, // 10^-74
            8343699359066055009L, // 10^-75
            6674959487252844007L, // 10^-76
            5339967589802275206L, // 10^-77
            8543948143683640330L, // 10^-78
            6835158514946912264L, // 10^-79
            5468126811957529811L, // 10^-80
            8749002899132047697L, // 10^-81
            6999202319305638158L, // 10^-82
            5599361855444510526L, // 10^-83
            8958978968711216842L, // 10^-84
            7167183174968973474L, // 10^-85
            5733746539975178779L, // 10^-86
            9173994463960286046L, // 10^-87
            7339195571168228837L, // 10^-88
            5871356456934583070L, // 10^-89
            4697085165547666456L, // 10^-90
            7515336264876266329L, // 10^-91
            6012269011901013063L, // 10^-92
            4809815209520810451L, // 10^-93
            7695704335233296721L, // 10^-94
            6156563468186637377L, // 10^-95
            4925250774549309902L, // 10^-96
            7880401239278895842L, // 10^-97
            6304320991423116674L, // 10^-98
            5043456793138493339L, // 10^-99
            8069530869021589343L, // 10^-100
            6455624695217271474L, // 10^-101
            5164499756173817179L, // 10^-102
            8263199609878107487L, // 10^-103
            6610559687902485990L, // 10^-104
            5288447750321988792L, // 10^-105
            8461516400515182067L, // 10^-106
            6769213120412145653L, // 10^-107
            5415370496329716523L, // 10^-108
            8664592794127546436L, // 10^-109
            6931674235302037149L, // 10^-110
            5545339388241629719L, // 10^-111
            8872543021186607551L, // 10^-112
            7098034416949286041L, // 10^-113
            5678427533559428832L, // 10^-114
            9085484053695086132L, // 10^-115
            7268387242956068905L, // 10^-116
            5814709794364855124L, // 10^-117
            4651767835491884100L, // 10^-118
            7442828536787014559L, // 10^-119
            5954262829429611647L, // 10^-120
            4763410263543689318L, // 10^-121
            7621456421669902909L, // 10^-122
            6097165137335922327L, // 10^-123
            4877732109868737862L, // 10^-124
            7804371375789980578L, // 10^-125
            6243497100631984463L, // 10^-126
            4994797680505587570L, // 10^-127
            7991676288808940112L, // 10^-128
            6393341031047152090L, // 10^-129
            5114672824837721672L, // 10^-130
            8183476519740354675L, // 10^-131
            6546781215792283740L, // 10^-132
            5237424972633826992L, // 10^-133
            8379879956214123187L, // 10^-134
            6703903964971298550L, // 10^-135
            5363123171977038840L, // 10^-136
            8580997075163262144L, // 10^-137
            6864797660130609715L, // 10^-138
            5491838128104487772L, // 10^-139
            8786941004967180435L, // 10^-140
            7029552803973744348L, // 10^-141
            5623642243178995479L, // 10^-142
            8997827589086392766L, // 10^-143
            7198262071269114212L, // 10^-144
            5758609657015291370L, // 10^-145
            9213775451224466192L, // 10^-146
            7371020360979572954L, // 10^-147
            5896816288783658363L, // 10^-148
            4717453031026926690L, // 10^-149
            7547924849643082704L, // 10^-150
            6038339879714466164L, // 10^-151
            4830671903771572931L, // 10^-152
            7729075046034516689L, // 10^-153
            6183260036827613352L, // 10^-154
            4946608029462090681L, // 10^-155
            7914572847139345090L, // 10^-156
            6331658277711476072L, // 10^-157
            5065326622169180858L, // 10^-158
            8104522595470689372L, // 10^-159
            6483618076376551498L, // 10^-160
            5186894461101241198L, // 10^-161
            8299031137761985917L, // 10^-162
            6639224910209588734L, // 10^-163
            5311379928167670987L, // 10^-164
            8498207885068273579L, // 10^-165
            6798566308054618863L, // 10^-166
            5438853046443695091L, // 10^-167
            8702164874309912145L, // 10^-168
            6961731899447929716L, // 10^-169
            5569385519558343773L, // 10^-170
            8911016831293350036L, // 10^-171
            7128813465034680029L, // 10^-172
            5703050772027744023L, // 10^-173
            9124881235244390437L, // 10^-174
            7299904988195512350L, // 10^-175
            5839923990556409880L, // 10^-176
            4671939192445127904L, // 10^-177
            7475102707912204646L, // 10^-178
            5980082166329763717L, // 10^-179
            4784065733063810974L, // 10^-180
            7654505172902097558L, // 10^-181
            6123604138321678046L, // 10^-182
            4898883310657342437L, // 10^-183
            7838213297051747899L, // 10^-184
            6270570637641398319L, // 10^-185
            5016456510113118655L, // 10^-186
            8026330416180989849L, // 10^-187
            6421064332944791879L, // 10^-188
            5136851466355833503L, // 10^-189
            8218962346169333605L, // 10^-190
            6575169876935466884L, // 10^-191
            5260135901548373507L, // 10^-192
            8416217442477397612L, // 10^-193
            6732973953981918089L, // 10^-194
            5386379163185534471L, // 10^-195
            8618206661096855154L, // 10^-196
            6894565328877484123L, // 10^-197
            5515652263101987299L, // 10^-198
            8825043620963179678L, // 10^-199
            7060034896770543742L, // 10^-200
            5648027917416434994L, // 10^-201
            9036844667866295990L, // 10^-202
            7229475734293036792L, // 10^-203
            5783580587434429434L, // 10^-204
            4626864469947543547L, // 10^-205
            7402983151916069675L, // 10^-206
            5922386521532855740L, // 10^-207
            4737909217226284592L, // 10^-208
            7580654747562055347L, // 10^-209
            6064523798049644278L, // 10^-210
            4851619038439715422L, // 10^-211
            7762590461503544676L, // 10^-212
            6210072369202835741L, // 10^-213
            4968057895362268592L, // 10^-214
            7948892632579629748L, // 10^-215
            6359114106063703798L, // 10^-216
            5087291284850963039L, // 10^-217
            8139666055761540862L, // 10^-218
            6511732844609232690L, // 10^-219
            5209386275687386152L, // 10^-220
            8335018041099817843L, // 10^-221
            6668014432879854274L, // 10^-222
            5334411546303883419L, // 10^-223
            8535058474086213471L, // 10^-224
            6828046779268970777L, // 10^-225
            5462437423415176621L, // 10^-226
            8739899877464282594L, // 10^-227
            6991919901971426075L, // 10^-228
            5593535921577140860L, // 10^-229
            8949657474523425376L, // 10^-230
            7159725979618740301L, // 10^-231
            5727780783694992241L, // 10^-232
            9164449253911987585L, // 10^-233
            7331559403129590068L, // 10^-234
            5865247522503672055L, // 10^-235
            4692198018002937644L, // 10^-236
            7507516828804700230L, // 10^-237
            6006013463043760184L, // 10^-238
            4804810770435008147L, // 10^-239
            7687697232696013035L, // 10^-240
            6150157786156810428L, // 10^-241
            4920126228925448343L, // 10^-242
            7872201966280717348L, // 10^-243
            6297761573024573879L, // 10^-244
            5038209258419659103L, // 10^-245
            8061134813471454565L, // 10^-246
            6448907850777163652L, // 10^-247
            5159126280621730921L, // 10^-248
            8254602048994769474L, // 10^-249
            6603681639195815579L, // 10^-250
            5282945311356652464L, // 10^-251
            8452712498170643942L, // 10^-252
            6762169998536515153L, // 10^-253
            5409735998829212123L, // 10^-254
            8655577598126739396L, // 10^-255
            6924462078501391517L, // 10^-256
            5539569662801113214L, // 10^-257
            8863311460481781142L, // 10^-258
            7090649168385424913L, // 10^-259
            5672519334708339931L, // 10^-260
            9076030935533343889L, // 10^-261
            7260824748426675111L, // 10^-262
            5808659798741340089L, // 10^-263
            4646927838993072071L, // 10^-264
            7435084542388915314L, // 10^-265
            5948067633911132251L, // 10^-266
            4758454107128905801L, // 10^-267
            7613526571406249282L, // 10^-268
            6090821257124999425L, // 10^-269
            4872657005699999540L, // 10^-270
            7796251209119999264L, // 10^-271
            6237000967295999411L, // 10^-272
            4989600773836799529L, // 10^-273
            7983361238138879247L, // 10^-274
            6386688990511103397L, // 10^-275
            5109351192408882718L, // 10^-276
            8174961907854212349L, // 10^-277
            6539969526283369879L, // 10^-278
            5231975621026695903L, // 10^-279
            8371160993642713445L, // 10^-280
            6696928794914170756L, // 10^-281
            5357543035931336605L, // 10^-282
            8572068857490138568L, // 10^-283
            6857655085992110854L, // 10^-284
            5486124068793688683L, // 10^-285
            8777798510069901893L, // 10^-286
            7022238808055921515L, // 10^-287
            5617791046444737212L, // 10^-288
            8988465674311579539L, // 10^-289
            7190772539449263631L, // 10^-290
            5752618031559410905L, // 10^-291
            9204188850495057448L, // 10^-292
            7363351080396045958L, // 10^-293
            5890680864316836766L, // 10^-294
            4712544691453469413L, // 10^-295
            7540071506325551061L, // 10^-296
            6032057205060440849L, // 10^-297
            4825645764048352679L, // 10^-298
            7721033222477364287L, // 10^-299
            6176826577981891429L, // 10^-300
            4941461262385513143L, // 10^-301
            7906338019816821029L, // 10^-302
            6325070415853456824L, // 10^-303
            5060056332682765459L, // 10^-304
            8096090132292424734L, // 10^-305
            6476872105833939787L, // 10^-306
            5181497684667151830L, // 10^-307
            8290396295467442928L, // 10^-308
            6632317036373954342L, // 10^-309
            5305853629099163474L, // 10^-310
            8489365806558661558L, // 10^-311
            6791492645246929246L, // 10^-312
            5433194116197543397L, // 10^-313
            8693110585916069435L, // 10^-314
            6954488468732855548L, // 10^-315
            5563590774986284439L, // 10^-316
            8901745239978055102L, // 10^-317
            7121396191982444081L, // 10^-318
            5697116953585955265L, // 10^-319
            9115387125737528424L, // 10^-320
            7292309700590022739L, // 10^-321
            5833847760472018192L, // 10^-322
            4667078208377614553L, // 10^-323
            7467325133404183285L, // 10^-324
            5973860106723346628L, // 10^-325
            4779088085378677303L, // 10^-326
            7646540936605883684L, // 10^-327
            6117232749284706947L, // 10^-328
            4893786199427765558L, // 10^-329
            7830057919084424892L, // 10^-330
            6264046335267539914L, // 10^-331
            5011237068214031931L, // 10^-332
            8017979309142451090L, // 10^-333
            6414383447313960872L, // 10^-334
            5131506757851168697L, // 10^-335
            8210410812561869916L, // 10^-336
            6568328650049495933L, // 10^-337
            5254662920039596746L, // 10^-338
            8407460672063354794L, // 10^-339
            6725968537650683835L, // 10^-340
            5380774830120547068L, // 10^-341
            8609239728192875309L, // 10^-342
            6887391782554300247L, // 10^-343
            5509913426043440198L, // 10^-344
            8815861481669504316L, // 10^-345
            7052689185335603453L, // 10^-346
            5642151348268482763L, // 10^-347
            9027442157229572420L, // 10^-348
            7221953725783657936L, // 10^-349
            5777562980626926349L // 10^-350
        };
        /// <summary>
        /// Binary exponents for the matching entries of negativePowersOfTen. They fall by 3 or 4
        /// per step, because 10 lies between 2^3 and 2^4.
        /// </summary>
        private static readonly long[] negativePowersOfTenExponents = new long[] {0, // 10^0  has binary exponent  0
            -4, // 10^-1
            -7, // 10^-2
            -10, // 10^-3
            -14, // 10^-4
            -17, // 10^-5
            -20, // 10^-6
            -24, // 10^-7
            -27, // 10^-8
            -30, // 10^-9
            -34, // 10^-10
            -37, // 10^-11
            -40, // 10^-12
            -44, // 10^-13
            -47, // 10^-14
            -50, // 10^-15
            -54, // 10^-16
            -57, // 10^-17
            -60, // 10^-18
            -64, // 10^-19
            -67, // 10^-20
            -70, // 10^-21
            -74, // 10^-22
            -77, // 10^-23
            -80, // 10^-24
            -84, // 10^-25
            -87, // 10^-26
            -90, // 10^-27
            -94, // 10^-28
            -97, // 10^-29
            -100, // 10^-30
            -103, // 10^-31
            -107, // 10^-32
            -110, // 10^-33
            -113, // 10^-34
            -117, // 10^-35
            -120, // 10^-36
            -123, // 10^-37
            -127, // 10^-38
            -130, // 10^-39
            -133, // 10^-40
            -137, // 10^-41
            -140, // 10^-42
            -143, // 10^-43
            -147, // 10^-44
            -150, // 10^-45
            -153, // 10^-46
            -157, // 10^-47
            -160, // 10^-48
            -163, // 10^-49
            -167, // 10^-50
            -170, // 10^-51
            -173, // 10^-52
            -177, // 10^-53
            -180, // 10^-54
            -183, // 10^-55
            -187, // 10^-56
            -190, // 10^-57
            -193, // 10^-58
            -196, // 10^-59
            -200, // 10^-60
            -203, // 10^-61
            -206, // 10^-62
            -210, // 10^-63
            -213, // 10^-64
            -216, // 10^-65
            -220, // 10^-66
            -223, // 10^-67
            -226, // 10^-68
            -230, // 10^-69
            -233, // 10^-70
            -236, // 10^-71
            -240, // 10^-72
            -243, // 10^-73
            -246, // 10^-74
            -250, // 10^-75
            -253, // 10^-76
            -256, // 10^-77
            -260, // 10^-78
            -263, // 10^-79
            -266, // 10^-80
            -270, // 10^-81
            -273, // 10^-82
            -276, // 10^-83
            -280, // 10^-84
            -283, // 10^-85
            -286, // 10^-86
            -290, // 10^-87
            -293, // 10^-88
            -296, // 10^-89
            -299, // 10^-90
            -303, // 10^-91
            -306, // 10^-92
            -309, // 10^-93
            -313, // 10^-94
            -316, // 10^-95
            -319, // 10^-96
            -323, // 10^-97
            -326, // 10^-98
            -329, // 10^-99
            -333, // 10^-100
            -336, // 10^-101
            -339, // 10^-102
            -343, // 10^-103
            -346, // 10^-104
            -349, // 10^-105
            -353, // 10^-106
            -356, // 10^-107
            -359, // 10^-108
            -363, // 10^-109
            -366, // 10^-110
            -369, // 10^-111
            -373, // 10^-112
            -376, // 10^-113
            -379, // 10^-114
            -383, // 10^-115
            -386, // 10^-116
            -389, // 10^-117
            -392, // 10^-118
            -396, // 10^-119
            -399, // 10^-120
            -402, // 10^-121
            -406, // 10^-122
            -409, // 10^-123
            -412, // 10^-124
            -416, // 10^-125
            -419, // 10^-126
            -422, // 10^-127
            -426, // 10^-128
            -429, // 10^-129
            -432, // 10^-130
            -436, // 10^-131
            -439, // 10^-132
            -442, // 10^-133
            -446, // 10^-134
            -449, // 10^-135
            -452, // 10^-136
            -456, // 10^-137
            -459, // 10^-138
            -462, // 10^-139
            -466, // 10^-140
            -469, // 10^-141
            -472, // 10^-142
            -476, // 10^-143
            -479, // 10^-144
            -482, // 10^-145
            -486, // 10^-146
            -489, // 10^-147
            -492, // 10^-148
            -495, // 10^-149
            -499, // 10^-150
            -502, // 10^-151
            -505, // 10^-152
            -509, // 10^-153
            -512, // 10^-154
            -515, // 10^-155
            -519, // 10^-156
            -522, // 10^-157
            -525, // 10^-158
            -529, // 10^-159
            -532, // 10^-160
            -535, // 10^-161
            -539, // 10^-162
            -542, // 10^-163
            -545, // 10^-164
            -549, // 10^-165
            -552, // 10^-166
            -555, // 10^-167
            -559, // 10^-168
            -562, // 10^-169
            -565, // 10^-170
            -569, // 10^-171
            -572, // 10^-172
            -575, // 10^-173
            -579, // 10^-174
            -582, // 10^-175
            -585, // 10^-176
            -588, // 10^-177
            -592, // 10^-178
            -595, // 10^-179
            -598, // 10^-180
            -602, // 10^-181
            -605, // 10^-182
            -608, // 10^-183
            -612, // 10^-184
            -615, // 10^-185
            -618, // 10^-186
            -622, // 10^-187
            -625, // 10^-188
            -628, // 10^-189
            -632, // 10^-190
            -635, // 10^-191
            -638, // 10^-192
            -642, // 10^-193
            -645, // 10^-194
            -648, // 10^-195
            -652, // 10^-196
            -655, // 10^-197
            -658, // 10^-198
            -662, // 10^-199
            -665, // 10^-200
            -668, // 10^-201
            -672, // 10^-202
            -675, // 10^-203
            -678, // 10^-204
            -681, // 10^-205
            -685, // 10^-206
            -688, // 10^-207
            -691, // 10^-208
            -695, // 10^-209
            -698, // 10^-210
            -701, // 10^-211
            -705, // 10^-212
            -708, // 10^-213
            -711, // 10^-214
            -715, // 10^-215
            -718, // 10^-216
            -721, // 10^-217
            -725, // 10^-218
            -728, // 10^-219
            -731, // 10^-220
            -735, // 10^-221
            -738, // 10^-222
            -741, // 10^-223
            -745, // 10^-224
            -748, // 10^-225
            -751, // 10^-226
            -755, // 10^-227
            -758, // 10^-228
            -761, // 10^-229
            -765, // 10^-230
            -768, // 10^-231
            -771, // 10^-232
            -775, // 10^-233
            -778, // 10^-234
            -781, // 10^-235
            -784, // 10^-236
            -788, // 10^-237
            -791, // 10^-238
            -794, // 10^-239
            -798, // 10^-240
            -801, // 10^-241
            -804, // 10^-242
            -808, // 10^-243
            -811, // 10^-244
            -814, // 10^-245
            -818, // 10^-246
            -821, // 10^-247
            -824, // 10^-248
            -828, // 10^-249
            -831, // 10^-250
            -834, // 10^-251
            -838, // 10^-252
            -841, // 10^-253
            -844, // 10^-254
            -848, // 10^-255
            -851, // 10^-256
            -854, // 10^-257
            -858, // 10^-258
            -861, // 10^-259
            -864, // 10^-260
            -868, // 10^-261
            -871, // 10^-262
            -874, // 10^-263
            -877, // 10^-264
            -881, // 10^-265
            -884, // 10^-266
            -887, // 10^-267
            -891, // 10^-268
            -894, // 10^-269
            -897, // 10^-270
            -901, // 10^-271
            -904, // 10^-272
            -907, // 10^-273
            -911, // 10^-274
            -914, // 10^-275
            -917, // 10^-276
            -921, // 10^-277
            -924, // 10^-278
            -927, // 10^-279
            -931, // 10^-280
            -934, // 10^-281
            -937, // 10^-282
            -941, // 10^-283
            -944, // 10^-284
            -947, // 10^-285
            -951, // 10^-286
            -954, // 10^-287
            -957, // 10^-288
            -961, // 10^-289
            -964, // 10^-290
            -967, // 10^-291
            -971, // 10^-292
            -974, // 10^-293
            -977, // 10^-294
            -980, // 10^-295
            -984, // 10^-296
            -987, // 10^-297
            -990, // 10^-298
            -994, // 10^-299
            -997, // 10^-300
            -1000, // 10^-301
            -1004, // 10^-302
            -1007, // 10^-303
            -1010, // 10^-304
            -1014, // 10^-305
            -1017, // 10^-306
            -1020, // 10^-307
            -1024, // 10^-308
            -1027, // 10^-309
            -1030, // 10^-310
            -1034, // 10^-311
            -1037, // 10^-312
            -1040, // 10^-313
            -1044, // 10^-314
            -1047, // 10^-315
            -1050, // 10^-316
            -1054, // 10^-317
            -1057, // 10^-318
            -1060, // 10^-319
            -1064, // 10^-320
            -1067, // 10^-321
            -1070, // 10^-322
            -1073, // 10^-323
            -1077, // 10^-324
            -1080, // 10^-325
            -1083, // 10^-326
            -1087, // 10^-327
            -1090, // 10^-328
            -1093, // 10^-329
            -1097, // 10^-330
            -1100, // 10^-331
            -1103, // 10^-332
            -1107, // 10^-333
            -1110, // 10^-334
            -1113, // 10^-335
            -1117, // 10^-336
            -1120, // 10^-337
            -1123, // 10^-338
            -1127, // 10^-339
            -1130, // 10^-340
            -1133, // 10^-341
            -1137, // 10^-342
            -1140, // 10^-343
            -1143, // 10^-344
            -1147, // 10^-345
            -1150, // 10^-346
            -1153, // 10^-347
            -1157, // 10^-348
            -1160, // 10^-349
            -1163 // 10^-350
        };
        /// <summary>
        /// The positive powers of two.
        /// </summary>
        private static readonly long[] powersOfTwo = new long[] {1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096,
            8192, 16384, 32768, 65536, 131072, 262144, 524288, 1048576,
            2097152, 4194304, 8388608, 16777216, 33554432, 67108864,
            134217728, 268435456, 536870912, 1073741824, 2147483648L,
            4294967296L, 8589934592L, 17179869184L, 34359738368L,
            68719476736L, 137438953472L, 274877906944L, 549755813888L,
            1099511627776L, 2199023255552L, 4398046511104L,
            8796093022208L, 17592186044416L, 35184372088832L,
            70368744177664L, 140737488355328L, 281474976710656L,
            562949953421312L, 1125899906842624L, 2251799813685248L,
            4503599627370496L, 9007199254740992L, 18014398509481984L,
            36028797018963968L, 72057594037927936L, 144115188075855872L,
            288230376151711744L, 576460752303423488L,
            1152921504606846976L, 2305843009213693952L,
            4611686018427387904L
        };
        /// <summary>
        /// The positive powers of ten.
        /// </summary>
        private static readonly long[] powersOfTen = new long[] {1L, 10L, 100L, 1000L, 10000L, 100000L, 1000000L, 10000000L,
            100000000L, 1000000000L, 10000000000L, 100000000000L, 1000000000000L,
            10000000000000L, 100000000000000L, 1000000000000000L,
            10000000000000000L, 100000000000000000L, 1000000000000000000L,
            5000000000000000000L, 6250000000000000000L, 7812500000000000000L,
            4882812500000000000L, 6103515625000000000L, 7629394531250000000L, 4768371582031250000L,
            5960464477539062500L, 7450580596923828125L, 4656612873077392578L, 5820766091346740722L,
            7275957614183425903L, 9094947017729282379L, 5684341886080801486L, 7105427357601001858L,
            8881784197001252323L, 5551115123125782702L, 6938893903907228377L, 8673617379884035472L,
            5421010862427522170L, 6776263578034402712L, 8470329472543003390L, 5293955920339377119L,
            6617444900424221398L, 8271806125530276748L, 5169878828456422967L, 6462348535570528709L,
            8077935669463160887L, 5048709793414475554L, 6310887241768094443L, 7888609052210118054L,
            4930380657631323783L, 6162975822039154729L, 7703719777548943412L, 4814824860968089632L,
            6018531076210112040L, 7523163845262640050L, 4701977403289150031L, 5877471754111437539L,
            7346839692639296924L, 9183549615799121156L, 5739718509874450722L, 7174648137343063403L,
            8968310171678829253L, 5605193857299268283L, 7006492321624085354L, 8758115402030106693L,
            5473822126268816683L, 6842277657836020854L, 8552847072295026067L, 5345529420184391292L,
            6681911775230489115L, 8352389719038111394L, 5220243574398819621L, 6525304467998524526L,
            8156630584998155658L, 5097894115623847286L, 6372367644529809108L, 7965459555662261385L,
            4978412222288913365L, 6223015277861141707L, 7778769097326427133L, 4861730685829016958L,
            6077163357286271198L, 7596454196607838997L, 4747783872879899373L, 5934729841099874217L,
            7418412301374842771L, 4636507688359276732L, 5795634610449095915L, 7244543263061369894L,
            9055679078826712367L, 5659799424266695229L, 7074749280333369037L, 8843436600416711296L,
            5527147875260444560L, 6908934844075555700L, 8636168555094444625L, 5397605346934027890L,
            6747006683667534863L, 8433758354584418579L, 5271098971615261612L, 6588873714519077015L,
            8236092143148846269L, 5147557589468028918L, 6434446986835036147L, 8043058733543795184L,
            5026911708464871990L, 6283639635581089987L, 7854549544476362484L, 4909093465297726553L,
            6136366831622158191L, 7670458539527697739L, 4794036587204811087L, 5992545734006013858L,
            7490682167507517323L, 4681676354692198327L, 5852095443365247908L, 7315119304206559886L,
            9143899130258199857L, 5714936956411374911L, 7143671195514218638L, 8929588994392773298L,
            5580993121495483311L, 6976241401869354139L, 8720301752336692674L, 5450188595210432921L,
            6812735744013041151L, 8515919680016301439L, 5322449800010188399L, 6653062250012735499L,
            8316327812515919374L, 5197704882822449609L, 6497131103528062011L, 8121413879410077514L,
            5075883674631298446L, 6344854593289123058L, 7931068241611403822L, 4956917651007127389L,
            6196147063758909236L, 7745183829698636545L, 4840739893561647841L, 6050924866952059801L,
            7563656083690074751L, 4727285052306296719L, 5909106315382870899L, 7386382894228588624L,
            4616489308892867890L, 5770611636116084862L, 7213264545145106078L, 9016580681431382598L,
            5635362925894614123L, 7044203657368267654L, 8805254571710334568L, 5503284107318959105L,
            6879105134148698881L, 8598881417685873602L, 5374300886053671001L, 6717876107567088751L,
            8397345134458860939L, 5248340709036788087L, 6560425886295985109L, 8200532357869981386L,
            5125332723668738366L, 6406665904585922958L, 8008332380732403697L, 5005207737957752311L,
            6256509672447190388L, 7820637090558987986L, 4887898181599367491L, 6109872726999209364L,
            7637340908749011705L, 4773338067968132315L, 5966672584960165394L, 7458340731200206743L,
            4661462957000129214L, 5826828696250161518L, 7283535870312701897L, 9104419837890877372L,
            5690262398681798357L, 7112827998352247947L, 8891034997940309933L, 5556896873712693708L,
            6946121092140867135L, 8682651365176083919L, 5426657103235052449L, 6783321379043815562L,
            8479151723804769452L, 5299469827377980908L, 6624337284222476135L, 8280421605278095168L,
            5175263503298809480L, 6469079379123511850L, 8086349223904389813L, 5053968264940243633L,
            6317460331175304541L, 7896825413969130677L, 4935515883730706673L, 6169394854663383341L,
            7711743568329229176L, 4819839730205768235L, 6024799662757210294L, 7530999578446512867L,
            4706874736529070542L, 5883593420661338178L, 7354491775826672722L, 9193114719783340903L,
            5745696699864588064L, 7182120874830735080L, 8977651093538418850L, 5611031933461511781L,
            7013789916826889727L, 8767237396033612159L, 5479523372521007599L, 6849404215651259499L,
            8561755269564074374L, 5351097043477546483L, 6688871304346933104L, 8361089130433666380L,
            5225680706521041488L, 6532100883151301860L, 8165126103939127325L, 5103203814961954578L,
            6379004768702443222L, 7973755960878054028L, 4983597475548783767L, 6229496844435979709L,
            7786871055544974637L, 4866794409715609148L, 6083493012144511435L, 7604366265180639294L,
            4752728915737899558L, 5940911144672374448L, 7426138930840468060L, 4641336831775292537L,
            5801671039719115672L, 7252088799648894590L, 9065110999561118238L, 5665694374725698898L,
            7082117968407123623L, 8852647460508904529L, 5532904662818065330L, 6916130828522581663L,
            8645163535653227079L, 5403227209783266924L, 6754034012229083655L, 8442542515286354569L,
            5276589072053971606L, 6595736340067464507L, 8244670425084330634L, 5152919015677706646L,
            6441148769597133308L, 8051435961996416635L, 5032147476247760397L, 6290184345309700496L,
            7862730431637125620L, 4914206519773203512L, 6142758149716504390L, 7678447687145630488L,
            4799029804466019055L, 5998787255582523819L, 7498484069478154774L, 4686552543423846733L,
            5858190679279808417L, 7322738349099760521L, 9153422936374700651L, 5720889335234187907L,
            7151111669042734884L, 8938889586303418605L, 5586805991439636628L, 6983507489299545785L,
            8729384361624432231L, 5455865226015270144L, 6819831532519087681L, 8524789415648859601L,
            5327993384780537250L, 6659991730975671563L, 8324989663719589454L, 5203118539824743409L,
            6503898174780929261L, 8129872718476161576L, 5081170449047600985L, 6351463061309501231L,
            7939328826636876539L, 4962080516648047837L, 6202600645810059796L, 7753250807262574745L,
            4845781754539109216L, 6057227193173886520L, 7571533991467358150L, 4732208744667098843L,
            5915260930833873554L, 7394076163542341943L, 4621297602213963714L, 5776622002767454643L,
            7220777503459318304L, 9025971879324147880L, 5641232424577592425L, 7051540530721990531L,
            8814425663402488164L, 5509016039626555102L, 6886270049533193878L, 8607837561916492348L,
            5379898476197807717L, 6724873095247259646L, 8406091369059074558L, 5253807105661921599L,
            6567258882077401998L, 8209073602596752498L, 5130671001622970311L // 10^308
        };
        /// <summary>
        /// The binary exponent for the corresponding power of ten in powersOfTen.
        /// </summary>
        private static readonly long[] powersOfTenExponents = new long[] {0, // 10^0 has binary exponent 0
            0, // 10^1
            0, // 10^2
            0, // 10^3
            0, // 10^4
            0, // 10^5
            0, // 10^6
            0, // 10^7
            0, // 10^8
            0, // 10^9
            0, // 10^10
            0, // 10^11
            0, // 10^12
            0, // 10^13
            0, // 10^14
            0, // 10^15
            0, // 10^16
            0, // 10^17
            0, // 10^18
            1, // 10^19
            4, // 10^20
            7, // 10^21
            11, // 10^22
            14, // 10^23
            17, // 10^24
            21, // 10^25
            24, // 10^26
            27, // 10^27
            31, // 10^28
            34, // 10^29
            37, // 10^30
            40, // 10^31
            44, // 10^32
            47, // 10^33
            50, // 10^34
            54, // 10^35
            57, // 10^36
            60, // 10^37
            64, // 10^38
            67, // 10^39
            70, // 10^40
            74, // 10^41
            77, // 10^42
            80, // 10^43
            84, // 10^44
            87, // 10^45
            90, // 10^46
            94, // 10^47
            97, // 10^48
            100, // 10^49
            104, // 10^50
            107, // 10^51
            110, // 10^52
            114, // 10^53
            117, // 10^54
            120, // 10^55
            124, // 10^56
            127, // 10^57
            130, // 10^58
            133, // 10^59
            137, // 10^60
            140, // 10^61
            143, // 10^62
            147, // 10^63
            150, // 10^64
            153, // 10^65
            157, // 10^66
            160, // 10^67
            163, // 10^68
            167, // 10^69
            170, // 10^70
            173, // 10^71
            177, // 10^72
            180, // 10^73
            183, // 10^74
            187, // 10^75
            190, // 10^76
            193, // 10^77
            197, // 10^78
            200, // 10^79
            203, // 10^80
            207, // 10^81
            210, // 10^82
            213, // 10^83
            217, // 10^84
            220, // 10^85
            223, // 10^86
            227, // 10^87
            230, // 10^88
            233, // 10^89
            236, // 10^90
            240, // 10^91
            243, // 10^92
            246, // 10^93
            250, // 10^94
            253, // 10^95
            256, // 10^96
            260, // 10^97
            263, // 10^98
            266, // 10^99
            270, // 10^100
            273, // 10^101
            276, // 10^102
            280, // 10^103
            283, // 10^104
            286, // 10^105
            290, // 10^106
            293, // 10^107
            296, // 10^108
            300, // 10^109
            303, // 10^110
            306, // 10^111
            310, // 10^112
            313, // 10^113
            316, // 10^114
            320, // 10^115
            323, // 10^116
            326, // 10^117
            329, // 10^118
            333, // 10^119
            336, // 10^120
            339, // 10^121
            343, // 10^122
            346, // 10^123
            349, // 10^124
            353, // 10^125
            356, // 10^126
            359, // 10^127
            363, // 10^128
            366, // 10^129
            369, // 10^130
            373, // 10^131
            376, // 10^132
            379, // 10^133
            383, // 10^134
            386, // 10^135
            389, // 10^136
            393, // 10^137
            396, // 10^138
            399, // 10^139
            403, // 10^140
            406, // 10^141
            409, // 10^142
            413, // 10^143
            416, // 10^144
            419, // 10^145
            423, // 10^146
            426, // 10^147
            429, // 10^148
            432, // 10^149
            436, // 10^150
            439, // 10^151
            442, // 10^152
            446, // 10^153
            449, // 10^154
            452, // 10^155
            456, // 10^156
            459, // 10^157
            462, // 10^158
            466, // 10^159
            469, // 10^160
            472, // 10^161
            476, // 10^162
            479, // 10^163
            482, // 10^164
            486, // 10^165
            489, // 10^166
            492, // 10^167
            496, // 10^168
            499, // 10^169
            502, // 10^170
            506, // 10^171
            509, // 10^172
            512, // 10^173
            516, // 10^174
            519, // 10^175
            522, // 10^176
            525, // 10^177
            529, // 10^178
            532, // 10^179
            535, // 10^180
            539, // 10^181
            542, // 10^182
            545, // 10^183
            549, // 10^184
            552, // 10^185
            555, // 10^186
            559, // 10^187
            562, // 10^188
            565, // 10^189
            569, // 10^190
            572, // 10^191
            575, // 10^192
            579, // 10^193
            582, // 10^194
            585, // 10^195
            589, // 10^196
            592, // 10^197
            595, // 10^198
            599, // 10^199
            602, // 10^200
            605, // 10^201
            609, // 10^202
            612, // 10^203
            615, // 10^204
            618, // 10^205
            622, // 10^206
            625, // 10^207
            628, // 10^208
            632, // 10^209
            635, // 10^210
            638, // 10^211
            642, // 10^212
            645, // 10^213
            648, // 10^214
            652, // 10^215
            655, // 10^216
            658, // 10^217
            662, // 10^218
            665, // 10^219
            668, // 10^220
            672, // 10^221
            675, // 10^222
            678, // 10^223
            682, // 10^224
            685, // 10^225
            688, // 10^226
            692, // 10^227
            695, // 10^228
            698, // 10^229
            702, // 10^230
            705, // 10^231
            708, // 10^232
            712, // 10^233
            715, // 10^234
            718, // 10^235
            721, // 10^236
            725, // 10^237
            728, // 10^238
            731, // 10^239
            735, // 10^240
            738, // 10^241
            741, // 10^242
            745, // 10^243
            748, // 10^244
            751, // 10^245
            755, // 10^246
            758, // 10^247
            761, // 10^248
            765, // 10^249
            768, // 10^250
            771, // 10^251
            775, // 10^252
            778, // 10^253
            781, // 10^254
            785, // 10^255
            788, // 10^256
            791, // 10^257
            795, // 10^258
            798, // 10^259
            801, // 10^260
            805, // 10^261
            808, // 10^262
            811, // 10^263
            814, // 10^264
            818, // 10^265
            821, // 10^266
            824, // 10^267
            828, // 10^268
            831, // 10^269
            834, // 10^270
            838, // 10^271
            841, // 10^272
            844, // 10^273
            848, // 10^274
            851, // 10^275
            854, // 10^276
            858, // 10^277
            861, // 10^278
            864, // 10^279
            868, // 10^280
            871, // 10^281
            874, // 10^282
            878, // 10^283
            881, // 10^284
            884, // 10^285
            888, // 10^286
            891, // 10^287
            894, // 10^288
            898, // 10^289
            901, // 10^290
            904, // 10^291
            908, // 10^292
            911, // 10^293
            914, // 10^294
            917, // 10^295
            921, // 10^296
            924, // 10^297
            927, // 10^298
            931, // 10^299
            934, // 10^300
            937, // 10^301
            941, // 10^302
            944, // 10^303
            947, // 10^304
            951, // 10^305
            954, // 10^306
            957, // 10^307
            961 // 10^308
        };
        /// <summary>
        /// The small positive powers of ten.
        /// </summary>
        private static readonly long[] decimalScales = new long[] {1L, 10L, 100L, 1000L, 10000L, 100000L, 1000000L, 10000000L, 100000000L,
            1000000000L, 10000000000L, 100000000000L, 1000000000000L, 10000000000000L, 100000000000000L,
            1000000000000000L, 10000000000000000L, 100000000000000000L, 1000000000000000000L};
        /// <summary>
        /// Returns Double value from characters.
        /// </summary>
        private static double ScaleByNegativePowerOfTen(long mantissa, int power) {

            // Multiplies the mantissa by the table significand for 10^-power as a full 128-bit
            // unsigned product in high and low, normalises it to a 53-bit significand and writes
            // the IEEE 754 bit pattern. A separate path handles results too small for a normal
            // exponent.
            long high, low;
            long factor = negativePowersOfTen[power];
            long binaryExponent = negativePowersOfTenExponents[power];
            // Long multiplication on 32-bit halves: lo x lo goes to low, hi x hi goes to high, and
            // each cross product is split, with its upper half added to high and its lower half
            // shifted into low. The lo x lo product can exceed 2^63, so low holds an unsigned
            // value in a signed long.
            low = (mantissa & 4294967295L) * (factor & 4294967295L);
            // The mantissa and the table entries are non-negative longs, so each upper half is
            // below 2^31 and hi x hi stays below 2^62.
            high = ((mantissa >> 32) & 4294967295L) * ((factor >> 32) & 4294967295L);
            long partial;
            partial = ((mantissa >> 32) & 4294967295L) * (factor & 4294967295L);
            high += (partial >> 32) & 4294967295L;
            long shifted;
            shifted = partial << 32;
            // Unsigned carry detection when adding shifted into low. With both top bits set a
            // carry always occurs; with exactly one set, a carry occurred if the sum's top bit is
            // clear. Missing the carry would leave the product short by 2^64.
            if (low < 0) {
                low += shifted;
                if (shifted < 0) {
                    high++;
                } else if (low >= 0) {
                    high++;
                } //if
            } else {
                low += shifted;
                if ((shifted < 0) && (low >= 0)) {
                    high++;
                } //if
            } //if

            // The second cross product is added into high and low the same way.
            partial = (mantissa & 4294967295L) * ((factor >> 32) & 4294967295L);
            high += (partial >> 32) & 4294967295L;
            shifted = partial << 32;
            if (low < 0) {
                low += shifted;
                if (shifted < 0) {
                    high++;
                } else if (low >= 0) {
                    high++;
                } //if
            } else {
                low += shifted;
                if ((shifted < 0) && (low >= 0)) {
                    high++;
                } //if
            } //if
            int shift;
            // The product fits in 64 bits, so low moves into high and the exponent later loses 64.
            // A low with its top bit set is first halved, with the exponent raised by one, so the
            // binary search sees a non-negative value.
            if (high == 0) {
                if (low >= 0) {
                    high = low;
                } else {
                    high = (low >> 1) & 9223372036854775807L;
                    ++binaryExponent;
                } //if
                int middle;
                int lower = 0;
                // Binary search over powersOfTwo, which holds 2^0 to 2^62. upper ends at the index
                // of the highest set bit, for example 1 when high = 3.
                int upper = powersOfTwo.Length - 1;
                do {
                    middle = (lower + upper) / 2;
                    if (high < powersOfTwo[middle])
                        upper = middle - 1;
                    else
                        lower = middle + 1;
                } while (lower <= upper);
                // Shifts so that the top bit lands at bit 52, giving a 53-bit significand. A left
                // shift lowers the binary exponent by the same amount.
                if (upper < 52) {
                    shift = 52 - upper;
                    high <<= shift;
                    binaryExponent -= shift + 64;
                } else {
                    // The top bit is above 52: shift right and keep the dropped bits at the top of
                    // low, where the rounding step reads their highest bit.
                    shift = upper - 52;
                    low = high << (64 - shift);
                    high >>= shift;
                    binaryExponent += shift - 64;
                } //if
            } else if ((high < 4503599627370496L) || (high >= 9007199254740992L)) {
                int middle;
                int lower = 0;
                int upper = powersOfTwo.Length - 1;
                do {
                    middle = (lower + upper) / 2;
                    if (high < powersOfTwo[middle])
                        upper = middle - 1;
                    else
                        lower = middle + 1;
                } while (lower <= upper);
                if (upper < 52) {
                    shift = 52 - upper;
                    if (low >= 0) {
                        // The left shift fills high's low bits from the top of low. When low's top
                        // bit is set, an arithmetic shift would copy sign bits, so low is first
                        // shifted right by one with the sign cleared and then by 63 - shift.
                        high = (high << shift) | ((low >> (64 - shift)) & 9223372036854775807L);
                    } else {
                        high = (high << shift) | (((low >> 1) & 9223372036854775807L) >> (63 - shift));
                    } //if
                    low <<= shift;
                    binaryExponent -= shift;
                } else {
                    shift = upper - 52;
                    low = high << (64 - shift);
                    high >>= shift;
                    binaryExponent += shift;
                } //if
            } //if
            // Keeps the 52 fraction bits and ORs in a fixed exponent pattern. A set top bit in low
            // means the discarded part is at least one half, so the significand is rounded up by
            // one.
            partial = (high & 4503599627370495L) | 4841369599423283200L;
            if (low < 0) {
                partial++;
            } //if
            // Adds the table exponent plus 2 into the field above bit 52. A negative sum or an
            // exponent field of zero means the value is below the normal double range.
            shifted = partial + ((binaryExponent + 2L) << 52);
            if ((((shifted < 0) || ((shifted & 9218868437227405312L) == 0))))
            {
                // Subnormal path: the true exponent is rebuilt from the stored field and turned
                // into a right shift of the 53-bit significand. Shifts above 52 leave nothing, and
                // 0 is returned.
                binaryExponent = binaryExponent + 2L + (((partial & 9218868437227405312L) >> 52));
                shifted = high;

                if (binaryExponent <= 0L)
                    shift = (Int32) (( - binaryExponent));
                else
                    shift = 0;
                if (shift > 52)
                    return 0d;
                else if (shift > 0)
                    shifted >>= shift;
                // One more bit is dropped with rounding: when the lowest remaining bit is set, the
                // halved value is rounded up by one.
                if ((shifted & 1L) == 0L)
                    shifted >>= 1;
                else
                    shifted = (shifted >> 1) + 1L;
            } //if
            // The 64-bit pattern is handed to NumericBits and read back as a double through
            // FloatValue.
            NumericBits bits = new NumericBits();
            bits.IntegerValue = shifted;
            return bits.FloatValue;
        }

        /// <summary>
        /// Returns Double value from characters.
        /// </summary>
        private static double ScaleByPowerOfTen(long mantissa, int power) {
            // Same 128-bit multiply and normalisation as ScaleByNegativePowerOfTen, but using
            // powersOfTen and powersOfTenExponents. Up to 10^18 the entries are exact with
            // exponent 0; above that they are significands, as in 10^20 = 6250000000000000000 x
            // 2^4. Results here can exceed the double range instead of falling below it.
            long high, low;
            long factor = powersOfTen[power];
            long binaryExponent = powersOfTenExponents[power];
            // Splits the operands into 32-bit halves as in the negative scaler. Every powersOfTen
            // entry fits in 63 bits, so its upper half is below 2^31.
            low = (mantissa & 4294967295L) * (factor & 4294967295L);
            high = ((mantissa >> 32) & 4294967295L) * ((factor >> 32) & 4294967295L);
            long partial;
            partial = ((mantissa >> 32) & 4294967295L) * (factor & 4294967295L);
            high += (partial >> 32) & 4294967295L;
            long shifted;
            shifted = partial << 32;
            // Unsigned carry from the first cross product into high, using the same sign-bit tests
            // as the negative scaler.
            if (low < 0) {
                low += shifted;
                if (shifted < 0) {
                    high++;
                } else if (low >= 0) {
                    high++;
                } //if
            } else {
                low += shifted;
                if ((shifted < 0) && (low >= 0)) {
                    high++;
                } //if
            } //if

            partial = (mantissa & 4294967295L) * ((factor >> 32) & 4294967295L);
            high += (partial >> 32) & 4294967295L;
            shifted = partial << 32;
            if (low < 0) {
                low += shifted;
                if (shifted < 0) {
                    high++;
                } else if (low >= 0) {
                    high++;
                } //if
            } else {
                low += shifted;
                if ((shifted < 0) && (low >= 0)) {
                    high++;
                } //if
            } //if
            int shift;
            // A small mantissa times an exact small power leaves high at 0. For mantissa 125 and
            // power 0, low is 125, the search gives upper 6, and the shift is 52 - 6 = 46, so the
            // exponent drops by 46 + 64 = 110.
            if (high == 0) {
                if (low >= 0) {
                    high = low;
                } else {
                    high = (low >> 1) & 9223372036854775807L;
                    ++binaryExponent;
                } //if
                int middle;
                int lower = 0;
                int upper = powersOfTwo.Length - 1;
                do {
                    middle = (lower + upper) / 2;
                    if (high < powersOfTwo[middle])
                        upper = middle - 1;
                    else
                        lower = middle + 1;
                } while (lower <= upper);
                // Moves the top set bit to bit 52 and adjusts the binary exponent by the shift,
                // with 64 taken off for the word that low moved out of.
                if (upper < 52) {
                    shift = 52 - upper;
                    high <<= shift;
                    binaryExponent -= shift + 64;
                } else {
                    shift = upper - 52;
                    low = high << (64 - shift);
                    high >>= shift;
                    binaryExponent += shift - 64;
                } //if
            } else if ((high < 4503599627370496L) || (high >= 9007199254740992L)) {
                int middle;
                int lower = 0;
                int upper = powersOfTwo.Length - 1;
                do {
                    middle = (lower + upper) / 2;
                    if (high < powersOfTwo[middle])
                        upper = middle - 1;
                    else
                        lower = middle + 1;
                } while (lower <= upper);
                if (upper < 52) {
                    shift = 52 - upper;
                    if (low >= 0) {
                        high = (high << shift) | ((low >> (64 - shift)) & 9223372036854775807L);
                    } else {
                        high = (high << shift) | (((low >> 1) & 9223372036854775807L) >> (63 - shift));
                    } //if
                    low <<= shift;
                    binaryExponent -= shift;
                } else {
                    shift = upper - 52;
                    low = high << (64 - shift);
                    high >>= shift;
                    binaryExponent += shift;
                } //if
            } //if
            // Drops the implicit leading one at bit 52 and rounds up when the highest discarded
            // bit in low is set. A round-up that carries into bit 52 raises the exponent by one
            // once the exponent is added.
            high &= 4503599627370495L;
            if (low < 0) {
                high++;
            } //if
            // Places the biased exponent in bits 52 to 62. For mantissa 125 and power 0 the
            // exponent is -110, so the field becomes -110 + 1139 = 1029, and the result reads
            // 1.953125 x 2^(1029 - 1023) = 125.
            high += (binaryExponent + 1139L) << 52;       /* bexp -> high word */
            
            // A sum past bit 62 or an all-ones exponent field means the value is above the double
            // range. The pattern is then set to all exponent bits with a zero fraction, which IEEE
            // 754 reads as positive infinity, and ParseDouble applies any minus sign afterwards.
            if ((high < 0)
                || ((high & 9218868437227405312L) == 9218868437227405312L))
                high = 9218868437227405312L;

            // As in the negative scaler, the bit pattern goes through NumericBits to become the
            // returned double.
            NumericBits bits = new NumericBits();
            bits.IntegerValue = high;
            return bits.FloatValue;
        }


    } //PrimitiveParser
} //DataAccess.Common
