/*
 * Base for the wizard page view models. It holds the shared NavigationManager, an IsLoading flag
 * for binding, and Next, Back and Exit commands wired to overridable handlers. Subclasses must
 * supply OnNext. Because the command setters are protected, a subclass can replace one after the
 * base constructor runs, as TypeLicenseViewModel does for NextCommand.
 */
using System;
using System.Windows;
using LicenseApp.Common;

namespace LicenseApp.ViewModels
{
    internal abstract class BaseViewModel : BindableBase
    {
        protected NavigationManager navigationManager;

        private bool isLoading;

        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                this.SetProperty(ref isLoading, value, "IsLoading");
            }
        }

        public Command NextCommand { get; protected set; }

        public Command BackCommand { get; protected set; }

        public Command ExitCommand { get; protected set; }

        public BaseViewModel(NavigationManager navigationManager)
        {
            // Every page navigates through this manager, so a null one is rejected at
            // construction.
            if (navigationManager == null)
            {
                throw new ArgumentNullException("navigationManager");
            }
            this.navigationManager = navigationManager;
            // The commands are built in the base constructor but bind to virtual methods, so
            // derived overrides are the ones that run.
            NextCommand = new Command(OnNext);
            BackCommand = new Command(OnBack);
            ExitCommand = new Command(OnExit);
        }

        protected abstract void OnNext();

        protected virtual void OnBack()
        {
            navigationManager.Back();
        }

        protected virtual void OnExit()
        {
            Application.Current.Shutdown();
        }
    }
}
