// Stand-in for the hospital framework's base library (NeuObject, NConvert), which can't be had here.
// Only the members this project calls, written from its callers.
using System;
using System.Globalization;

namespace Neusoft.FrameWork.Models
{
    /// <summary>Base of every framework entity: a code, a name and free fields.</summary>
    public class NeuObject
    {
        public string ID { get; set; } = "";
        public string Name { get; set; } = "";
        public string Memo { get; set; } = "";
        public string User01 { get; set; } = "";
        public string User02 { get; set; } = "";
    }
}

namespace Neusoft.FrameWork.Function
{
    /// <summary>Lenient conversions of text or a table cell: what cannot convert gives 0, false or DateTime.MinValue.</summary>
    public static class NConvert
    {
        public static bool ToBoolean(object value)
        {
            if (value is bool b) return b;
            string text = Text(value);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static int ToInt32(object value)
        {
            if (value is bool b) return b ? 1 : 0;
            return decimal.TryParse(Text(value), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d)
                && d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
        }

        public static decimal ToDecimal(object value)
        {
            return decimal.TryParse(Text(value), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d) ? d : 0m;
        }

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime dt) return dt;
            return DateTime.TryParse(Text(value), out DateTime d) ? d : DateTime.MinValue;
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString().Trim();
        }
    }
}
