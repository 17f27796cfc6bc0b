// Stand-in tool (card maker for the virtual chip): writes a card image folder for stubs/GS.SCard
// from a short text description ("KEY: value" lines, see samples/*.txt), signing with keys it makes
// each run. It writes the CSCA and record-signer certificates (DER, <sha1hex>.crt) into the given
// certificates folder and the CV certificates with the terminal key into <outFolder>/terminal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace CardMaker
{
    public class Description
    {
        readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public Description(string text)
        {
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
            {
                int i = line.IndexOf(':');
                if (i > 0) items.Add(new KeyValuePair<string, string>(line.Substring(0, i).Trim().ToUpperInvariant(), line.Substring(i + 1).Trim()));
            }
        }

        public static Description Load(string path) => new Description(File.ReadAllText(path));

        public string this[string key] => items.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();

        public IEnumerable<string> All(string key) => items.Where(p => p.Key == key).Select(p => p.Value);

        public string Mrz => string.Concat(All("MRZ"));

        /// <summary>Document number, birth date and expiry date, each with its check digit.</summary>
        public string MrzInformation
        {
            get
            {
                var l = All("MRZ").ToArray();
                return l[0].Length == 44 ? l[1].Substring(0, 10) + l[1].Substring(13, 7) + l[1].Substring(21, 7)
                    : l[0].Substring(5, 10) + l[1].Substring(0, 7) + l[1].Substring(8, 7);
            }
        }
    }

    public static class Maker
    {
        public const string TerminalFolder = "terminal";
        const string PaceOid = "0.4.0.127.0.7.2.2.4.2.", CaOid = "0.4.0.127.0.7.2.2.3.";

        /// <summary>Makes the card image of the description file; returns the description.</summary>
        public static Description Make(string descriptionFile, string outFolder, string certFolder)
        {
            var d = Description.Load(descriptionFile);
            Make(d, outFolder, certFolder);
            return d;
        }

        public static void Make(Description d, string outFolder, string certFolder)
        {
            Directory.CreateDirectory(outFolder);
            Directory.CreateDirectory(certFolder);
            var files = new SortedDictionary<int, byte[]>();
            var config = new StringBuilder();
            void Cfg(string k, string v) { if (!string.IsNullOrEmpty(v)) config.Append(k).Append('=').Append(v).Append('\n'); }
            Cfg("CAN", d["CAN"]);
            Cfg("PIN", d["PIN"]);
            Cfg("PUK", d["PUK"]);
            Cfg("PIN_TRIES", d["PIN_TRIES"]);
            Cfg("MRZ_INFO", d.MrzInformation);

            // X.509: CSCA -> Document Signer, DSTU signer, record signer (serial ends with keyId).
            var cscaKey = Pki.EcKey();
            var csca = Pki.Certificate("C=UA,O=State Migration Service of Ukraine (test),CN=CSCA Ukraine (test)", cscaKey, null, null, true);
            var dsKey = Pki.EcKey();
            var ds = Pki.Certificate("C=UA,O=State Migration Service of Ukraine (test),CN=Document Signer (test)", dsKey, csca, cscaKey.Private, false);
            var dstuKey = Pki.EcKey();
            var dstu = Pki.Certificate("C=UA,L=Kyiv,O=Polygraph Combine Ukraina (test),OU=Personalisation,T=Operator,CN=DSTU Signer (test),SERIALNUMBER=UA-0000001", dstuKey, csca, cscaKey.Private, false);
            var recKey = Pki.EcKey();
            var keyId = Pki.Bytes(8);
            var rec = Pki.Certificate("C=UA,O=State Migration Service of Ukraine (test),CN=Records Signer (test)", recKey, csca, cscaKey.Private, false,
                new byte[] { 0x21 }.Concat(Pki.Bytes(7)).Concat(keyId).ToArray());
            foreach (var c in new[] { csca, rec }) WriteCertificate(certFolder, c);

            // Data groups.
            files[0x01] = Der.T(0x61, Der.T(0x5F1F, Der.S(d.Mrz)));
            files[0x02] = Der.T(0x75, Biometric(0x02, 1, 100));
            int fingers = int.TryParse(d["FINGERPRINTS"], out int f) ? f : 0;
            if (fingers > 0) files[0x03] = Der.T(0x63, Biometric(0x08, fingers, 200));
            files[0x05] = Der.T(0x65, Der.T(0x02, new byte[] { 1 }), Der.T(0x5F40, Png.Make(36, 48, 2)));
            files[0x07] = Der.T(0x67, Der.T(0x02, new byte[] { 1 }), Der.T(0x5F43, Png.Make(60, 20, 3)));
            if (d["NAME"] != null)
            {
                string[] n = Pair(d["NAME"], '|'), e = Pair(d["NAME_ENG"], '|');
                var middle = d["MIDDLE_NAME"];
                files[0x0B] = Der.T(0x6B,
                    Der.T(0x5C, new byte[] { 0x5F, 0x0E, 0x5F, 0x10, 0x5F, 0x2B, 0x5F, 0x11 }),
                    Der.T(0x5F0E, Der.S($"{n[0]}<{n[1]}<<{e[0]}<{e[1]}")),
                    middle == null ? new byte[0] : Der.T(0xA0, Der.T(0x02, new byte[] { 1 }), Der.T(0x5F0F, Der.S(middle))),
                    Der.T(0x5F10, Der.S(d["REGISTRY_NUMBER"])),
                    Der.T(0x5F2B, Der.S(Date(d["BIRTH_DATE"]))),
                    Der.T(0x5F13, Der.S(Both(d["PROFESSION"]))),
                    Der.T(0x5F14, Der.S(Both(d["POSITION"]))),
                    Der.T(0x5F11, Der.S(Both(d["BIRTH_PLACE"] ?? d["WORK_PLACE"]))));
            }
            if (d["AUTHORITY"] != null)
                files[0x0C] = Der.T(0x6C,
                    Der.T(0x5C, new byte[] { 0x5F, 0x19, 0x5F, 0x26, 0x5F, 0x1B }),
                    Der.T(0x5F1B, Der.S(d["BASIS"])),
                    Der.T(0x5F19, Der.S(Both(d["AUTHORITY"], false) + "<<" + Both(d["ISSUE_PLACE"], false))),
                    Der.T(0x5F26, Der.S(Date(d["ISSUE_DATE"]))));
            files[0x0D] = Der.T(0x6D, Pki.Cms("1.2.840.113549.1.7.1", Der.S("DSTU " + d.Mrz), dstu, dstuKey.Private));

            // Chip authentication key and DG14, PACE in EF.CardAccess.
            string pace = d["PACE"] ?? "AES128", ca = d["CA"] ?? "ECDH-AES128";
            string paceOid = PaceOid + (pace == "3DES" ? "1" : pace == "AES256" ? "4" : "2");
            var paceInfo = Der.T(0x30, Der.Oid(paceOid), Der.T(0x02, new byte[] { 2 }), Der.T(0x02, new byte[] { 13 }));
            var infos = new List<byte[]>();
            if (ca.StartsWith("DH"))
            {
                var x = new BigInteger(Pki.DhQ.BitLength - 1, Pki.Random).Add(BigInteger.Two);
                var y = Pki.DhG.ModPow(x, Pki.DhP);
                Cfg("CA", "DH");
                Cfg("CA_KEY", x.ToString(16));
                var alg = Der.T(0x30, Der.Oid("1.2.840.10046.2.1"), Der.T(0x30, Der.T(0x02, Pki.DhP.ToByteArray()), Der.T(0x02, Pki.DhG.ToByteArray()), Der.T(0x02, Pki.DhQ.ToByteArray())));
                infos.Add(Der.T(0x30, Der.Oid("0.4.0.127.0.7.2.2.1.1"), Der.T(0x30, alg, Der.T(0x03, new byte[] { 0 }, Der.T(0x02, y.ToByteArray())))));
                infos.Add(Der.T(0x30, Der.Oid(CaOid + "1.1"), Der.T(0x02, new byte[] { 1 })));
            }
            else if (ca != "NONE")
            {
                var k = Pki.EcKey(true);
                Cfg("CA", "ECDH");
                Cfg("CA_KEY", Pki.Private(k).ToString(16));
                var alg = Der.T(0x30, Der.Oid("1.2.840.10045.2.1"), Der.Oid("1.3.36.3.3.2.8.1.1.7"));
                infos.Add(Der.T(0x30, Der.Oid("0.4.0.127.0.7.2.2.1.2"), Der.T(0x30, alg, Der.T(0x03, new byte[] { 0 }, Pki.Point(k)))));
                infos.Add(Der.T(0x30, Der.Oid(CaOid + (ca == "ECDH-3DES" ? "2.1" : "2.2")), Der.T(0x02, new byte[] { 1 })));
            }
            if (fingers > 0) infos.Add(Der.T(0x30, Der.Oid("0.4.0.127.0.7.2.2.2"), Der.T(0x02, new byte[] { 1 })));
            if (infos.Count > 0) files[0x0E] = Der.T(0x6E, Der.T(0x31, infos.ToArray()));
            if (pace != "NONE") File.WriteAllBytes(Path.Combine(outFolder, "CardAccess"), Der.T(0x31, paceInfo));

            // EF.SOD over DG1..DG14.
            var hashes = files.Select(p => Der.T(0x30, Der.T(0x02, new[] { (byte)p.Key }), Der.T(0x04, Sha256(p.Value)))).ToArray();
            var lds = Der.T(0x30, Der.T(0x02, new byte[] { 0 }), Der.T(0x30, Der.Oid("2.16.840.1.101.3.4.2.1")), Der.T(0x30, hashes));
            files[0x1D] = Der.T(0x77, Pki.Cms("2.23.136.1.1.1", lds, ds, dsKey.Private));

            // EF.COM lists the data groups.
            var tags = new Dictionary<int, byte> { { 1, 0x61 }, { 2, 0x75 }, { 3, 0x63 }, { 5, 0x65 }, { 7, 0x67 }, { 0x0B, 0x6B }, { 0x0C, 0x6C }, { 0x0D, 0x6D }, { 0x0E, 0x6E } };
            files[0x1E] = Der.T(0x60, Der.T(0x5F01, Der.S("0107")), Der.T(0x5F36, Der.S("040000")),
                Der.T(0x5C, files.Keys.Where(tags.ContainsKey).Select(k => tags[k]).ToArray()));

            // DG32-34: signed records, newest first.
            byte[] Record(int tag, byte[] notation)
            {
                return Der.T(tag, notation, Der.T(0x30, Der.Oid("1.2.840.10045.4.3.2")), Der.T(0x03, new byte[] { 0 }, Pki.SignDer(recKey.Private, notation)));
            }
            var aki = Der.T(0x30, Der.T(0x80, keyId));
            byte[] Notes(string key, int tag) => d.All(key).Reverse().Select(r => Pair(r, '|'))
                .SelectMany(r => Record(tag, Der.T(0x30, Der.T(0x04, Der.S(r[1].Replace(' ', '<'))), Der.T(0x5F26, Der.S(Date(r[0]))), aki))).ToArray();
            if (d["REGISTRATION"] != null) files[0x20] = Notes("REGISTRATION", 0x7F20);
            if (d["MARRIAGE"] != null) files[0x21] = Notes("MARRIAGE", 0x7F21);
            if (d["TAX"] != null)
                files[0x22] = Record(0x7F22, Der.T(0x30, Der.T(0x81, Der.S(d["TAX"])), aki));
            else if (d["TAX_REFUSAL"] != null)
            {
                var r = Pair(d["TAX_REFUSAL"], '|');
                files[0x22] = Record(0x7F22, Der.T(0x30, Der.T(0xA2, Der.T(0x04, Der.S(r[0])), Der.T(0x5F26, Der.S(Date(r[1])))), aki));
            }

            // Terminal authentication: CVCA -> DV -> terminal (inspection system).
            if (fingers > 0)
            {
                string country = "UA", cvcaName = country + "CVCA00001", dvName = country + "DV000001", isName = country + "IS000001";
                files[0x1C] = Der.T(0x42, Der.S(cvcaName));
                var cvcaKey = Pki.EcKey(true);
                var dvKey = Pki.EcKey(true);
                var isKey = Pki.EcKey(true);
                var terminal = Path.Combine(outFolder, TerminalFolder);
                Directory.CreateDirectory(terminal);
                File.WriteAllBytes(Path.Combine(terminal, cvcaName + ".cvcert"), Pki.CvCertificate(cvcaName, cvcaName, cvcaKey, Pki.Private(cvcaKey), 0xC0));
                File.WriteAllBytes(Path.Combine(terminal, dvName + ".cvcert"), Pki.CvCertificate(cvcaName, dvName, dvKey, Pki.Private(cvcaKey), 0x80));
                File.WriteAllBytes(Path.Combine(terminal, isName + ".cvcert"), Pki.CvCertificate(dvName, isName, isKey, Pki.Private(dvKey), 0x00));
                File.WriteAllText(Path.Combine(terminal, isName + ".key"), Pki.Private(isKey).ToString(16));
                Cfg("CVCA_NAME", cvcaName);
                Cfg("CVCA_KEY", Hex(Pki.Point(cvcaKey)));
            }

            foreach (var p in files) File.WriteAllBytes(Path.Combine(outFolder, p.Key.ToString("X2")), p.Value);
            File.WriteAllText(Path.Combine(outFolder, "card.txt"), config.ToString());
        }

        /// <summary>DG2/DG3 contents: 7F61 {02 count, 7F60 {A1 header, 5F2E (46-byte record header || image)}...}.</summary>
        static byte[] Biometric(byte type, int count, int seed)
        {
            var templates = Enumerable.Range(0, count).Select(i =>
            {
                var image = Png.Make(type == 0x02 ? 48 : 40, type == 0x02 ? 64 : 40, seed + i);
                var header = new byte[46];
                Encoding.ASCII.GetBytes(type == 0x02 ? "FAC\0010\0" : "FIR\0010\0").CopyTo(header, 0);
                int total = header.Length + image.Length;
                new[] { (byte)(total >> 24), (byte)(total >> 16), (byte)(total >> 8), (byte)total }.CopyTo(header, 8);
                header[13] = 1;
                return Der.T(0x7F60, Der.T(0xA1, Der.T(0x80, new byte[] { 1, 1 }), Der.T(0x87, new[] { type }), Der.T(0x8A, new byte[] { 0, 8 })),
                    Der.T(0x5F2E, header, image));
            });
            return Der.T(0x7F61, new[] { Der.T(0x02, new[] { (byte)count }) }.Concat(templates).ToArray());
        }

        static string[] Pair(string value, char separator)
        {
            var p = (value ?? "").Split(separator);
            return new[] { p[0].Trim(), p.Length > 1 ? p[1].Trim() : "" };
        }

        /// <summary>"native | english" as stored: native/english with '<' for spaces.</summary>
        static string Both(string value, bool filler = true)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var p = Pair(value, '|');
            var s = p[1].Length > 0 ? p[0] + "/" + p[1] : p[0];
            return filler ? s.Replace(' ', '<') : s;
        }

        static string Date(string value) => (value ?? "").Replace("-", "").Trim();

        static byte[] Sha256(byte[] data)
        {
            var sha = new Sha256Digest();
            var h = new byte[32];
            sha.BlockUpdate(data, 0, data.Length);
            sha.DoFinal(h, 0);
            return h;
        }

        static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("X2")));

        /// <summary>As the program's CertificateStorage.Add stores it: DER as &lt;SHA-1 hex&gt;.crt.</summary>
        public static void WriteCertificate(string folder, X509Certificate certificate)
        {
            var der = certificate.GetEncoded();
            var sha = new Sha1Digest();
            var h = new byte[20];
            sha.BlockUpdate(der, 0, der.Length);
            sha.DoFinal(h, 0);
            File.WriteAllBytes(Path.Combine(folder, Hex(h) + ".crt"), der);
        }
    }
}
