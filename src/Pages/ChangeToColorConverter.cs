/*
 * Picks a fill brush from a numeric change: a double that is zero or positive gets the shared
 * green brush, a negative double gets the red one, and any other value, including null, falls back
 * to green. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace UAClient.Pages
{
    public class ChangeToColorConverter : IValueConverter
    {
        private static readonly SolidColorBrush GreenBrush = new SolidColorBrush(Color.FromRgb(100, 229, 100));
        private static readonly SolidColorBrush RedBrush = new SolidColorBrush(Color.FromRgb(229, 100, 100));

        /// <summary>
        /// Freezing makes the two shared brushes read-only, so every binding and thread can reuse
        /// the same instances.
        /// </summary>
        static ChangeToColorConverter()
        {
            GreenBrush.Freeze();
            RedBrush.Freeze();
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double doubleValue)
            {
                return doubleValue >= 0 ? GreenBrush : RedBrush;
            }
            return GreenBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
