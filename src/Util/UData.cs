/*
 * Converts millisecond Unix timestamps to and from display time, and parses longs leniently.
 */
using System;

namespace JALVINO.Mall.Service.Util
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public static class UData
    {
        /// <summary>
        /// 当前时间的毫秒时间戳（1970 年起，UTC）
        /// </summary>
        public static long GetUnixTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// 毫秒时间戳转为本地时间 yyyy-MM-dd HH:mm:ss，0 为空串（如未兑奖）
        /// </summary>
        public static string GetDateTimeFromUnixTimestamp(long timestamp)
        {
            if (timestamp == 0) return string.Empty;
            // The local time zone applies: 86400000 gives 1970-01-02 08:00:00 on a UTC+8 machine.
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 转为 long，不是数字时为 0
        /// </summary>
        public static long TryParseLong(string value)
        {
            long result;
            // On failure TryParse leaves 0, so empty, null, non-digit and out-of-range text all
            // give 0.
            long.TryParse(value, out result);
            return result;
        }
    }
}
