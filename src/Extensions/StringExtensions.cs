/*
 * Case-insensitive substring test using the current culture's comparison; a null or empty input
 * never matches, whatever the search.
 */
using System.Globalization;

namespace NorvoTro.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsCaseIntensitive(this string input, string search)
        {
            return !string.IsNullOrEmpty(input) && 
                   CultureInfo.CurrentCulture.CompareInfo.IndexOf(input, search, CompareOptions.IgnoreCase) >= 0;
        }
    }
}
