using System;
using System.Globalization;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Conversions the parts use on registry and config values; epochs are seconds since
    /// 1970-01-01 UTC.
    /// </summary>
    public static class Extensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The value as text in the machine's culture, as the parts read it back; null gives an empty string.
        /// </summary>
        public static string String(this object value) => Convert.ToString(value) ?? string.Empty;

        public static string LTString(this object value) => value.String().ToLower().Trim();

        public static bool NullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool LTContains(this string value, string part) => value.LTString().Contains(part.LTString());

        public static string ToEscapeDataString(this string value) => Uri.EscapeDataString(value ?? string.Empty);

        public static int ToInt(this double value) => Convert.ToInt32(Math.Truncate(value));

        /// <summary>
        /// Null when the text is not a number.
        /// </summary>
        public static DateTime? EpochToLocal(this string epoch) =>
            double.TryParse(epoch, NumberStyles.Float, CultureInfo.CurrentCulture, out double seconds) ? seconds.EpochToLocalNoNull() : (DateTime?)null;

        public static DateTime EpochToLocalNoNull(this double epoch) => Epoch.AddSeconds(epoch).ToLocalTime();

        public static DateTime EpochToLocalNoNull(this int epoch) => ((double)epoch).EpochToLocalNoNull();

        /// <summary>
        /// The epoch itself when the text is not a number.
        /// </summary>
        public static DateTime EpochToLocalNoNull(this string epoch) => epoch.EpochToLocal() ?? Epoch.ToLocalTime();

        public static double? LocalToEpoch(this DateTime local) => local.LocalToEpochNoNull();

        public static double LocalToEpochNoNull(this DateTime local) => (local.ToUniversalTime() - Epoch).TotalSeconds;
    }
}
