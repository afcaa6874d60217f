// Stand-in for the Signal Studio host framework: extension methods on sequences and strings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignalStudio
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>The items as text, separated by the separator.</summary>
        public static string Join<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>The text cut to at most maxLength characters.</summary>
        public static string Clip(this string text, int maxLength)
        {
            return text.Length <= maxLength ? text : text.Substring(0, maxLength);
        }

        /// <summary>The comma-separated fields of the text, trimmed.</summary>
        public static string[] SplitByComma(this string text)
        {
            return text.Split(',').Select(s => s.Trim()).ToArray();
        }
    }
}
