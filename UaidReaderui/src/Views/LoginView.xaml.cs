/*
 * Page for entering access keys and starting a read. Entered key material goes to the LoginCommand
 * supplied by the constructor. The camera path checks for a webcam, captures document data in
 * WebCameraWindow and fills a password panel with a BAC key built from it. Restore selects the
 * matching access mode and refills its panel from earlier key material.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using UaidReader.Abstraction;
using UaidReader.Implementation;
using UaidReader.OCRB;
using UaidReader.OCRB.Detectors;
using UaidReader.ui.Abstraction;
using UaidReader.ui.Controls;

namespace UaidReader.ui.Views
{
    /// <summary>
    /// Сторінка для вводу паролів та зчитування 
    /// </summary>
    public partial class LoginView : BasePage
    {
        public ICommand LoginCommand { get; set; }

        private void DoLogin(object sender, KeyMaterial key)
        {
            LoginCommand.Execute(key);
        }

        private void DoCamera(object sender, IPasswordPannel panel)
        {
            try
            {
                // With no webcam devices, the camera window is never opened.
                if( DeviceInfo.GetDevices().Length == 0)
                {
                    Message.ShowError("Веб-камеру не знайдено");
                    return;
                }

                var result = WebCameraWindow.Input();
                if (result != null)
                {
                    // The captured number, birth date and expiry date form a BAC key that is
                    // handed back to the panel that asked for it.
                    panel.Restore(new BacKeyMaterial(result.Number, result.BirthDate, result.ExpiryDate));
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("[LoginView][DoCamera]Exception: " + e.Message);
                Message.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Команди меню
        /// </summary>
        /// <param name="menu">Контейнер меню</param>
        override protected void CreateMenu(MenuItems menu)
        {
            base.CreateMenu(menu);
        }

        public LoginView(AppDesktop app, ICommand callback) : base()
        {
            LoginCommand = callback;
            MenuItems newMenu = new MenuItems();
            // Обрати зчитувач
            newMenu.Add(new MenuButton("Вибрати інший зчитувач", (sender, eArgs) => {
                app.MainWindowShow();
            }));

            // The page's own reader-switch button is added before CreateMenu, so the base items
            // come after it; InitializeComponent runs last.
            Menu = newMenu;

            CreateMenu(Menu);

            InitializeComponent();
        }

        public void Restore(KeyMaterial restoreKey)
        {
            if (restoreKey is BacKeyMaterial bkm)
            {
                rbBac.IsChecked = true;
                BacPanel.Restore(bkm);
            }

            if (restoreKey is PaceKeyMaterial pkm)
            {
                // PACE keys with CAN access select the CAN panel and return; any other PACE access
                // falls through to the PIN panel. Key material of neither type changes nothing.
                if (pkm.Access == UaidReader.Common.AccessType.PaceCan)
                {
                    rbCan.IsChecked = true;
                    CanPanel.Restore(pkm);
                    return;
                }

                rbPin.IsChecked = true;
                PinPanel.Restore(pkm);
            }
        }
    }
}
