using System;
using System.Text.RegularExpressions;

namespace PriroTia.Common
{
    public static class StringEx
    {
        /// <summary>
        /// The result is source.Length × repetitions chars built on the stack. The trailing NUL
        /// marks where the char* string constructor stops.
        /// </summary>
        public static unsafe string Repeat(this string source, int repetitions)
        {
            var length = source.Length;
            char* buffer = stackalloc char[length * repetitions + 1];

            for (var i = 0; i < repetitions; ++i)
                for (var j = 0; j < length; ++j)
                    buffer[j + i * length] = source[j];

            buffer[length * repetitions] = '\0';

            return new string(buffer);
        }

        /// <summary>
        /// Returns the text before the first ordinal match of stopAt. Null or whitespace-only text
        /// gives an empty string.
        /// </summary>
        public static string Until(this string text, string stopAt)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            var charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

            if (charLocation >= 0) return text.Substring(0, charLocation);

            return text;
        }

        public static string Until(this string text, char stopAt)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            var charLocation = text.IndexOf(stopAt.ToString(), StringComparison.Ordinal);

            if (charLocation >= 0) return text.Substring(0, charLocation);

            return text;
        }

        /// <summary>
        /// Every value must equal the first under comparisonType. Lengths are compared first as a
        /// quick reject. An empty values array throws.
        /// </summary>
        public static bool Equals(StringComparison comparisonType, params string[] values)
        {
            var len = values.Length;

            if (len == 0) throw new ArgumentException("At least one element must be specified.", nameof(values));

            var length = values[0].Length;
            var first = values[0];

            for (var i = 1; i < len; ++i) if (values[i].Length != length) return false;
            for (var i = 1; i < len; ++i) if (!string.Equals(first, values[i], comparisonType)) return false;

            return true;
        }

        /// <summary>
        /// Cuts into pieces of chopLength chars, the last possibly shorter: "abcde" with 2 gives
        /// "ab", "cd", "e".
        /// </summary>
        public static unsafe string[] Chop(this string value, int chopLength)
        {
            var stringLength = value.Length;
            char* piece = stackalloc char[chopLength];
            var choppedValues = new string[(stringLength + chopLength - 1) / chopLength];

            for (var i = 0; i < stringLength; i += chopLength)
            {
                int j;
                for (j = 0; j < chopLength; ++j)
                {
                    var offset = i + j;
                    if (offset >= stringLength) break;

                    piece[j] = value[offset];
                }
                choppedValues[i / chopLength] = new string(piece, 0, j);
            }
            return choppedValues;
        }

        /// <summary>
        /// Lowercases the leading run of capitals. After a lowercase char has appeared, everything
        /// from the next capital on is copied as is. Inside a leading run, the capital just before
        /// a lowercase char stays upper: "HTMLParser" gives "htmlParser", "FooBar" gives "fooBar".
        /// </summary>
        public static string ToCamelCase(this string input)
        {
            bool isReachedCapitalString = false;
            string output = "";

            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsUpper(input[i]))
                {
                    if (isReachedCapitalString)
                    {
                        output += input.Substring(i);
                        break;
                    }
                    else
                    {
                        output += char.ToLower(input[i]);
                    }
                }
                else
                {
                    isReachedCapitalString = true;

                    if ((i > 1) && (char.IsUpper(input[i - 1])) && char.IsUpper(input[i - 2]))
                        output = output.Substring(0, output.Length - 1) + char.ToUpper(input[i - 1]) + input[i];
                    else
                        output += input[i];
                }
            }
            return output;
        }

        /// <summary>
        /// True only for text that parses as a long and is not negative. "-1" and values beyond
        /// long's range give false.
        /// </summary>
        public static bool IsNumeric(this string value)
        {
            return long.TryParse(value, out long val) && val >= 0;
        }

        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static string CoalesceEmpty(this string first, string second)
        {
            return string.IsNullOrWhiteSpace(first) ? second : first;
        }

        /// <summary>
        /// Makes both references equal to whichever one is non-null, and uses an empty string when
        /// both are null. When both are set, each keeps its own value.
        /// </summary>
        public static string Collapse(ref string first, ref string second)
        {
            if (first == null)
                first = second ?? (second = string.Empty);
            else if (second == null)
                second = first;

            return first;
        }

        /// <summary>
        /// Splits on any separator and drops empty pieces. Runs of separators collapse into one
        /// newVal, and leading or trailing ones vanish: "a,,b," with ',' and "-" gives "a-b".
        /// </summary>
        public static string Replace(this string source, char[] separators, string newVal)
        {
            string[] temp;
            temp = source.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(newVal, temp);
        }

        public static bool IsAlphaNumeric(this string str, bool allowSpaces = false)
        {
            Regex r = new(allowSpaces ? "[^a-zA-Z0-9\\s]" : "[^a-zA-Z0-9]");
            return !r.IsMatch(str);
        }

        public static string MakeAlphaNumeric(this string str, bool allowSpaces = false)
        {
            Regex r = new(allowSpaces ? "[^a-zA-Z0-9\\s]" : "[^a-zA-Z0-9]");
            return r.Replace(str, string.Empty);
        }

        public static string ReplaceRange(this string str, int startIndex, int length, string replacement)
        {
            return str.Remove(startIndex, length).Insert(startIndex, replacement);
        }

        /// <summary>
        /// Removes a single leading occurrence only, not repeated ones.
        /// </summary>
        public static string TrimStart(this string source, string trimString)
        {
            if (source.StartsWith(trimString))
                return source.Remove(0, trimString.Length);

            return source;
        }

        public static string TrimEnd(this string source, string trimString)
        {
            if (source.EndsWith(trimString))
                return source.Remove(source.LastIndexOf(trimString));

            return source;
        }

        /// <summary>
        /// Takes two hex digits per byte, high nibble first: "1Fa0" gives 0x1F, 0xA0. An odd digit
        /// count throws.
        /// </summary>
        public static byte[] HexToBytes(this string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The input value cannot have an odd number of digits");

            byte[] array = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                array[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return array;
        }

        /// <summary>
        /// Maps by ASCII offset: '9' (57) gives 9, 'B' (66) gives 11, 'b' (98) gives 11. Only 0-9,
        /// A-F and a-f yield 0-15.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            return val - (val < 58 ? 48 : val < 97 ? 55 : 87);
        }
    }
}
