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
    public class BusiNoToConverter : IValueConverter
    {
        // 사업자번호 1234567890 -> 123-45-67890
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (value as string ?? "").Replace("-", "");
            return s.Length == 10 ? string.Format("{0}-{1}-{2}", s.Substring(0, 3), s.Substring(3, 2), s.Substring(5)) : s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string ?? "").Replace("-", "");
        }
    }

    public class DateToConverter : IValueConverter
    {
        // 개시일자 20240102 -> 2024-01-02
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (value as string ?? "").Replace("-", "");
            return s.Length == 8 ? string.Format("{0}-{1}-{2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6)) : s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string ?? "").Replace("-", "");
        }
    }

    public class TelNoToConverter : IValueConverter
    {
        // 전화번호 0212345678 -> 02-1234-5678
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ClsString.ConvertCallNo((value as string ?? "").Replace("-", ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string ?? "").Replace("-", "");
        }
    }
}
