/*
 * Bindable model of a registration tax record: validity, number and rejection details, each set
 * through SetProperty, with display text from ToString.
 */
using System;
using UaidReader.Common;

namespace UaidReader.Core.Model
{
  public class RegistrationTaxModel : BindableBase
  {
    bool isValid;
    string number;
    bool isRejected;
    string rejectionNumber;
    DateTime rejectionDate;

    public bool IsValid { get => isValid; set => SetProperty(ref isValid, value); }
    public string Number { get => number; set => SetProperty(ref number, value); }

    public bool IsRejected { get => isRejected; set => SetProperty(ref isRejected, value); }
    public string RejectionNumber { get => rejectionNumber; set => SetProperty(ref rejectionNumber, value); }
    public DateTime RejectionDate { get => rejectionDate; set => SetProperty(ref rejectionDate, value); }

    /// <summary>
    /// Not valid gives "Відсутній". Valid and not rejected gives Number, which may be null. Valid
    /// and rejected gives the rejection number and date on two lines, or "Відмова" when the number
    /// is blank.
    /// </summary>
    public override string ToString()
    {
      if (isValid)
      {
        if (isRejected)
        {
          return !String.IsNullOrWhiteSpace(rejectionNumber) ? $"№: {rejectionNumber}\nДата: {rejectionDate.ToString("dd MM yyyy")}" : "Відмова";
        }
        else
          return number;
      }
      else
        return "Відсутній";
    }
  }
}
