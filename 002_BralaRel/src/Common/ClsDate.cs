using System;
using System.Globalization;

namespace BralaRel.Common
{
    /// <summary>
    /// Date helpers shared by all four programs. A stored date (SnifferDate) is "yyyyMMdd":
    /// GetAddDay writes it and GetDiffNowDay reads it back.
    /// </summary>
    public static class ClsDate
    {
        public const string FMT_DATE = "yyyyMMdd";

        /// <summary> Today plus param_n_day days as yyyyMMdd. </summary>
        public static string GetAddDay(int param_n_day)
        {
            return DateTime.Now.AddDays(param_n_day).ToString(FMT_DATE, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Days from the yyyyMMdd date to today: a past date is positive, a future one negative
        /// ("-5" five days ahead); an empty or unreadable date gives "0".
        /// </summary>
        public static string GetDiffNowDay(string param_s_date)
        {
            DateTime dt;
            if (!DateTime.TryParseExact((param_s_date ?? "").Trim(), FMT_DATE, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return "0";
            }
            return (DateTime.Today - dt.Date).Days.ToString();
        }

        /// <summary> The century digits of this year ("20"), put in front of a yy date. </summary>
        public static string GetNow_YY()
        {
            return DateTime.Now.ToString("yyyy", CultureInfo.InvariantCulture).Substring(0, 2);
        }

        public static string GetNow_YYMMDDHHMMSS()
        {
            return DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static string GetNow_YYYYMMDDHHMMSS()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
