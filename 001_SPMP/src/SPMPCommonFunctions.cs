/*
 * Null-tolerant converters for loosely typed values such as ListItem field values. A null input
 * gives the type's default (empty string, 0, Guid.Empty or false). A conversion that throws is
 * logged and yields the same default, so callers never see an exception from these methods.
 */
using System;

namespace SPMP
{
    public static class SPMPCommonFunctions
    {
        public static string toString(object value)
        {
            try
            {
                return value == null ? "" : value.ToString();
            }
            catch (Exception e)
            {
                SPMP.log("toString Exception : " + e);
                return "";
            }
        }

        public static int toInt(object value)
        {
            try
            {
                // Convert.ToInt32 parses numeric strings and rounds fractional numbers: "42" gives
                // 42 and 3.7 gives 4. A string such as "abc" throws and ends as 0; toLong below
                // behaves the same way with Int64.
                return value == null ? 0 : Convert.ToInt32(value);
            }
            catch (Exception e)
            {
                SPMP.log("toInt Exception : " + e);
                return 0;
            }
        }

        public static long toLong(object value)
        {
            try
            {
                return value == null ? 0 : Convert.ToInt64(value);
            }
            catch (Exception e)
            {
                SPMP.log("toLong Exception : " + e);
                return 0;
            }
        }

        public static Guid toGuid(object value)
        {
            try
            {
                return value == null ? Guid.Empty : new Guid(value.ToString());
            }
            catch (Exception e)
            {
                SPMP.log("toGuid Exception : " + e);
                return Guid.Empty;
            }
        }

        public static bool toBoolean(object value)
        {
            try
            {
                // Accepts a bool, a non-zero or zero number, or the strings "True" and "False" in
                // any case. Other strings such as "yes" throw and end as false.
                return value != null && Convert.ToBoolean(value);
            }
            catch (Exception e)
            {
                SPMP.log("toBoolean Exception : " + e);
                return false;
            }
        }
    }
}
