/*
 * Picks an item template by the implicit type key, from the container outward. NumericItem and
 * LogicItem share the NumericItem template, while LogicConfItem and ListItem get their own. Any
 * other item, a null item, or a container that isn't a FrameworkElement yields null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    public class ParItemListViewTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null || item == null) { return null; }
            if (item is NumericItem || item is LogicItem)
            {
                DataTemplateKey dataTemplateKey = new DataTemplateKey(typeof(NumericItem));
                // FindResource throws if no template is registered under this key.
                return (DataTemplate)element.FindResource(dataTemplateKey);
            }
            // Type tests run in order, so the first one that matches wins.
            if (item is LogicConfItem)
            {
                DataTemplateKey dataTemplateKey = new DataTemplateKey(typeof(LogicConfItem));
                return (DataTemplate)element.FindResource(dataTemplateKey);
            }
            if (item is ListItem)
            {
                DataTemplateKey dataTemplateKey = new DataTemplateKey(typeof(ListItem));
                return (DataTemplate)element.FindResource(dataTemplateKey);
            }
            return null;
        }
    }
}
