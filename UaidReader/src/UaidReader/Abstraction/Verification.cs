/*
 * Verification contract and its results. SOD or DSTU signature bytes load into an
 * ISignatureInformation, and a data group identified by its sfi can be matched or verified. Each
 * result carries a ValidState of None, Verified or Error, an Error text, certificate issuer and
 * subject fields, serial number and signing time.
 */
using System.Threading.Tasks;
using UaidReader.Model;

namespace UaidReader.Abstraction
{
  public enum ValidState { None, Verified, Error }

  public interface IVerificationContext
  {
    Task<ISignatureInformation> LoadSodAsync(byte[] SigBuffer);
    Task<ISignatureInformation> LoadDstuAsync(byte[] SigBuffer);
    /// <summary>
    /// Returns only a bool, while VerifyDataGroupAsync returns the full signature information.
    /// </summary>
    Task<bool> MatchDataGroupAsync(int sfi, byte[] dataGroupBuffer);
    Task<ISignatureInformation> VerifyDataGroupAsync(int sfi, byte[] dataGroupBuffer);
  }

  public interface ISODInfo
  {
    ISignatureInformation Signature { get; set; }
  }

  public interface ISignatureInformation
  {
    ValidState State { get;  }
    string Error { get;  }
    string Issuer { get;  }
    string IssuerCN { get;  }
    string SerialNumber { get;  }
    string Subject { get;  }
    string SubjectCN { get;  }
    string SubjectOrg { get;  }
    string SubjectOrgUnit { get;  }
    string SubjectTitle { get;  }
    string SubjectLocality { get;  }
    string SubjectFullName { get;  }
    string SubjectEDRPOUCode { get;  }
    System.DateTime SignTime { get;  }
  }
}
