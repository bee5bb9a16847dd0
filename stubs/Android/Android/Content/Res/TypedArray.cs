// Stand-in for Android.Content.Res.TypedArray and Context.ObtainStyledAttributes (Mono.Android): a
// view's styled attribute values, read from the layout's attribute set. Styles and themes are not
// on this machine, so an attribute the layout does not give reads as its default.
using System;
using System.Globalization;
using Android.Util;

namespace Android.Content.Res
{
    public class TypedArray : Java.Lang.Object
    {
        readonly string[] values;

        /// <summary>values[i] is the text given for attrs[i], or null.</summary>
        internal TypedArray(int[] attrs, IAttributeSet set)
        {
            values = new string[attrs.Length];
            for (int i = 0; set != null && i < set.AttributeCount; i++)
            {
                int index = Array.IndexOf(attrs, set.GetAttributeNameResource(i));
                if (index >= 0)
                    values[index] = set.GetAttributeValue(i);
            }
        }

        public string GetString(int index) => values[index];

        public bool GetBoolean(int index, bool defValue) => bool.TryParse(values[index], out var value) ? value : defValue;

        public int GetInt(int index, int defValue) => ParseInt(values[index]) ?? defValue;

        public int GetInteger(int index, int defValue) => GetInt(index, defValue);

        /// <summary>A reference "@123" (a resource id) gives the id; anything else the default.</summary>
        public int GetResourceId(int index, int defValue)
        {
            var value = values[index];
            return value != null && value.StartsWith("@") ? ParseInt(value.Substring(1)) ?? defValue : defValue;
        }

        public void Recycle()
        {
        }

        /// <summary>Decimal or 0x hexadecimal.</summary>
        static int? ParseInt(string text)
        {
            if (text == null)
                return null;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex) ? hex : (int?)null;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
        }
    }
}

namespace Android.Content
{
    using Android.Content.Res;

    public partial class Context
    {
        /// <summary>The attrs' values from the layout's attribute set.</summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(attrs, set);

        /// <summary>The attrs' values from a style; styles are not on this machine, so all defaults.</summary>
        public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => new TypedArray(attrs, null);
    }
}
