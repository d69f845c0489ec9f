/*
 * Chooses the Name column template by resource name. NumericItem and LogicItem get NumericName,
 * and every other item gets NonNumericName. A null item or non-FrameworkElement container yields
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    class ParTableNameTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null || item == null) { return null; }
            string templateName = "";
            if (item is NumericItem || item is LogicItem)
            {
                templateName = "NumericName";
            }
            else
            {
                templateName = "NonNumericName";
            }
            // FindResource searches from the container outward and throws when the name is
            // missing.
            return (DataTemplate)element.FindResource(templateName);
        }
    }
}
