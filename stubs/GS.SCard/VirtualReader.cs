// Stand-in for the card reader device: the one virtual reader and the card in it, with the control
// surface for tests (plug/unplug the reader, insert/remove the card). The environment variable
// GS_SCARD_CARD=<card image folder> puts that card in the reader when the program starts.
using System;

namespace GS.SCard
{
    public static class VirtualReader
    {
        public const string CardVariable = "GS_SCARD_CARD";

        public static string ReaderName { get; set; } = "Virtual Card Reader 0";

        static readonly object sync = new object();
        static bool readerPresent = true;
        static VirtualChip card;

        static VirtualReader()
        {
            string folder = Environment.GetEnvironmentVariable(CardVariable);
            if (!string.IsNullOrEmpty(folder)) card = new VirtualChip(folder);
        }

        public static bool ReaderPresent
        {
            get { lock (sync) return readerPresent; }
        }

        public static bool CardPresent
        {
            get { lock (sync) return readerPresent && card != null; }
        }

        /// <summary>The card in the reader (null when none).</summary>
        public static VirtualChip Card
        {
            get { lock (sync) return card; }
        }

        public static void PlugReader()
        {
            lock (sync) readerPresent = true;
        }

        public static void UnplugReader()
        {
            lock (sync) readerPresent = false;
        }

        /// <summary>Puts the card image of the folder in the reader.</summary>
        public static VirtualChip InsertCard(string folder)
        {
            var chip = new VirtualChip(folder);
            InsertCard(chip);
            return chip;
        }

        public static void InsertCard(VirtualChip chip)
        {
            lock (sync) card = chip;
        }

        public static void RemoveCard()
        {
            lock (sync) card = null;
        }

        internal static Session Open()
        {
            lock (sync)
            {
                if (!readerPresent || card == null) return null;
                card.Reset();
                return new Session(card);
            }
        }

        /// <summary>A connection to the card; it ends when the card or the reader goes.</summary>
        internal class Session
        {
            readonly VirtualChip chip;
            bool closed;

            internal Session(VirtualChip chip)
            {
                this.chip = chip;
            }

            internal byte[] Transmit(byte[] command)
            {
                lock (sync)
                {
                    if (closed || !readerPresent || card != chip) return null;
                }
                lock (chip) return chip.Transmit(command);
            }

            internal void Close()
            {
                closed = true;
            }
        }
    }
}
