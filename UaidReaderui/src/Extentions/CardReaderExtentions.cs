using System.Collections.Generic;
using System.Linq;
using UaidReader.Abstraction;
using UaidReader.ui.SCard;

namespace UaidReader.ui.Extentions
{
    /// <summary>
    /// Wraps the manager's devices as the readers the views bind to.
    /// </summary>
    public static class CardReaderExtentions
    {
        public static ICardReader ToCardReader(this ICardReaderDevice device)
        {
            return new CardReader(device);
        }

        public static IEnumerable<ICardReader> ToCardReaders(this IEnumerable<ICardReaderDevice> devices)
        {
            return devices.Select(ToCardReader).ToList();
        }
    }
}
