/*
 * Main holder fields of a document: type, Government and number, Eng first and last names, birth
 * date, sex, nationality, expiry and issue dates, registry number and the MRZ text.
 */
using UaidReader.Common;
using System;

namespace UaidReader.Abstraction
{
  public interface IPersonalData
  {
    DocumentType Type { get; set; }

    string Government { get; set; }
    string Number { get; set; }

    string FirstNameEng { get; set; }
    string LastNameEng { get; set; }

    DateTime Birth { get; set; }
    SexType Sex { get; set; }
    string Nationality { get; set; }

    DateTime Expiry { get; set; }

    DateTime DateOfIssue { get; set; }
    string RegistryNumber { get; set; }

    string MRZ { get; set; }
  }
}
