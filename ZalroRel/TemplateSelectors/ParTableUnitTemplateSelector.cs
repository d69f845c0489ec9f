/*
 * Chooses the Unit column template by resource name. NumericItem and LogicItem get NumericUnit,
 * and a ListItem with HasDefault gets ColorableNonNumeric. Other items get NonNumericSupplemental,
 * and a null item or non-FrameworkElement container yields null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    public class ParTableUnitTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null || item == null) { return null; }
            string templateName = "";
            if (item is NumericItem || item is LogicItem)
            {
                templateName = "NumericUnit";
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
            // FindResource throws if the named resource can't be found.
            return (DataTemplate)element.FindResource(templateName);
        }
    }
}
