/*
 * Application-level facade over card reading. It lists card reader devices and exposes the current
 * document. It checks a card over a connection with key material, changes PIN and PUK for an
 * AccessType, and scans a document. Its events report devices coming and going, the detected
 * document type, reading status and completed card authentication.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UaidReader.Common;
using UaidReader.Implementation;

namespace UaidReader.Abstraction
{
  public interface IAppCore
  {
    IEnumerable<ICardReaderDevice> CardReaderDevices { get; }
    IDocument Document { get; }
    Task<bool> CheckCardAsync(IConnection cardConnection, KeyMaterial key);
    Task<bool> ChangePinPuk(string pin, string puk, AccessType accessType);

    event EventHandler<ICardReaderDevice> DeviceAdded;
    event EventHandler<ICardReaderDevice> DeviceRemoved;
    event EventHandler<MrtdDocumentEventArgs> DocumentInstallation;
    /// <summary>
    /// Each status event carries an EF_ReaderStatus, the data group number and a description.
    /// </summary>
    event EventHandler<MrtdReaderStatusEventArgs> ReadingStatus;
    event EventHandler<EventArgs> CardAuthenticationComplite;

    Task<IDocument> ScanAsync();
  }
}
