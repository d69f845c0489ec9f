/*
 * Picks the data template for a parameter row from the runtime type of its view model. Each
 * template is looked up by a fixed resource key from the container element, so every key must be
 * reachable from that element; FindResource throws when a key is missing.
 */
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;
using System.Windows;

namespace ZalroRel.TemplateSelectors
{
    public class ParItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            // A null item still gets the NullItem template. Without a container element there is
            // nothing to search resources from, so null is returned.
            if (element == null || item == null)
            {
                return element == null ? null : element.FindResource("NullItem") as DataTemplate;
            }

            if (item is NumericItem)
            {
                return element.FindResource("NumericItem") as DataTemplate;
            }
            else if (item is ListItem)
            {
                return element.FindResource("ListItem") as DataTemplate;
            }
            else if (item is ListItemPosition)
            {
                return element.FindResource("ListItemPosition") as DataTemplate;
            }
            else if (item is LogicItem)
            {
                return element.FindResource("LogicItem") as DataTemplate;
            }
            else if (item is LogicConfItem)
            {
                return element.FindResource("LogicConfItem") as DataTemplate;
            }
            else if (item is LogicFuncItem)
            {
                return element.FindResource("LogicFuncItem") as DataTemplate;
            }

            // Items matching none of the six type checks get no template.
            return null;

        }
    }
}
