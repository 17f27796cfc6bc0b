/*
 * Pairs an object identifier, read as arc numbers, with an application-tag-19 bit string whose
 * BitArray order BitStringAttribute reverses.
 */
using System;
using System.Collections;

namespace Asn1
{
    using Asn1.Attributes;
    public class CVHolderAuthorization
    {        
        [ObjectId]
        public int[] Alg { get; set; }

        // BSI TR-03110 Version 2.21 chapter C.4
        public const int AUTHORIZATION_IS_ROLE_DVOD_BIT = 0;
        public const int AUTHORIZATION_IS_ROLE_DVOF_BIT = 1;

        [BSIBitString(19)]
        public BitArray Authorization { get; set; }
    }
}
