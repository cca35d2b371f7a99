using System;

namespace AlviZo.Code
{
    public static class Ext
    {
        /// <summary>true when the value is null or its text is empty</summary>
        public static bool IsEmpty(this object value)
        {
            return value == null || string.IsNullOrEmpty(value.ToString());
        }

        public static DateTime ToDate(this object value)
        {
            return Convert.ToDateTime(value);
        }
    }
}
