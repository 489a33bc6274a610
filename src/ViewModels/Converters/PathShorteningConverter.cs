using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace DuoManager.ViewModels.Converters
{
    class PathShorteningConverter : MarkupExtension, IValueConverter
    {
        private static PathShorteningConverter mInstance;

        /// <summary>
        /// The parameter is the maximum length in characters, including the backslash separators.
        /// The first and last segments are always kept.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int maxChars = int.Parse(parameter.ToString());

            List<string> pathParts = new List<string>(value.ToString().Split('\\'));
            if (pathParts.Count == 1)
                return value.ToString();
            List<string> wipPath = new List<string>();

            //NOTE: Put the root elements always in it
            wipPath.Add(pathParts[0]);
            wipPath.Add(pathParts[pathParts.Count - 1]);
            pathParts.RemoveAt(0);
            pathParts.RemoveAt(pathParts.Count - 1);
            // Middle segments are added from the left while the joined length is under the limit,
            // so the last one added can go over it.
            while (pathParts.Count > 0 && (wipPath.Sum(p => p.Length) + (wipPath.Count - 1)) < maxChars)
            {
                wipPath.Insert(wipPath.Count - 1, pathParts[0]);
                pathParts.RemoveAt(0);
            }

            // If the limit is exceeded, the middle segment is replaced. For example, a
            // 10-character limit turns C:\Users\me\file.txt into C:\...\file.txt. With only the
            // first and last segments left, "..." goes between them when segments were left out.
            if ((wipPath.Sum(p => p.Length) + (wipPath.Count - 1)) > maxChars)
            {
                if (wipPath.Count > 2)
                    wipPath[wipPath.Count / 2] = "...";
                else if (pathParts.Count > 0)
                    wipPath.Insert(1, "...");
            }

            return String.Join("\\", wipPath);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (mInstance == null)
                mInstance = new PathShorteningConverter();
            return mInstance;
        }
    }
}
