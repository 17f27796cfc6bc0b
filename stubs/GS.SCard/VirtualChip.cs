// Stand-in for the card reader device: the virtual chip in the virtual reader. It holds a card image
// (a folder: one file per EF named by its SFI in hex, "CardAccess" for the MF file, and card.txt with
// CAN, PIN, PUK, tries, MRZ information and the chip keys) and answers the commands the project sends:
// SELECT, READ BINARY, BAC, PACE GM-ECDH (brainpoolP256r1), secure messaging 3DES/AES, change PIN,
// chip authentication (ECDH/DH) and terminal authentication (DG3 readable only after it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace GS.SCard
{
    public class VirtualChip
    {
        public const string ConfigFile = "card.txt";
        static readonly byte[] Aid = { 0xA0, 0x00, 0x00, 0x02, 0x47, 0x10, 0x01 };
        const int MaxPinTries = 3, MaxPukTries = 10;

        readonly Dictionary<int, byte[]> files = new Dictionary<int, byte[]>();
        readonly byte[] cardAccess;
        readonly string mrzInfo;
        readonly BigInteger caKey;
        readonly bool caDh;
        readonly ECPoint cvcaKey;
        readonly string cvcaName;

        public string Can { get; private set; }
        public string Pin { get; private set; }
        public string Puk { get; private set; }
        public int PinTries { get; private set; }
        public int PukTries { get; private set; }

        // Session state, cleared by Reset (a new connection).
        bool appSelected, taDone;
        byte[] current, challenge, idPicc, caPcd;
        Sm sm;
        Cipher paceCipher, caCipher;
        byte[] paceOid, nonce;
        int paceRef, sessionRef;
        BigInteger mapKey, ephKey;
        ECPoint generator, pcdKey, piccKey;
        byte[] ksEnc, ksMac;
        ECPoint trustKey, terminalKey;
        string trustName;
        readonly Dictionary<string, ECPoint> verified = new Dictionary<string, ECPoint>();

        public VirtualChip(string folder)
        {
            var cfg = File.ReadAllLines(Path.Combine(folder, ConfigFile))
                .Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            string Get(string key) => cfg.TryGetValue(key, out var v) ? v : null;
            Can = Get("CAN");
            Pin = Get("PIN");
            Puk = Get("PUK");
            PinTries = int.TryParse(Get("PIN_TRIES"), out var t) ? t : MaxPinTries;
            PukTries = int.TryParse(Get("PUK_TRIES"), out t) ? t : MaxPukTries;
            mrzInfo = Get("MRZ_INFO");
            caDh = Get("CA") == "DH";
            if (Get("CA_KEY") != null) caKey = new BigInteger(Get("CA_KEY"), 16);
            cvcaName = Get("CVCA_NAME");
            if (Get("CVCA_KEY") != null) cvcaKey = ChipCrypto.Point(Hex(Get("CVCA_KEY")));
            foreach (var path in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(path);
                if (name == "CardAccess") cardAccess = File.ReadAllBytes(path);
                else if (name.Length == 2 && int.TryParse(name, System.Globalization.NumberStyles.HexNumber, null, out int sfi))
                    files[sfi] = File.ReadAllBytes(path);
            }
        }

        static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();

        internal void Reset()
        {
            appSelected = taDone = false;
            current = challenge = idPicc = caPcd = paceOid = nonce = null;
            sm = null;
            sessionRef = paceRef = 0;
            trustKey = terminalKey = null;
            verified.Clear();
        }

        static byte[] Sw(int sw, byte[] data = null) => (data ?? new byte[0]).Concat(new[] { (byte)(sw >> 8), (byte)sw }).ToArray();

        internal byte[] Transmit(byte[] apdu)
        {
            try
            {
                if (apdu.Length < 4) return Sw(0x6700);
                byte cla = apdu[0], ins = apdu[1], p1 = apdu[2], p2 = apdu[3];
                ParseBody(apdu, out byte[] data, out int le);
                if ((cla & 0x0C) != 0x0C)
                {
                    // A plain command ends a secure messaging session.
                    sm = null;
                    var plain = Process(ins, p1, p2, data, le);
                    return Sw(plain.Item2, plain.Item1);
                }
                if (sm == null) return Sw(0x6987);
                var session = sm;
                if (!session.Unwrap(apdu, data, out byte[] plainData, out le))
                {
                    sm = null;
                    return Sw(0x6988);
                }
                var res = Process(ins, p1, p2, plainData, le);
                return session.Wrap(res.Item1, res.Item2);
            }
            catch (Exception)
            {
                return Sw(0x6F00);
            }
        }

        static void ParseBody(byte[] apdu, out byte[] data, out int le)
        {
            data = new byte[0];
            le = -1;
            if (apdu.Length == 5) { le = apdu[4]; return; }
            if (apdu.Length < 5) return;
            int lc = apdu[4], off = 5;
            if (lc == 0 && apdu.Length > 7)
            {
                lc = apdu[5] << 8 | apdu[6];
                off = 7;
            }
            data = apdu.Skip(off).Take(lc).ToArray();
            // Only a one-byte Le is read after the data, so an extended-length command's two-byte
            // Le gives the value of its first byte alone, unlike ISO 7816-4 extended APDUs.
            if (apdu.Length > off + lc) le = apdu[off + lc];
        }

        Tuple<byte[], int> Ok(byte[] data = null) => Tuple.Create(data ?? new byte[0], 0x9000);
        Tuple<byte[], int> Error(int sw) => Tuple.Create(new byte[0], sw);

        Tuple<byte[], int> Process(byte ins, byte p1, byte p2, byte[] data, int le)
        {
            switch (ins)
            {
                case 0xA4:
                    // Only SELECT by AID (P1 04) and of the MF (P1 00) are answered, so SELECT of
                    // an EF by file identifier (P1 02), which ICAO chips support, falls through to
                    // 6A82 and EFs can be reached only through READ BINARY with an SFI.
                    if (p1 == 0x04 && data.SequenceEqual(Aid)) { appSelected = true; current = null; return Ok(); }
                    if (p1 == 0x00 && (data.Length == 0 || data.SequenceEqual(new byte[] { 0x3F, 0x00 }))) { appSelected = false; current = null; return Ok(); }
                    return Error(0x6A82);
                case 0xB0:
                    return ReadBinary(p1, p2, le);
                case 0x84:
                    challenge = ChipCrypto.RandomBytes(8);
                    return Ok(challenge);
                case 0x82:
                    return sm == null ? Bac(data) : TerminalAuthenticate(data);
                case 0x22:
                    return Mse(p1 << 8 | p2, data);
                case 0x2A:
                    return VerifyCertificate(data);
                case 0x86:
                    return sm != null ? ChipAuthenticate(data) : Pace(data);
                case 0x14:
                    return ChangePin(data);
            }
            return Error(0x6D00);
        }

        Tuple<byte[], int> ReadBinary(byte p1, byte p2, int le)
        {
            int offset;
            if ((p1 & 0x80) != 0)
            {
                // The project reads DG32-34 as SFI 0x20-0x22 too, so P1 keeps all seven bits.
                int sfi = p1 & 0x7F;
                byte[] file = null;
                if (!appSelected) file = sfi == 0x1C ? cardAccess : null;
                else if (sm == null) return Error(0x6982);
                else files.TryGetValue(sfi, out file);
                if (file == null) return Error(0x6A82);
                // DG3 is the only file held back until terminal authentication and any verified
                // terminal key unlocks it, whereas an EAC chip also guards DG4 and checks the
                // access rights in the terminal certificate's CHAT.
                if (sfi == 0x03 && appSelected && !taDone) return Error(0x6982);
                current = file;
                offset = p2;
            }
            else
            {
                if (current == null) return Error(0x6986);
                offset = p1 << 8 | p2;
            }
            if (offset >= current.Length) return Error(0x6B00);
            // A missing Le (-1) reads up to 256 bytes just like Le 00, while ISO 7816-4 has a
            // command without Le expect no response data.
            int n = Math.Min(le <= 0 ? 256 : le, current.Length - offset);
            return Ok(current.Skip(offset).Take(n).ToArray());
        }

        // ---- BAC ----
        Tuple<byte[], int> Bac(byte[] data)
        {
            if (challenge == null || mrzInfo == null || data.Length != 40) return Error(0x6300);
            var seed = ChipCrypto.Hash(new Sha1Digest(), Encoding.ASCII.GetBytes(mrzInfo)).Take(16).ToArray();
            byte[] kEnc = ChipCrypto.Kdf(seed, 1, Cipher.TripleDes), kMac = ChipCrypto.Kdf(seed, 2, Cipher.TripleDes);
            byte[] eIfd = data.Take(32).ToArray();
            if (!ChipCrypto.Mac(Cipher.TripleDes, kMac, ChipCrypto.Pad(eIfd, 8)).SequenceEqual(data.Skip(32)))
                return Error(0x6300);
            var s = ChipCrypto.Crypt(false, Cipher.TripleDes, kEnc, null, eIfd);
            byte[] rndIfd = s.Take(8).ToArray(), kIfd = s.Skip(16).ToArray();
            if (!s.Skip(8).Take(8).SequenceEqual(challenge)) return Error(0x6300);
            var kIcc = ChipCrypto.RandomBytes(16);
            var r = challenge.Concat(rndIfd).Concat(kIcc).ToArray();
            var eIcc = ChipCrypto.Crypt(true, Cipher.TripleDes, kEnc, null, r);
            var mIcc = ChipCrypto.Mac(Cipher.TripleDes, kMac, ChipCrypto.Pad(eIcc, 8));
            var kSeed = kIfd.Select((b, i) => (byte)(b ^ kIcc[i])).ToArray();
            var ssc = challenge.Skip(4).Concat(rndIfd.Skip(4)).ToArray();
            sm = new Sm(Cipher.TripleDes, ChipCrypto.Kdf(kSeed, 1, Cipher.TripleDes), ChipCrypto.Kdf(kSeed, 2, Cipher.TripleDes), ssc);
            idPicc = Encoding.ASCII.GetBytes(mrzInfo.Substring(0, 10));
            sessionRef = 0;
            challenge = null;
            return Ok(eIcc.Concat(mIcc).ToArray());
        }

        // ---- MSE ----
        Tuple<byte[], int> Mse(int p1p2, byte[] data)
        {
            var tlv = Tlv.Parse(data);
            switch (p1p2)
            {
                case 0xC1A4:
                    {
                        // Tag 0x84 (the domain parameter ID) is never read, so PACE always runs on
                        // the fixed curve of ChipCrypto whatever the terminal names, and AES-192
                        // (OID kind 3) is turned down.
                        if (!tlv.TryGetValue(0x80, out var oid) || !tlv.TryGetValue(0x83, out var r) || oid.Length != 10) return Error(0x6A80);
                        int kind = oid[9];
                        if (oid[7] != 4 || oid[8] != 2 || kind == 3 || kind < 1 || kind > 4) return Error(0x6A80);
                        int reference = r[0];
                        if (reference == 3 && PinTries == 0 || reference == 4 && PukTries == 0) return Error(0x6983);
                        if (reference < 1 || reference > 4) return Error(0x6A80);
                        paceCipher = kind == 1 ? Cipher.TripleDes : kind == 2 ? Cipher.Aes128 : Cipher.Aes256;
                        paceOid = oid;
                        paceRef = reference;
                        nonce = null;
                        return Ok();
                    }
                case 0x41A4:
                    {
                        if (!tlv.TryGetValue(0x80, out var oid) || oid.Length != 10 || oid[7] != 3 || oid[8] != 2) return Error(0x6A80);
                        if (oid[9] < 1 || oid[9] > 4 || oid[9] == 3) return Error(0x6A80);
                        caCipher = oid[9] == 1 ? Cipher.TripleDes : oid[9] == 2 ? Cipher.Aes128 : Cipher.Aes256;
                        return Ok();
                    }
                case 0x41A6:
                    {
                        // Key agreement through MSE Set KAT works here only for DH and always keys
                        // the new session with 3DES, while ICAO 9303 also allows ECDH this way;
                        // the EC case goes only through General Authenticate.
                        if (!caDh || !tlv.TryGetValue(0x91, out var pk)) return Error(0x6A80);
                        var y = new BigInteger(1, pk);
                        var p = ChipCrypto.DhGroup.P;
                        var z = ChipCrypto.Unsigned(y.ModPow(caKey, p), (p.BitLength + 7) / 8);
                        caPcd = ChipCrypto.Hash(new Sha1Digest(), pk);
                        return SwitchSession(Cipher.TripleDes, z);
                    }
                case 0x81B6:
                    {
                        if (!tlv.TryGetValue(0x83, out var car)) return Error(0x6A80);
                        trustName = Encoding.ASCII.GetString(car);
                        trustKey = trustName == cvcaName ? cvcaKey : verified.TryGetValue(trustName, out var k) ? k : null;
                        return trustKey == null ? Error(0x6A88) : Ok();
                    }
                case 0x81A4:
                    {
                        if (!tlv.TryGetValue(0x83, out var chr)) return Error(0x6A80);
                        terminalKey = verified.TryGetValue(Encoding.ASCII.GetString(chr), out var k) ? k : null;
                        return terminalKey == null ? Error(0x6A88) : Ok();
                    }
            }
            return Error(0x6A86);
        }

        // ---- PACE generic mapping ECDH ----
        Tuple<byte[], int> Pace(byte[] data)
        {
            if (paceOid == null) return Error(0x6985);
            var outer = Tlv.Parse(data);
            if (!outer.TryGetValue(0x7C, out var inner)) return Error(0x6A80);
            var items = Tlv.Parse(inner);
            var curve = ChipCrypto.Curve;
            if (items.Count == 0)
            {
                nonce = ChipCrypto.RandomBytes(16);
                byte[] password = paceRef == 1 ? ChipCrypto.Hash(new Sha1Digest(), Encoding.ASCII.GetBytes(mrzInfo ?? ""))
                    : Encoding.ASCII.GetBytes((paceRef == 2 ? Can : paceRef == 3 ? Pin : Puk) ?? "");
                var kPi = ChipCrypto.Kdf(password, 3, paceCipher);
                return Ok(Tlv.Make(0x7C, Tlv.Make(0x80, ChipCrypto.Crypt(true, paceCipher, kPi, null, nonce))));
            }
            if (nonce == null) return Error(0x6985);
            if (items.TryGetValue(0x81, out var pkMapPcd))
            {
                mapKey = ChipCrypto.RandomScalar();
                var h = ChipCrypto.Point(pkMapPcd).Multiply(mapKey);
                generator = curve.G.Multiply(new BigInteger(1, nonce)).Add(h).Normalize();
                return Ok(Tlv.Make(0x7C, Tlv.Make(0x82, ChipCrypto.Encode(curve.G.Multiply(mapKey)))));
            }
            if (items.TryGetValue(0x83, out var pkPcd))
            {
                if (generator == null) return Error(0x6985);
                ephKey = ChipCrypto.RandomScalar();
                pcdKey = ChipCrypto.Point(pkPcd);
                piccKey = generator.Multiply(ephKey).Normalize();
                var k = ChipCrypto.Unsigned(pcdKey.Multiply(ephKey).Normalize().AffineXCoord.ToBigInteger(), 32);
                ksEnc = ChipCrypto.Kdf(k, 1, paceCipher);
                ksMac = ChipCrypto.Kdf(k, 2, paceCipher);
                return Ok(Tlv.Make(0x7C, Tlv.Make(0x84, ChipCrypto.Encode(piccKey))));
            }
            if (items.TryGetValue(0x85, out var tPcd))
            {
                if (piccKey == null) return Error(0x6985);
                int reference = paceRef;
                // The terminal's token is taken with or without block padding when AES is used,
                // more leniently than ICAO 9303, which computes the AES CMAC token over the
                // unpadded public key.
                if (!Token(piccKey).SequenceEqual(tPcd) && !(paceCipher != Cipher.TripleDes && Token(piccKey, true).SequenceEqual(tPcd)))
                {
                    nonce = null;
                    generator = piccKey = null;
                    // A wrong PIN or PUK only counts down the tries, to no lower than zero; there
                    // is no suspended state at one try left that needs a CAN first, as BSI
                    // TR-03110 eID cards have.
                    if (reference == 3) return Error(0x63C0 | (PinTries = Math.Max(0, PinTries - 1)));
                    if (reference == 4) return Error(0x63C0 | (PukTries = Math.Max(0, PukTries - 1)));
                    return Error(0x6300);
                }
                if (reference == 3) PinTries = MaxPinTries;
                if (reference == 4) PukTries = MaxPukTries;
                var tPicc = Token(pcdKey);
                sm = new Sm(paceCipher, ksEnc, ksMac);
                sessionRef = reference;
                idPicc = ChipCrypto.Unsigned(piccKey.AffineXCoord.ToBigInteger(), 32);
                nonce = null;
                generator = piccKey = null;
                appSelected = false;
                return Ok(Tlv.Make(0x7C, Tlv.Make(0x86, tPicc)));
            }
            return Error(0x6A80);
        }

        byte[] Token(ECPoint key, bool padded = false)
        {
            var pk = Tlv.Make(0x7F49, Tlv.Make(0x06, paceOid).Concat(Tlv.Make(0x86, ChipCrypto.Encode(key))).ToArray());
            if (paceCipher == Cipher.TripleDes || padded) pk = ChipCrypto.Pad(pk, ChipCrypto.BlockSize(paceCipher));
            return ChipCrypto.Mac(paceCipher, ksMac, pk);
        }

        // ---- Change PIN: 81 <PIN> 83 <PUK>, no length bytes ----
        Tuple<byte[], int> ChangePin(byte[] data)
        {
            if (sessionRef != 3 && sessionRef != 4) return Error(0x6982);
            int i83 = Array.IndexOf(data, (byte)0x83);
            if (data.Length < 2 || data[0] != 0x81 || i83 < 2) return Error(0x6A80);
            Pin = Encoding.ASCII.GetString(data, 1, i83 - 1);
            if (data.Length > i83 + 1) Puk = Encoding.ASCII.GetString(data, i83 + 1, data.Length - i83 - 1);
            PinTries = MaxPinTries;
            return Ok();
        }

        // ---- Chip authentication ----
        Tuple<byte[], int> ChipAuthenticate(byte[] data)
        {
            var outer = Tlv.Parse(data);
            if (caDh || !outer.TryGetValue(0x7C, out var inner) || !Tlv.Parse(inner).TryGetValue(0x80, out var pk)) return Error(0x6A80);
            var point = ChipCrypto.Point(pk);
            caPcd = ChipCrypto.Unsigned(point.Normalize().AffineXCoord.ToBigInteger(), 32);
            var z = ChipCrypto.Unsigned(point.Multiply(caKey).Normalize().AffineXCoord.ToBigInteger(), 32);
            return SwitchSession(caCipher, z);
        }

        Tuple<byte[], int> SwitchSession(Cipher cipher, byte[] secret)
        {
            // The answer goes under the old keys; the new session starts with the next command.
            sm = new Sm(cipher, ChipCrypto.Kdf(secret, 1, cipher), ChipCrypto.Kdf(secret, 2, cipher));
            return Ok();
        }

        // ---- Terminal authentication ----
        Tuple<byte[], int> VerifyCertificate(byte[] data)
        {
            if (trustKey == null) return Error(0x6985);
            var top = Tlv.Parse(data);
            if (top.TryGetValue(0x7F21, out var cert)) { data = cert; top = Tlv.Parse(data); }
            var bodyTlv = Tlv.Items(data).FirstOrDefault(t => t.Tag == 0x7F4E);
            if (bodyTlv == null || !top.TryGetValue(0x5F37, out var sig)) return Error(0x6A80);
            var body = bodyTlv.Value;
            // Only the signature and the CAR against the trusted key are checked; effective and
            // expiration dates and the CHAT are not read, and the chip keeps no current date,
            // unlike a TR-03110 chip.
            if (!ChipCrypto.VerifyPlain(trustKey, bodyTlv.Raw, sig)) return Error(0x6300);
            var fields = Tlv.Parse(body);
            if (Encoding.ASCII.GetString(fields[0x42]) != trustName) return Error(0x6300);
            var key = Tlv.Parse(fields[0x7F49]);
            verified[Encoding.ASCII.GetString(fields[0x5F20])] = ChipCrypto.Point(key[0x86]);
            return Ok();
        }

        Tuple<byte[], int> TerminalAuthenticate(byte[] data)
        {
            if (terminalKey == null || challenge == null || caPcd == null || idPicc == null) return Error(0x6985);
            var signed = idPicc.Concat(challenge).Concat(caPcd).ToArray();
            challenge = null;
            if (!ChipCrypto.VerifyPlain(terminalKey, signed, data)) return Error(0x6300);
            taDone = true;
            return Ok();
        }

        /// <summary>Secure messaging (ICAO 9303-11 9.8) on the chip side.</summary>
        class Sm
        {
            readonly Cipher cipher;
            readonly byte[] kEnc, kMac, ssc;
            int Block => ChipCrypto.BlockSize(cipher);

            internal Sm(Cipher cipher, byte[] kEnc, byte[] kMac, byte[] ssc = null)
            {
                this.cipher = cipher;
                this.kEnc = kEnc;
                this.kMac = kMac;
                this.ssc = ssc ?? new byte[ChipCrypto.BlockSize(cipher)];
            }

            void Increment()
            {
                for (int i = ssc.Length - 1; i >= 0 && ++ssc[i] == 0; i--) { }
            }

            byte[] Iv() => cipher == Cipher.TripleDes ? null : ChipCrypto.EncryptBlock(kEnc, ssc);

            byte[] Mac(byte[] m) => ChipCrypto.Mac(cipher, kMac, ChipCrypto.Pad(ssc.Concat(m).ToArray(), Block));

            internal bool Unwrap(byte[] apdu, byte[] body, out byte[] data, out int le)
            {
                data = new byte[0];
                le = -1;
                Increment();
                var header = ChipCrypto.Pad(apdu.Take(4).ToArray(), Block);
                var m = new List<byte>(header);
                byte[] mac = null, enc = null;
                foreach (var item in Tlv.Items(body))
                {
                    if (item.Tag == 0x8E) { mac = item.Value; continue; }
                    m.AddRange(item.Raw);
                    if (item.Tag == 0x87) enc = item.Value.Skip(1).ToArray();
                    else if (item.Tag == 0x85) enc = item.Value;
                    else if (item.Tag == 0x97) le = item.Value.Length == 0 ? -1 : item.Value[item.Value.Length - 1];
                }
                if (mac == null || !Mac(m.ToArray()).SequenceEqual(mac)) return false;
                if (enc != null) data = ChipCrypto.Unpad(ChipCrypto.Crypt(false, cipher, kEnc, Iv(), enc));
                return true;
            }

            internal byte[] Wrap(byte[] data, int sw)
            {
                Increment();
                var r = new List<byte>();
                if (data.Length > 0)
                    r.AddRange(Tlv.Make(0x87, new byte[] { 1 }.Concat(ChipCrypto.Crypt(true, cipher, kEnc, Iv(), ChipCrypto.Pad(data, Block))).ToArray()));
                r.AddRange(Tlv.Make(0x99, new[] { (byte)(sw >> 8), (byte)sw }));
                r.AddRange(Tlv.Make(0x8E, Mac(r.ToArray())));
                return Sw(0x9000, r.ToArray());
            }
        }
    }

    /// <summary>Minimal BER-TLV helpers for the chip.</summary>
    internal class Tlv
    {
        internal int Tag;
        internal byte[] Value, Raw;

        internal static IEnumerable<Tlv> Items(byte[] data)
        {
            int i = 0;
            while (i < data.Length)
            {
                int start = i, tag = data[i++];
                if ((tag & 0x1F) == 0x1F)
                {
                    do tag = tag << 8 | data[i]; while ((data[i++] & 0x80) != 0);
                }
                int len = data[i++];
                if (len > 0x80)
                {
                    int n = len & 0x7F;
                    len = 0;
                    while (n-- > 0) len = len << 8 | data[i++];
                }
                yield return new Tlv { Tag = tag, Value = data.Skip(i).Take(len).ToArray(), Raw = data.Skip(start).Take(i - start + len).ToArray() };
                i += len;
            }
        }

        /// <summary>First value of each tag.</summary>
        internal static Dictionary<int, byte[]> Parse(byte[] data)
        {
            var res = new Dictionary<int, byte[]>();
            foreach (var t in Items(data)) if (!res.ContainsKey(t.Tag)) res[t.Tag] = t.Value;
            return res;
        }

        internal static byte[] Make(int tag, byte[] value)
        {
            var r = new List<byte>();
            if (tag > 0xFF) r.Add((byte)(tag >> 8));
            r.Add((byte)tag);
            int n = value.Length;
            if (n < 0x80) r.Add((byte)n);
            else if (n < 0x100) r.AddRange(new byte[] { 0x81, (byte)n });
            else r.AddRange(new byte[] { 0x82, (byte)(n >> 8), (byte)n });
            r.AddRange(value);
            return r.ToArray();
        }
    }
}
