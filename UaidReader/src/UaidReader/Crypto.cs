/*
 * Static entry point for cryptographic objects: the platform assigns Provider, and each Create
 * method asks it for a new object of one kind. Provider must be set before the first Create call.
 * If it is unset or returns null, the method throws ArgumentNullException named Provider instead
 * of returning null, so callers never receive a null object.
 */
namespace UaidReader
{
    using System;
    using UaidReader.Abstraction;

    public static class Crypto
    {
        // Записать в свойство платформо-специфичный провайдер.
        public static ICryptoProvider Provider { get; set; }

        public static IDES CreateDes()
        {
            // The null-conditional call folds an unset Provider and a null result into a single
            // check.
            var result = Provider?.CreateDes();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        /// <summary>
        /// CreateSha1 and CreateSha256 share the IHash type; the provider method called decides the
        /// algorithm.
        /// </summary>
        public static IHash CreateSha1()
        {
            var result = Provider?.CreateSha1();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static ITripleDES CreateTripleDes()
        {
            var result = Provider?.CreateTripleDes();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        /// <summary>
        /// CreateDH, CreateECDH and CreateECDH_PACE all return IDHGenerator; which generator each
        /// gives depends on the matching provider method.
        /// </summary>
        public static IDHGenerator CreateDH()
        {
            var result = Provider?.CreateDH();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static IDHGenerator CreateECDH()
        {
            var result = Provider?.CreateECDH();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static IDHGenerator CreateECDH_PACE()
        {
            var result = Provider?.CreateECDH_PACE();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static IAES CreateAes()
        {
            var result = Provider?.CreateAes();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static IHash CreateSha256()
        {
            var result = Provider?.CreateSha256();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        /// <summary>
        /// CreateMac and CreateRMac both return IMAC but call different provider methods.
        /// </summary>
        public static IMAC CreateMac()
        {
            var result = Provider?.CreateMac();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }

        public static IMAC CreateRMac()
        {
            var result = Provider?.CreateRMac();
            if (result == null)
            {
                throw new ArgumentNullException("Provider");
            }
            return result;
        }
    }
}
