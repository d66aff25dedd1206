/*
 * Maps a player count and a maximum, both bound as strings, to the index of one of several state
 * images; the converter parameter gives the number of images. The index is returned as a string.
 * Missing, unset, empty or unparsable inputs, or a maximum of zero or less, give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Comrade.UI.WPF.SmartMatch
{
    public class PlayerCountToStateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object maxImages, CultureInfo culture)
        {
            if (values.GetLength(0) < 2) return null;
            if (values[0] == System.Windows.DependencyProperty.UnsetValue || values[1] == System.Windows.DependencyProperty.UnsetValue) return null;
            if (string.IsNullOrEmpty((string)values[0]) || string.IsNullOrEmpty((string)values[1])) return null;
            // Parse failures, and division by zero when the parameter exceeds 100 times the
            // maximum, are swallowed by the empty catch and give null.
            try
            {
                int count = int.Parse(values[0].ToString());
                int max = int.Parse(values[1].ToString());
                if (max <= 0) return null;
                int images = int.Parse(maxImages.ToString());
                int state;
                if (count == 0 || max == 0)
                {
                    state = 0;
                }
                else if (count == max)
                {
                    // A full server always gets the last image, for example index 3 with 4 images.
                    state = images - 1;
                }
                else
                {
                    // Buckets are (100*max)/images wide. For 7 of 16 players with 4 images, the
                    // width is 1600/4 = 400, and the index is 700/400 = 1.
                    state = (100 * count) / ((100 * max) / images);
                    // Any nonzero count shows at least the second image. For 1 of 16 with 4
                    // images, 100/400 = 0, which is raised to 1.
                    if (state == 0 && count > 0) state = 1;
                    // More players than the maximum (reserved slots), or a single image, keep to the
                    // last image.
                    if (state > images - 1) state = images - 1;
                }

                return state.ToString();
            }
            catch
            {

            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
