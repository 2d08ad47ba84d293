/*
 * Picks the row template for a menu entry: a MenuItemViewModel with a non-null Title gets
 * MenuItemTemplate, and anything else, including a null item, gets MenuBorderTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.BRARETECManagerPlus
{
    public class MenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MenuItemTemplate { get; set; }
        public DataTemplate MenuBorderTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as MenuItemViewModel)?.Title != null)
            {
                return this.MenuItemTemplate;
            }
            return this.MenuBorderTemplate;
        }
    }
}
