/*
 * Chooses the Max column template by resource name. NumericItem and LogicItem get NumericMax, and
 * a ListItem with HasDefault gets ColorableNonNumeric. Every other item gets
 * NonNumericSupplemental. A null item or a container that isn't a FrameworkElement yields null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    public class ParTableMaxTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null || item == null)
            {
                return null;
            }
            string templateName = "";
            if (item is NumericItem || item is LogicItem)
            {
                templateName = "NumericMax";
            }
            else
            {
                ListItem listItem = item as ListItem;
                if (listItem != null && listItem.HasDefault)
                {
                    templateName = "ColorableNonNumeric";
                }
                else
                {
                    templateName = "NonNumericSupplemental";
                }
            }
            // FindResource searches from the container outward and throws if the name is absent.
            return (DataTemplate)element.FindResource(templateName);
        }
    }
}
