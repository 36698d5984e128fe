/*
 * String helpers: a blank-or-whitespace test and lenient conversions to enum, double and int that
 * return a fallback value instead of throwing.
 */
namespace SnowParking.Extensions
{
    using System;

    public static class StringExtensions
    {
        #region Public Methods

        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        ///     Tries to parse a string into casted enum.
        /// </summary>
        /// <param name="value">the string being checked</param>
        /// <param name="defaultValue">the value to return if it doesn not parse</param>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            T result;
            // Parsing ignores case, so "map" and "MAP" both give the Map member; Enum.TryParse
            // also accepts numeric strings, even ones that match no named member.
            return Enum.TryParse(value, true, out result) ? result : defaultValue;
        }


        public static double ToDouble(this string oldString)
        {
            var defaultValue = 0.0;
            double newDouble = defaultValue;

            // double.TryParse uses the current culture, so whether "1.5" or "1,5" parses depends
            // on the device locale; null or non-numeric text gives 0.0.
            if (double.TryParse(oldString, out newDouble))
            {
                return newDouble;
            }

            return defaultValue;
        }


        public static int ToInt(this string oldString, int defaultValue = -1)
        {
            var newInt = defaultValue;

            // On failure TryParse sets newInt to 0, so the explicit return of defaultValue below
            // is what makes "abc" come back as -1 rather than 0.
            if (int.TryParse(oldString, out newInt))
            {
                return newInt;
            }

            return defaultValue;
        }

        #endregion
    }
}
