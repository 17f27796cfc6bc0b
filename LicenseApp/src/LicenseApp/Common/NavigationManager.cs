using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseApp.Common
{
    /// <summary>
    /// The wizard's steps: NextAsync builds the view model (this manager, then the arguments) and the
    /// page its PageType attribute names, on the UI thread; Back shows the previous page again.
    /// </summary>
    public class NavigationManager
    {
        private readonly Stack<object> pages = new Stack<object>();

        private readonly Func<Action, Task> invoke;

        private readonly Action<object> show;

        /// <param name="invoke">Runs an action on the UI thread.</param>
        /// <param name="show">Shows a page.</param>
        public NavigationManager(Func<Action, Task> invoke, Action<object> show)
        {
            this.invoke = invoke;
            this.show = show;
        }

        public Task NextAsync(Type viewModelType, params object[] args)
        {
            return invoke(() =>
            {
                object page = CreatePage(viewModelType, args);
                pages.Push(page);
                show(page);
            });
        }

        public void Back()
        {
            if (pages.Count > 1)
            {
                pages.Pop();
                show(pages.Peek());
            }
        }

        private object CreatePage(Type viewModelType, object[] args)
        {
            object viewModel = Activator.CreateInstance(viewModelType, new object[] { this }.Concat(args).ToArray());
            FrameworkElement page = (FrameworkElement)Activator.CreateInstance(viewModelType.GetCustomAttribute<PageTypeAttribute>().PageType);
            page.DataContext = viewModel;
            return page;
        }
    }
}
