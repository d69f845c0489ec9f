/*
 * Chooses the Value column template by resource name. NumericItem and LogicItem get NumericValue,
 * LogicConfItem gets LogicConfValue and ListItem gets ListValue. Anything else gets
 * NonNumericSupplemental, and null inputs yield null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    public class ParTableValueTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null || item == null) { return null; }
            string templateName = "";
            if (item is NumericItem || item is LogicItem)
            {
                templateName = "NumericValue";
            }
            else if (item is LogicConfItem)
            {
                templateName = "LogicConfValue";
            }
            else if (item is ListItem)
            {
                templateName = "ListValue";
            }
            else
            {
                templateName = "NonNumericSupplemental";
            }
            return (DataTemplate)element.FindResource(templateName);
        }
    }
}
