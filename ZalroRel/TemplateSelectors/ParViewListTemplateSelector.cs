/*
 * Chooses between the ParItemMListView and ParItemListView templates by resource name, using the
 * view model's IsM1000 flag. A null item or non-FrameworkElement container yields null.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels;

namespace ZalroRel.TemplateSelectors
{
    public class ParViewListTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            ParItemListViewModel parItemListVM = item as ParItemListViewModel;
            if (element == null || item == null) { return null; }

            string templateName;
            if (parItemListVM.IsM1000) { templateName = "ParItemMListView"; }
            else { templateName = "ParItemListView"; }
            // FindResource searches from the container outward and throws if the name is absent.
            return (DataTemplate)element.FindResource(templateName);
        }
    }
}
