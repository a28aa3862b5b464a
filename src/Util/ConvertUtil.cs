/*
 * Turns configuration text and device values into numbers and strings through one shared instance.
 */
using System;

namespace Retail.Util
{
    /// <summary>
    /// Conversions of configuration text and device values, shared through Instance.
    /// </summary>
    public class ConvertUtil
    {
        private static readonly ConvertUtil m_Instance = new ConvertUtil();

        private ConvertUtil() { }

        public static ConvertUtil Instance
        {
            get { return m_Instance; }
        }

        public int ToInt32(string value)
        {
            try
            {
                // Convert.ToInt32 returns 0 for null and throws FormatException for text that is
                // not a number; the catch rethrows it as is.
                return Convert.ToInt32(value);
            }
            catch { throw; }
        }

        public string ToString(object value)
        {
            try
            {
                return Convert.ToString(value);
            }
            catch { throw; }
        }
    }
}
