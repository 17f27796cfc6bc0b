/*
 * Small interfaces that each expose one slice of a document's data: native and Eng personal
 * details, fingerprint and facial images, registration places, marriages, registration tax,
 * displayed portrait and signature, authority signature and issuing details. A document model can
 * implement any combination of them. Image and signature slices are raw byte arrays, while
 * registration places and marriages come as collection models.
 */
using UaidReader.Abstraction;
using System;
using UaidReader.Model;

namespace UaidReader.Abstraction
{
  public interface IPersonalDetails
  {
    string FirstNameNative { get; set; }
    string LastNameNative { get; set; }
    string MiddleNameNative { get; set; }

    string PalaceOfBirth { get; set; }
    string PalaceOfBirthEng { get; set; }

    string RegistryNumber { get; set; }

    string PlaceOfWork { get; set; }
    string PlaceOfWorkEng { get; set; }

    string Profession { get; set; }
    string ProfessionEng { get; set; }

    string Position { get; set; }
    string PositionEng { get; set; }
  }

  public interface IFingerprintImage
  {
    Fingerprints FingerprintsImage { get; set; }

  }

  public interface IFacialImage
  {
    byte[] FacialImageBuffer { get; set; }
  }

  public interface IRegistrationPlaces
  {
    Registrations RegistrationPlaces { get; set; }
    /// <summary>
    /// No setter here, so callers change the places only by assigning RegistrationPlaces.
    /// </summary>
    DateValue LastRegistrationPlace { get; }
  }
  public interface IMarriages
  {
    Marriages Marriages { get; set; }
    /// <summary>
    /// Get-only like LastRegistrationPlace, so only Marriages is assignable through this interface.
    /// </summary>
    DateValue LastMarriage { get; }
  }

  public interface IRegistrationTax
  {
    /// <summary>
    /// Its ToString turns the valid, rejected and number fields into display text.
    /// </summary>
    UaidReader.Core.Model.RegistrationTaxModel RegistrationTax { get; set; }

  }

  public interface IDisplayedPortrait
  {
    byte[] PhotoBuffer { get; set; }
  }

  public interface IDisplayedSignature
  {
    byte[] SignBuffer { get; set; }

  }

  public interface IAuthoritySignature
  {
    byte[] AuthoritySignBuffer { get; set; }
  }
  public interface IDocumentDetails
  {
    string Authority { get; set; }
    string AuthorityEng { get; set; }
    DateTime DateOfIssue { get; set; }
    string PlaceOfIssue { get; set; }
    string PlaceOfIssueEng { get; set; }
    string BasisOfIssue { get; set; }

  }
}
