/*
 * Page that shows a read document and builds its menu for switching reader, reading another
 * document, opening signer-info windows for the document and SOD signatures, XML and CSV export,
 * and printing. F5 and Ctrl+P key bindings repeat the read-again and print actions. Both exports
 * first check the license, then ask for a file name based on the document number. They then write
 * the data and save the images next to the chosen file.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using UaidReader.license;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.ui.Implementation;
using UaidReader.ui.Controls;

namespace UaidReader.ui.Views
{
    /// <summary>
    /// Сторінка для перегляду документу
    /// </summary>
    public class DocView : BasePage
    {
        /// <summary>
        /// Команди меню
        /// </summary>
        /// <param name="menu">Контейнер меню</param>
        override protected void CreateMenu(MenuItems menu)
        {
            // Обрати зчитувач
            menu.Add(new MenuButton("Обрати інший зчитувач", (sender, eArgs) => {
                AppDesktop.Current.MainWindowShow();
            }));

            // Обрати пристрій
            menu.Add(new MenuButton("Зчитати інший документ (F5)", (sender, eArgs) => {
                // Reading again reopens the login window for the reader already selected, so the
                // user does not have to pick it again.
                AppDesktop.Current.LoginWindowShow(AppDesktop.Current.SelectedCardReader);
            }));

            //Перевіка ЕЦП
            menu.Add(new MenuButton("ЕЦП підписувача", (sender, eArgs) =>
            {
                var wnd = new SignInfoWindow { Title = "ЕЦП підписувача" };
                // When the data context lacks this signature interface, the window still opens,
                // only with no data context assigned.
                var idstu = DataContext as IDSTUInfo;
                if (idstu != null)
                {
                    wnd.DataContext = idstu.Signature;
                }

                wnd.ShowDialog();
            }));

            //Перевіка ЕЦП SOD 
            menu.Add(new MenuButton("ЕЦП SOD", (sender, eArgs) =>
            {
                var wnd = new SignInfoWindow { Title = "ЕЦП SOD" };
                var sod = DataContext as ISODInfo;
                if (sod != null)
                {
                    wnd.DataContext = sod.Signature;
                }

                wnd.ShowDialog();
            }));

            // Експорт
            menu.Add(new MenuButton("Зберегти в XML", OnXmlExport));
            menu.Add(new MenuButton("Зберегти в CSV", OnCsvExport));

            // Друк
            menu.Add(new MenuButton("Друк документу (ctrl+p)", (sender, eArgs) => {
                // The data context is passed as IDocument, so a context of another type reaches
                // PrintManager as null.
                PrintManager.Print(DataContext as IDocument, "Друк документу");
            }));

            // Продовження
            base.CreateMenu(menu);
        }

        /// <summary>
        /// Opens the signer-info window for the signature of a registration or marriage record.
        /// </summary>
        public ICommand SignatureCommand { get; } = new Command((s) => new SignInfoWindow { Title = "ЕЦП запису", DataContext = s }.ShowDialog());

        /// <summary>
        /// Virtual so a subclass can replace the export; the menu binds the method group, so an
        /// override is the one invoked.
        /// </summary>
        protected virtual void OnXmlExport(object sender, RoutedEventArgs e)
        {
            // Export is refused when the license is unverified or its end date is earlier than the
            // local current time.
            if (!LicenseManager.Verified || LicenseManager.DataEnd < DateTime.Now)
            {
                Message.ShowError("Увага! Термін дії ліцензії завершився!");
                return;
            }

            if (DataContext is IPersonalData personalData)
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    FileName = personalData.Number,
                    DefaultExt = ".xml",
                    Filter = "Xml documents (.xml)|*.xml"
                };

                
                // ShowDialog returns a nullable bool, so both a false result and a null result
                // skip the export.
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // FileMode.Create overwrites an existing file of the same name.
                        using (var streamSave = new FileStream(dlg.FileName, FileMode.Create))
                        {
                            // The || short-circuits, so if the XML write fails no images are
                            // saved; images go to the directory of the chosen file.
                            if (!UaidReader.Core.Serialization.Serialization.WriteObjectAsXml(personalData, streamSave) || !Serialization.Serialization.SaveImages(personalData, Path.GetDirectoryName(dlg.FileName)))
                            {
                                Message.ShowErrorMessage("Помилка", "Не вдалося зберегти данні");
                                return;
                            }
                        }
                    }
                    catch(Exception Ex)
                    {
                        // Errors from file creation, serialization or image saving are logged and
                        // shown, not rethrown.
                        LogHelper.Log($"[IDDocumentView]OnXmlExport Exception: {Ex.Message}");
                        Message.ShowErrorMessage("Помилка", Ex.Message);
                        return;
                    }
                }
            }
            else
            {
                throw new NotImplementedException("Not implemented export to XML");
            }
        }

        protected virtual void OnCsvExport(object sender, RoutedEventArgs e)
        {
            if (!LicenseManager.Verified || LicenseManager.DataEnd < DateTime.Now)
            {
                Message.ShowError("Увага! Термін дії ліцензії завершився!");
                return;
            }

            if( DataContext is IPersonalData personalData)
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    FileName = personalData.Number,
                    DefaultExt = ".csv",
                    Filter = "Csv documents (.csv)|*.csv"
                };

                
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        using (var streamSave = new FileStream(dlg.FileName, FileMode.Create))
                        {
                            // Same order as the XML export: the CSV is written first, and images
                            // are saved only if that succeeded.
                            if (!Serialization.Serialization.WriteObjectAsCsv(personalData, streamSave) || !Serialization.Serialization.SaveImages(personalData, Path.GetDirectoryName(dlg.FileName)))
                            {
                                Message.ShowErrorMessage("Помилка", "Не вдалося зберегти данні");
                                return;
                            }
                        }
                    }
                    catch(Exception Ex)
                    {
                        LogHelper.Log($"[IDDocumentView]OnCsvExport Exception: {Ex.Message}");
                        Message.ShowErrorMessage("Помилка", Ex.Message);
                        return;
                    }
                }
            }
            else
            {
                throw new NotImplementedException("Not implemented export to CSV");
            }
        }

        public DocView() : base()
        {
            // Constructor key bindings duplicate the F5 and Ctrl+P menu actions.
            InputBindings.Add(new KeyBinding(new Command((s) => {
                AppDesktop.Current.LoginWindowShow(AppDesktop.Current.SelectedCardReader);
            }), new KeyGesture(Key.F5)));

            InputBindings.Add(new KeyBinding(new Command((s) => {
                PrintManager.Print(DataContext as IDocument, "Друк документу");
            }), new KeyGesture(Key.P, ModifierKeys.Control)));


            // CreateMenu is virtual and called from the constructor, so a subclass override runs
            // before that subclass's own constructor body.
            Menu = new MenuItems();
            CreateMenu(Menu);
         }
        
    }
}
