/*
 * Chooses a tree icon for a parameter tree node. The root gets the drive image, inner nodes get
 * the folder image, and leaves get an image chosen by the type of their data. All bitmaps are
 * loaded once in the static constructor from application pack URIs and shared by every converter
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.ValueConverters
{
    [ValueConversion(typeof(TreeNodeViewModel), typeof(ImageSource))]
    public class ParItemTreeNodeToImageConverter : IValueConverter
    {
        #region Constants

        /// <summary>
        /// The URI format of the image resources.
        /// </summary>
        private const string UriFormat = "pack://application:,,,/Resources/Images/{0}";

        #endregion

        /// <summary>
        /// Convert reads only the four keys added below, so renaming one here without updating
        /// Convert would throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<string, ImageSource> SuffixToImageMap = new Dictionary<string, ImageSource>();
        private static readonly ImageSource DriveSource;
        private static readonly ImageSource FolderSource;

        static ParItemTreeNodeToImageConverter()
        {
            DriveSource = new BitmapImage(new Uri(string.Format(UriFormat, "Drive16.png")));
            FolderSource = new BitmapImage(new Uri(string.Format(UriFormat, "Open16.png")));
            SuffixToImageMap.Add("Numeric", new BitmapImage(new Uri(string.Format(UriFormat, "ItemNumeric16.png"))));
            SuffixToImageMap.Add("List", new BitmapImage(new Uri(string.Format(UriFormat, "ItemList16.png"))));
            SuffixToImageMap.Add("Logic", new BitmapImage(new Uri(string.Format(UriFormat, "ItemLogic16.png"))));
            SuffixToImageMap.Add("LogicConf", new BitmapImage(new Uri(string.Format(UriFormat, "ItemLogicConf16.png"))));
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var node = value as TreeNodeViewModel;
            if (node == null)
            {
                // Binding.DoNothing leaves the target's current image in place instead of clearing
                // it.
                return Binding.DoNothing;
            }

            // The root check comes first, so a root node shows the drive image even if it is also
            // a leaf.
            if (!node.HasParent)
            {
                return DriveSource;
            }

            // Any node with children shows the folder image, whatever its data type.
            if (!node.IsLeaf)
            {
                return FolderSource;
            }

            // The type checks run in this order, and the first match wins.
            if (node.Data is NumericItem)
            {
                return SuffixToImageMap["Numeric"];
            }
            if (node.Data is ListItem)
            {
                return SuffixToImageMap["List"];

            }
            if (node.Data is LogicItem) {
                return SuffixToImageMap["Logic"];
            }
            if (node.Data is LogicConfItem)
            {
                return SuffixToImageMap["LogicConf"];
            }


            // A leaf whose data matches none of the four checks falls back to the folder image.
            return FolderSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
