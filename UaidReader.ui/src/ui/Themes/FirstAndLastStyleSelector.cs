/*
 * Styles the first item container with StyleFirst and the last with StyleEnd; other items get
 * null, which keeps their default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace UaidReader.ui.Themes
{
    class FirstAndLastStyleSelector : StyleSelector
    {
        public Style StyleFirst { get; set; }

        public Style StyleEnd { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);

            // The last-item check runs first, so a single item gets StyleEnd. With three items,
            // indexes 0, 1 and 2 get StyleFirst, null and StyleEnd.
            if (itemsControl.Items.Count - 1 == index)
            {
                return StyleEnd;
            }
            else if (index == 0)
            {
                return StyleFirst;
            }

            return null;
        }
    }
}
