/*
 * Turns a millisecond count into "hours:minutes" text for binding, or into "N/A" while the view
 * model given at construction reports IsUnavailable. The flag is read on every call, so the text
 * follows its current state.
 */
using System;
using System.Globalization;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    public class HosClockFormatter : IValueConverter
    {
        private BelbemexHosViewModel _viewModel;

        public HosClockFormatter(BelbemexHosViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        public object Convert(object value, Type targetType = null, object parameter = null, CultureInfo culture = null)
        {
            // Unboxing needs a boxed long even on the "N/A" path; a boxed int throws
            // InvalidCastException.
            var clockPropValue = (long)value;
            var clockState = string.Empty;
            if (!_viewModel.IsUnavailable)
            {
                var ts = TimeSpan.FromMilliseconds(clockPropValue);
                // Hours are total hours and do not wrap at a day: 37,800,000 ms gives "10:30" and
                // 90,000,000 ms gives "25:00".
                clockState = $"{(int)ts.TotalHours:00}:{ts.Minutes:00}";
            }
            else
            {
                clockState = "N/A";
            }

            return clockState;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
