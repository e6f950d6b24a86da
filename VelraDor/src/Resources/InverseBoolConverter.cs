/*
 * Negates a boolean in both directions of a binding; a value that is not a bool makes the cast
 * throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


namespace VelraDor.Resources
{
   public class InverseBoolConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return !(bool)value;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return !(bool)value;
      }
   }
}
