/*
 * Code-behind for a resource dictionary; its constructor does nothing.
 */
using System.Windows;

namespace ZalroRel.Resources.DataTemplates.ParItems
{
    public partial class NumericItem : ResourceDictionary
    {
        public NumericItem()
        {
        }
    }
}
