/*
 * Card session contract: InitializeAsync takes KeyMaterial, ScanAsync returns the read document,
 * and ChangePinPuk changes credentials for an AccessType. Events report the document type,
 * per-group reading status and finished card authentication.
 */
using System;
using UaidReader.Common;
using UaidReader.Core.Model;
using UaidReader.Implementation;
using System.Threading.Tasks;

namespace UaidReader.Abstraction
{
  public interface IMrtdContext
  {
    Task InitializeAsync(KeyMaterial key);
    Task<IDocument> ScanAsync();
    event EventHandler<MrtdDocumentEventArgs> DocumentInstallation;
    event EventHandler<MrtdReaderStatusEventArgs> ReadingStatus;
    event EventHandler<EventArgs> CardAuthenticationComplite;

    Task<bool> ChangePinPuk(string pin, string puk, AccessType accessType);

  }
}
