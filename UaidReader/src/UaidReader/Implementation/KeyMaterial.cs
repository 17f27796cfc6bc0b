using UaidReader.Common;

namespace UaidReader.Implementation
{
    /// <summary>
    /// The secret that opens a session with the card, with the access type it is used for.
    /// </summary>
    public abstract class KeyMaterial
    {
        public AccessType Access { get; protected set; }
    }

    /// <summary>
    /// BAC key from the MRZ: document number (10 characters with its check digit), dates of birth
    /// and expiry (7 characters each with their check digits).
    /// </summary>
    public class BacKeyMaterial : KeyMaterial
    {
        public string Number { get; private set; }
        public string BirthDate { get; private set; }
        public string ExpiryDate { get; private set; }

        public BacKeyMaterial(string number, string birthDate, string expiryDate)
        {
            Access = AccessType.BacMrz;
            Number = number;
            BirthDate = birthDate;
            ExpiryDate = expiryDate;
        }

        /// <summary>
        /// MRZ information used to derive the key: number, birth date and expiry, each with its
        /// check digit.
        /// </summary>
        public string MrzInformation => Number + BirthDate + ExpiryDate;
    }

    /// <summary>
    /// PACE password: a CAN, PIN or PUK, or the MRZ information for PaceMrz.
    /// </summary>
    public class PaceKeyMaterial : KeyMaterial
    {
        public string Password { get; private set; }

        public PaceKeyMaterial(string password, AccessType access)
        {
            Password = password;
            Access = access;
        }
    }
}
