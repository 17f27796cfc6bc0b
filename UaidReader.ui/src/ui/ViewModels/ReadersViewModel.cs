/*
 * Keeps a bindable list of card readers in step with the desktop host. It copies the current
 * readers at construction and then follows the add and remove events. Both handlers change the
 * collection inside AppDesktop.Invoke rather than on the thread that raised the event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UaidReader.Abstraction;
using UaidReader.Common;

namespace UaidReader.ui.ViewModels
{
    public class ReadersViewModel : BindableBase
    {
        private readonly IAppDesktop AppDesktop;

        public ObservableCollection<ICardReader> Devices { get; private set; }

        public ReadersViewModel(IAppDesktop AppDesktop)
        {
            this.AppDesktop = AppDesktop;
            Devices = new ObservableCollection<ICardReader>();

            foreach (var device in AppDesktop.GetCardReaders())
            {
                this.Devices.Add(device);
            }

            this.AppDesktop.CardReaderRemoved += OnCardReaderRemoved;
            this.AppDesktop.CardReaderAdded += OnCardReaderAdded;
        }

        private void OnCardReaderRemoved(object sender, ICardReader e)
        {
            this.AppDesktop.Invoke(
                new Action(
                    delegate ()
                    {
                        // Remove matches the reader object by equality, not by name, and does
                        // nothing if no entry matches.
                        Devices.Remove(e);
                    }
                )
            );
        }

        private void OnCardReaderAdded(object sender, ICardReader e)
        {
            this.AppDesktop.Invoke(
                new Action(
                    delegate ()
                    {
                        // Readers are deduplicated by Name, so a second reader object with a name
                        // already in the list is not added.
                        if (this.Devices.Count(d => d.Name == e.Name) == 0)
                        {
                            this.Devices.Add(e);
                        }
                    }
                )
            );
        }
    }
}
