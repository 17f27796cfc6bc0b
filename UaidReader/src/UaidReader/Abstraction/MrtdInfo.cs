/*
 * Event payloads for document reading: one names the DocumentType found, the other reports an
 * EF_ReaderStatus with a data group number and description. Every property is set in a constructor
 * and only subclasses can change it afterwards.
 */
using UaidReader.Common;
using UaidReader.Core.Model;

namespace UaidReader.Abstraction
{
  public class MrtdDocumentEventArgs : System.EventArgs
  {
    public DocumentType Type { get; protected set; }

    public MrtdDocumentEventArgs(DocumentType __type)
    {
      Type = __type;
    }

  }
  public class MrtdReaderStatusEventArgs : System.EventArgs
  {
    public EF_ReaderStatus Status { get; protected set; }

    public int DataGropNumber { get; protected set; }

    public string Description { get; protected set; }

    public MrtdReaderStatusEventArgs(EF_ReaderStatus __status, int dg, string descr)
    {
      Status = __status;
      DataGropNumber = dg;
      Description = descr;
    }
  }


}
