using System.Windows;
using LicenseApp.Common;

namespace LicenseApp.ViewModels
{
    /// <summary>
    /// The window's model: shows the current page of the wizard, which starts at the registration key.
    /// </summary>
    internal class MainViewModel : BindableBase
    {
        private object currentPage;

        public object CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                this.SetProperty(ref currentPage, value, "CurrentPage");
            }
        }

        public MainViewModel()
        {
            NavigationManager navigationManager = new NavigationManager(action => Application.Current.Dispatcher.InvokeAsync(action).Task, page => CurrentPage = page);
            navigationManager.NextAsync(typeof(RegKeyViewModel));
        }
    }
}
