/*
 * BAC and PACE set-up is replayed against ICAO test vectors. ScriptedCard dequeues one step per
 * command, checks the command's hex when the step gives one, and returns the scripted answer.
 * FixedRandom is installed through CryptoProvider.RandomOverride so that the factories draw the
 * example's terminal values. The returned session is then driven further to check secure messaging
 * and MAC rejection; reading records from an EF and terminal authentication have their own
 * scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BSI.Abstraction;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Common;
using UaidReader.Exceptions;
using UaidReader.Implementation;
using Xunit;

namespace UaidReader.Tests.Crypto
{
    /// <summary>
    /// BAC and PACE through the project's factories and session contexts, replaying the worked
    /// examples of ICAO Doc 9303 Part 11 (appendix D: BAC, appendix G: PACE-GM over ECDH).
    /// </summary>
    public class SecureSessionTests
    {
        static byte[] Hex(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// A card that answers a fixed script; a null command is not compared.
        /// </summary>
        class ScriptedCard : IConnection
        {
            /// <summary>
            /// A command beyond the script finds the queue empty and Dequeue throws, so any extra
            /// exchange fails the test.
            /// </summary>
            readonly Queue<Func<byte[], string>> Steps;
            public ScriptedCard(IEnumerable<Func<byte[], string>> steps) { Steps = new Queue<Func<byte[], string>>(steps); }
            public bool Connected { get; set; } = true;
            public byte[] Transmit(byte[] sendBuffer) => Hex(Steps.Dequeue()(sendBuffer));
            public Task<byte[]> TransmitAsync(byte[] sendBuffer) => Task.FromResult(Transmit(sendBuffer));
            public bool Connect() => true;
            public bool Reconnect() => true;
            public void Disconnect() { }
        }

        /// <summary>
        /// The example's terminal "random" values, in the order they are drawn.
        /// </summary>
        class FixedRandom : SecureRandom
        {
            readonly Queue<string> Values;
            public FixedRandom(params string[] values) { Values = new Queue<string>(values); }
            /// <summary>
            /// Each draw copies the next value into the buffer. The values must therefore follow
            /// the order of draws, and each must fit the requested length.
            /// </summary>
            public override void NextBytes(byte[] buf) => Hex(Values.Dequeue()).CopyTo(buf, 0);
        }

        static Func<byte[], string> Step(string command, string response) => sent =>
        {
            // ToHexString gives uppercase, so expected commands must be written in uppercase hex.
            if (command != null) Assert.Equal(command, Convert.ToHexString(sent));
            return response;
        };

        static IApduContext Card(IEnumerable<Func<byte[], string>> steps)
        {
            // The provider is set before any context is built, because session code reaches it
            // through UaidReader.Crypto.
            UaidReader.Crypto.Provider = new CryptoProvider();
            return new ApduContext(new ScriptedCard(steps));
        }

        // ICAO 9303-11 appendix D: MRZ L898902C<3, 690806 1, 940623 6.
        const string RND_IFD = "781723860C06C226", K_IFD = "0B795240CB7049B01C19B33E32804F0B";

        /// <summary>
        /// The script selects the application, then GET CHALLENGE returns RND.IC 4608F91988702212.
        /// MUTUAL AUTHENTICATE then sends 0x28 = 40 bytes, a 32-byte cryptogram plus an 8-byte MAC.
        /// </summary>
        static readonly Func<byte[], string>[] BacScript =
        {
            Step("00A4040C07A0000002471001", "9000"),
            Step("0084000008", "4608F919887022129000"),
            Step("008200002872C29C2371CC9BDB65B779B8E8D37B29ECC154AA56A8799FAE2F498F76ED92F25F1448EEA8AD90A728",
                "46B9342A41396CD7386BF5803104D7CEDC122B9132139BAF2EEDC94EE178534F2F2D235D074D74499000"),
        };

        static Task<IApduContext> Bac(IApduContext card)
        {
            // The override is set right before the factory so that its two draws, RND.IFD and then
            // K.IFD, come from the example. Each key part carries its check digit.
            CryptoProvider.RandomOverride.Value = new FixedRandom(RND_IFD, K_IFD);
            return BacFactory.CreateSession(card, new BacKeyMaterial("L898902C<3", "6908061", "9406236"), new Dictionary<int, byte[]>());
        }

        [Fact]
        public async Task BacSessionReadsEfComAsInTheWorkedExample()
        {
            // The protected commands use CLA 0C and carry an 87 or 97 object and an 8E MAC. Each
            // depends on the send sequence counter, so they must come in exactly this order.
            IApduContext session = await Bac(Card(BacScript.Concat(new[]
            {
                Step("0CA4020C158709016375432908C044F68E08BF8B92D635FF24F800", "9942385050ADB0938F334234B560F306"),
                Step("0CB000000D9701048E08ED6705417E96BA5500", "87ED96F5587564C23A7DE5BC07D07C954660D42BBBB7F49A6CE56A"),
                Step("0CB000040D9701128E082EA28A70F3C7B53500",
                    "871996ED1709216A7A3D252417A3E1E34EB53B19DD1127CB7FB17C5883CC1B206F2C6AB5A473EA22763FF8"),
            })));

            Assert.IsType<TripleDESSessionContext>(session);
            Assert.True(session.Transmit(new ApduCommand(0x00, 0xA4, 0x02, 0x0C, Hex("011E"))).IsOk);
            ApduResponse head = await session.TransmitAsync(new ApduCommand(0x00, 0xB0, 0x00, 0x00, null, 0x04));
            // EF.COM starts 60 14, so it has 20 bytes of contents and 22 bytes in all. After the
            // 4-byte head, the remaining 18 = 0x12 bytes are asked for at offset 4.
            Assert.Equal("60145F01", Convert.ToHexString(head.Data));
            ApduResponse rest = await session.TransmitAsync(new ApduCommand(0x00, 0xB0, 0x00, 0x04, null, 0x12));
            Assert.Equal("04303130365F36063034303030305C026175", Convert.ToHexString(rest.Data));
            Assert.Equal(0x9000, rest.Status);
        }

        [Theory]
        [InlineData("990290008E08FA855A5D4C50A8EC9000")] // one bit of the MAC changed
        [InlineData("9902900099029000")]                 // no MAC
        [InlineData("9000")]                             // success without protection
        public async Task SecureMessagingRejectsAnswerWithoutValidMac(string answer)
        {
            // The null command accepts whatever protected SELECT the session builds, so only the
            // answer is tested.
            IApduContext session = await Bac(Card(BacScript.Append(Step(null, answer))));

            await Assert.ThrowsAsync<MrtdException>(() => session.TransmitAsync(new ApduCommand(0x00, 0xA4, 0x02, 0x0C, Hex("011E"))));
        }

        // ICAO 9303-11 appendix G.1: PACE-GM, ECDH brainpoolP256r1, AES-128, MRZ T22000129 / 640812 / 101031.
        const string MAP_SK_PCD = "7F4EF07B9EA82FD78AD689B38D0BC78CF21F249D953BC46F4C6E19259C010F99";
        const string SK_PCD = "A73FB703AC1436A18E0CFA5ABB3F7BEC7A070E7A6788486BEE230C4A22762595";
        const string PK_PICC_X = "9E880F842905B8B3181F7AF7CAA9F0EFB743847F44A306D2D28C1D9EC65DF6DB";
        const string KS_ENC = "F5F0E35C0D7161EE6724EE513A0D9A7F", KS_MAC = "FE251C7858B356B24514B3BD5F4297D1";

        /// <summary>
        /// EF.CardAccess is read by short file identifier (P1 9C). Its header 31 14 means 22 bytes,
        /// so 8 bytes are read and then 14 = 0x0E from offset 8. Next comes MSE:SET AT with
        /// password reference 01. General Authenticate is chained with CLA 10, and the last step
        /// uses CLA 00.
        /// </summary>
        static readonly Func<byte[], string>[] PaceScript =
        {
            Step("00B09C0008", "31143012060A04009000"),
            Step("00B000080E", "7F0007020204020202010202010D9000"),
            Step("0022C1A40F800A04007F00070202040202830101", "9000"),
            Step("10860000027C0000", "7C8FCBB312D9EF0DD7C73C8E25D2CED15B6B70F2F0A9"),
            Step("10860000457C43814104"
                + "7ACF3EFC982EC45565A4B155129EFBC74650DCBFA6362D896FC70262E0C2CC5E544552DCB6725218799115B55C9BAA6D9F6BC3A9618E70C25AF71777A9C4922D00",
                "7C43824104824FBA91C9CBE26BEF53A0EBE7342A3BF178CEA9F45DE0B70AA601651FBA3F5730D8C879AAA9C9F73991E61B58F4D52EB87A0A0C709A49DC63719363CCD13C549000"),
            Step("10860000457C43834104"
                + "2DB7A64C0355044EC9DF190514C625CBA2CEA48754887122F3A5EF0D5EDD301C3556F3B3B186DF10B857B58F6A7EB80F20BA5DC7BE1D43D9BF850149FBB3646200",
                "7C43844104" + PK_PICC_X + "7764B22277A2EDDC3C265A9F018F9CB852E111B768B326904B59A0193776F0949000"),
            Step("008600000C7C0A8508C2B0BD78D94BA86600", "7C60DC8D3E412EE97464BBAD84CD"),
        };

        static Task<IApduContext> Pace(IApduContext card, Dictionary<int, byte[]> cookies)
        {
            // The mapping secret is drawn first and the ephemeral key second.
            CryptoProvider.RandomOverride.Value = new FixedRandom(MAP_SK_PCD, SK_PCD);
            return PaceFactory.CreateSession(card, new PaceKeyMaterial("T22000129364081251010318", AccessType.PaceMrz), cookies);
        }

        static byte[] Aes(byte[] iv, byte[] data)
        {
            // This is plain CBC with no padding, so callers pass whole 16-byte blocks.
            var cipher = new CbcBlockCipher(new AesEngine());
            cipher.Init(true, new ParametersWithIV(new KeyParameter(Hex(KS_ENC)), iv));
            var output = new byte[data.Length];
            for (int i = 0; i < data.Length; i += 16) cipher.ProcessBlock(data, i, output, i);
            return output;
        }

        static string Mac(string data)
        {
            var cmac = new CMac(new AesEngine());
            cmac.Init(new KeyParameter(Hex(KS_MAC)));
            // The input is hex at 32 characters per block. 80 is appended and zeros fill up to the
            // next block: SSC plus 99029000 is 40 characters, padded to 64. The CMAC is cut to 8
            // bytes.
            byte[] input = Hex((data + "80").PadRight((data.Length / 32 + 1) * 32, '0'));
            cmac.BlockUpdate(input, 0, input.Length);
            var mac = new byte[16];
            cmac.DoFinal(mac, 0);
            return Convert.ToHexString(mac, 0, 8);
        }

        [Fact]
        public async Task PaceSessionFollowsTheWorkedExample()
        {
            // The protected SELECT of the application with the example's session keys, SSC 1 and 2.
            string ssc1 = "00000000000000000000000000000001", ssc2 = "00000000000000000000000000000002";
            // The IV is the SSC encrypted under KS_ENC with a zero IV. The AID with 80 padding
            // fills one block, and length 11 covers the 01 indicator plus 16 bytes.
            string do87 = "871101" + Convert.ToHexString(Aes(Aes(new byte[16], Hex(ssc1)), Hex("A0000002471001800000000000000000")));
            // The MAC covers SSC 1, the padded header and DO87. Lc 1D is the 19 bytes of DO87 plus
            // the 10 bytes of DO8E; the final 00 is Le.
            string select = "0CA4040C1D" + do87 + "8E08" + Mac(ssc1 + "0CA4040C800000000000000000000000" + do87) + "00";
            // The answer's MAC uses SSC 2, one step on from the command.
            string answer = "990290008E08" + Mac(ssc2 + "99029000") + "9000";
            var cookies = new Dictionary<int, byte[]>();

            IApduContext session = await Pace(Card(PaceScript.Append(Step(select, answer))), cookies);

            Assert.IsType<AESSessionContext>(session);
            // The cookie holds only the 32-byte x coordinate of the card's key.
            Assert.Equal(PK_PICC_X, Convert.ToHexString(cookies[MrtdContext.COOKIES_INDEX_PACE_PK_PICC]));
        }

        /// <summary>
        /// Serves READ BINARY from a file image (by SFI or of the current EF); 6B00 beyond its end.
        /// </summary>
        static Func<byte[], string> FileReader(byte[] file, List<string> log) => sent =>
        {
            log.Add(Convert.ToHexString(sent));
            // When bit 80 of P1 is set, P1 names a short file and P2 alone is the offset;
            // otherwise P1 and P2 together form the offset. So 00B0000B08 reads 8 bytes from
            // offset 11.
            int offset = (sent[2] & 0x80) != 0 ? sent[3] : sent[2] << 8 | sent[3];
            return offset >= file.Length ? "6B00" : Convert.ToHexString(file, offset, Math.Min(sent[4], file.Length - offset)) + "9000";
        };

        [Theory]
        [InlineData("7F2003010203" + "7F20020405" + "FFFFFFFF", 2)]
        [InlineData("", -1)]
        public async Task ReadEFGroupsReadsRecordsToTheEndOfTheFile(string file, int count)
        {
            var log = new List<string>();
            // An empty image gives the first answer 6A82, and the call must then return null.
            Func<byte[], string> reader = file.Length == 0 ? Step(null, "6A82") : FileReader(Hex(file), log);

            IEnumerable<byte[]> records = await ContextUtils.ReadEFGroupsAsync(Card(Enumerable.Repeat(reader, 6)), 0x01);

            if (count < 0)
            {
                Assert.Null(records);
                return;
            }
            Assert.Equal(new[] { "7F2003010203", "7F20020405" }, records.Select(Convert.ToHexString));
            Assert.Equal(new[] { "00B0810008", "00B0000608", "00B0000B08" }, log);
        }

        class Certificate : ICertificate
        {
            public string IssuerId { get; set; }
            public string SubjectId { get; set; }
            public CrtType Type { get; set; }
            public DateTime EffectiveDate => DateTime.MinValue;
            public DateTime ExpirationDate => DateTime.MaxValue;
            /// <summary>
            /// The encoding embeds the type's number, so each PSO command in the script shows which
            /// certificate was sent.
            /// </summary>
            public byte[] GetEncoded() => Hex("7F21087F4E01" + ((int)Type).ToString("X2") + "5F3701BB");
            public bool IsPrivateLoaded => Type == CrtType.IS;
            public bool Sign(byte[] buffer, out byte[] sign) => throw new NotSupportedException();
        }

        class Chain : List<ICertificate>, IStorage
        {
            public byte[] Signed;
            public IStorage SequenceCrt(string SubjectId) => this;
            public byte[] Sign(ICertificate crt, byte[] data) { Signed = data; return Hex("5151"); }
        }

        [Fact]
        public async Task TerminalAuthenticationSendsTheChainAndSignsTheChallenge()
        {
            var chain = new Chain
            {
                new Certificate { IssuerId = "TERM1", SubjectId = "TERM1", Type = CrtType.CV },
                new Certificate { IssuerId = "DV1", SubjectId = "TERM1", Type = CrtType.IS },
                new Certificate { IssuerId = "CVCA1", SubjectId = "DV1", Type = CrtType.DVOD },
            };
            // Cookies 1 and 2 go into the signed data; cookie 0 does not.
            var cookies = new Dictionary<int, byte[]> { [0] = Hex("AA"), [1] = Hex("0102"), [2] = Hex("0304") };
            // Each MSE:SET DST names an issuer, CVCA1 and then DV1, before a PSO that carries a
            // certificate. Then MSE:SET AT names TERM1, GET CHALLENGE follows, and EXTERNAL
            // AUTHENTICATE sends the signature 5151. The self-named TERM1 entry is never sent.
            IApduContext card = Card(new[]
            {
                Step("002281B60783054356434131", "9000"),
                Step("002A00BE087F4E01025F3701BB", "9000"),
                Step("002281B6058303445631", "9000"),
                Step("002A00BE087F4E01035F3701BB", "9000"),
                Step("002281A40783055445524D31", "9000"),
                Step("0084000008", "11223344556677889000"),
                Step("00820000025151", "9000"),
            });

            Assert.True(await TerminalAuthentication.InitializeAsync(card, chain, cookies));
            // The signed data is cookie 1, then the card's 8-byte challenge, then cookie 2.
            Assert.Equal("0102" + "1122334455667788" + "0304", Convert.ToHexString(chain.Signed));
        }
    }
}
