/*
 * Adds IsValidRegex, which checks whether a pattern compiles by running it once against an empty
 * string and treating any exception as invalid. Null or blank patterns also count as invalid.
 */
using System.Text.RegularExpressions;

namespace System
{
    public static class Strings
    {
        public static Boolean IsValidRegex(this String pattern)
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return false;
            }

            try
            {
                Regex.Match("", pattern);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
