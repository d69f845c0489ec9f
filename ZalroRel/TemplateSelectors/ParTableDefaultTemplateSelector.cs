/*
 * Chooses the template for a default-value cell. Numeric and logic items share NumericDefault,
 * list items that have a default use ListDefault, and every other item, including list items
 * without a default, falls back to NonNumericSupplemental. A null item or container gets no
 * template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.TemplateSelectors
{
    public class ParTableDefaultTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            string resourceString = "";
            if (element == null || item == null)
            {
                return null;
            }

            if (item is NumericItem || item is LogicItem)
            {
                resourceString = "NumericDefault";
            } else {
                ListItem listItem = item as ListItem;
                if (null != listItem && listItem.HasDefault)
                {
                    resourceString = "ListDefault";
                }
                else
                {
                    resourceString = "NonNumericSupplemental";
                }
                
            }
            

            return element.FindResource(resourceString) as DataTemplate;
        }
    }
}
