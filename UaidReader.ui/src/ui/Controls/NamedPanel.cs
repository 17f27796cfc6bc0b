/*
 * Sets Title to the control's ToString text and applies the NamedPanelStyle resource when it
 * exists.
 */
using System.Windows;
using System.Windows.Controls;

namespace UaidReader.ui.Controls
{
    public class NamedPanel : UserControl
    {
        public string Title { get; set; }
        public string DetailTitle { get; set; }

        public NamedPanel()
        {
            Title = this.ToString();
            // FindResource throws when the key is missing; the empty catch leaves the default
            // style.
            try
            {
                Style = FindResource("NamedPanelStyle") as Style;
            }
            catch
            {
            }
        }
    };
}
