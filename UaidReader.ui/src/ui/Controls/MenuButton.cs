/*
 * Models a menu entry as a Caption dependency property plus a Click event that fires only when
 * DoClick is called; MenuItems is an observable collection of entries, so bound lists update as
 * entries are added or removed.
 */
using System.Windows;
using System.Windows.Controls;

namespace UaidReader.ui.Controls
{
    public class MenuButton : DependencyObject
    {
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
        public event RoutedEventHandler Click;

        public void DoClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(MenuButton));

        public MenuButton()
        {
        }
        /// <summary>
        /// Sets the caption and attaches cb as a Click handler; more handlers can still be added
        /// with +=.
        /// </summary>
        public MenuButton(string caption, RoutedEventHandler cb)
        {
            Caption = caption;
            Click += cb;
        }
    };

    public class MenuItems : System.Collections.ObjectModel.ObservableCollection<MenuButton>
    {
        public MenuItems() 
        {
        }
    }
}
