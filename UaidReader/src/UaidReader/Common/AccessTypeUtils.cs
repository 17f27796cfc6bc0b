/*
 * Maps each PACE access type to its reference byte; any other value throws.
 */
using System;

namespace UaidReader.Common
{
    /// <summary>
    /// Extention methods for <see cref="AccessType"/>
    /// </summary>
    public static class AccessTypeUtils
    {
        /// <summary>
        /// Return access property byte for ref
        /// </summary>
        public static byte ToByte(this AccessType accessType)
        {
            switch (accessType)
            {
                case AccessType.PaceMrz:
                    return 0x01;
                case AccessType.PaceCan:
                    return 0x02;
                case AccessType.PacePin1:
                    return 0x03;
                case AccessType.PacePin2:
                    // The second PIN and PUK differ from the first only by the high bit: 0x83 is
                    // 0x03 with 0x80 set, and 0x84 is 0x04 with 0x80 set.
                    return 0x83;
                case AccessType.PacePuk1:
                    return 0x04;
                case AccessType.PacePuk2:
                    return 0x84;
                default:
                    throw new Exception("not support AccessType");
            }
        }
    }
}
