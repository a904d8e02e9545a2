using System;
using System.Globalization;
using System.Windows.Data;
using BralaRel.Common;

namespace BralaRel
{
    /// <summary>
    /// Shop info fields are kept as digits and shown with dashes: the screen side gets the dashes,
    /// the value side gets them stripped again.
    /// </summary>
    public abstract class DashConverter : IValueConverter
    {
        /// <summary> The field's digits, as shown on the screen. </summary>
        protected abstract string Format(string s);

        private static string Digits(object value)
        {
            return (value as string ?? "").Replace("-", "");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Format(Digits(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Digits(value);
        }
    }

    public class BusiNoToConverter : DashConverter
    {
        // 사업자번호 1234567890 -> 123-45-67890
        protected override string Format(string s)
        {
            return s.Length == 10 ? string.Format("{0}-{1}-{2}", s.Substring(0, 3), s.Substring(3, 2), s.Substring(5)) : s;
        }
    }

    public class DateToConverter : DashConverter
    {
        // 개시일자 20240102 -> 2024-01-02
        protected override string Format(string s)
        {
            return s.Length == 8 ? string.Format("{0}-{1}-{2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6)) : s;
        }
    }

    public class TelNoToConverter : DashConverter
    {
        // 전화번호 0212345678 -> 02-1234-5678
        protected override string Format(string s)
        {
            return ClsString.ConvertCallNo(s);
        }
    }
}
