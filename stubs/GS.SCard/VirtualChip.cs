// Stand-in for the card reader device: the virtual chip in the virtual reader (card image folder).
using System;

namespace GS.SCard
{
    public class VirtualChip
    {
        public VirtualChip(string folder)
        {
        }

        internal void Reset()
        {
        }

        internal byte[] Transmit(byte[] command)
        {
            return new byte[] { 0x6D, 0x00 };
        }
    }
}
