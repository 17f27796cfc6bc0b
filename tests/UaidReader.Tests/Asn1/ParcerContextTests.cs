/*
 * ParcerContext.Parce<T> is fed hand-built BER-TLV and the decoded objects are compared field by
 * field. H turns hex into bytes, S turns text into UTF-8, and T concatenates its parts and wraps
 * them under a tag through Utils.AddTag, so every input is a tree of T calls. The cases cover
 * elements in any order, repeated tags filling numbered slots, custom-parsed contents, long-form
 * lengths, multi-byte identifier arcs and CV certificates. Every malformed encoding must decode to
 * null instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using UaidReader.Common;
using UaidReader.Core.Extentions;
using UaidReader.ElementaryFiles;
using UaidReader.Extensions;
using UaidReader.Model;
using Xunit;

namespace UaidReader.Tests.Decoder
{
    public class ParcerContextTests
    {
        const string Td3 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<L898902C36UTO7408122F1204159ZE184226B<<<<<10";

        static readonly global::Asn1.ParcerContext Ctx = new global::Asn1.ParcerContext();

        static byte[] H(string hex) => hex.Replace(" ", "").ToByteArray();
        static byte[] S(string text) => Encoding.UTF8.GetBytes(text);
        static byte[] T(string tag, params byte[][] parts) => global::Asn1.Utils.AddTag(H(tag), new byte[0].ConcatArray(parts));

        static byte[] Dg1(string mrz) => T("61", T("5F1F", S(mrz)));

        /// <summary>
        /// The body carries profile identifier 5F29, CAR 42, public key 7F49, CHR 5F20, CHAT 7F4C
        /// and the 5F25 and 5F24 dates. A date takes one byte per digit, so 010200030301 is
        /// 12-03-31 and the fixed expiry 010300030301 is 13-03-31.
        /// </summary>
        static byte[] Body(string effective) => T("7F4E", T("5F29", H("00")), T("42", S("UACVCA00001")), T("7F49", H("06 0A 04007F00070202020203"), H("86 03 040102")),
                T("5F20", S("UATERM00001")), T("7F4C", H("06 09 04007F000703010202"), H("53 01 80")),
                T("5F25", H(effective)), T("5F24", H("010300030301")));

        static byte[] Cv(string effective) => T("7F21", Body(effective), T("5F37", H("AABBCCDD")));

        static byte[] Notation => T("30", H("80 04 01020304"));
        static byte[] SigAlg => T("30", H("06 08 2A8648CE3D040302"));

        [Fact]
        public void Dg1GivesTheMrzTheModelReads()
        {
            var dg = Ctx.Parce<DataGroup1>(Dg1(Td3));
            var mrz = new MrzModel(dg.Mrz);
            Assert.Equal(Td3, dg.Mrz);
            Assert.Equal(DocumentType.P, mrz.DocType);
            Assert.Equal("L898902C3", mrz.Number.Value);
        }

        [Fact]
        public void EfComFillsPrivatePropertiesAndSkipsUnclaimedElements()
        {
            // Tag 99 belongs to no property and is passed over. Of the seven tags in the 5C list,
            // six come back in list order; 6E is not among them.
            var com = Ctx.Parce<EfCom>(T("60", T("5F01", S("0107")), T("99", H("01")), T("5F36", S("040000")), T("5C", H("61 75 6B 6C 6D 6E 63"))));
            Assert.Equal(new[] { SFI.DataGroup1, SFI.DataGroup2, SFI.DataGroup11, SFI.DataGroup12, SFI.DataGroup13, SFI.DataGroup3 }, com.FileIds);
        }

        [Fact]
        public void Dg11TakesItsElementsInAnyOrderWithNestedOtherNames()
        {
            // The 5C list and the other elements arrive in an order unlike the properties. Names
            // use '<' between parts and "<<" between the native and English halves, so the 5F0E
            // value gives native first name АННА and English last name ERIKSSON. The value
            // м.<КИЇВ/KYIV gives "м. КИЇВ", with the '<' turned into a space.
            var dg = Ctx.Parce<DataGroup11>(T("6B",
                T("5C", H("5F0E 5F10")),
                T("5F2B", S("19740812")),
                T("A0", T("02", H("02")), T("5F0F", S("ANNA")), T("5F0F", S("MARIA"))),
                T("5F14", S("ІНЖЕНЕР/ENGINEER")), T("5F13", S("-")), T("5F11", S("м.<КИЇВ/KYIV")),
                T("5F10", S("19740812-00012")), T("5F0E", S("ЕРІКССОН<АННА<<ERIKSSON<ANNA"))));
            Assert.Equal("АННА", dg.FirstNameNative);
            Assert.Equal("ERIKSSON", dg.LastNameEng);
            Assert.Equal(new DateTime(1974, 8, 12), dg.BirthDay);
            Assert.Equal("м. КИЇВ", dg.PalaceOfBirthNative);
            Assert.Equal("ENGINEER", dg.PositionEng);
            Assert.Equal("19740812-00012", dg.RegistryNumber);
            Assert.Equal(2, dg.Others.Count);
            // The A0 template's count of 2 and its two 5F0F names fill Str0 and Str1. No element
            // reaches Str2, so it stays null.
            Assert.Equal(new[] { "ANNA", "MARIA", null }, new[] { dg.Others.Str0, dg.Others.Str1, dg.Others.Str2 });
        }

        [Fact]
        public void Dg12TakesItsElementsInAnyOrder()
        {
            // The 5F19 value 8000/8000<<КИЇВ/KYIV splits at '/' and "<<", giving authority 8000
            // and English place KYIV.
            var dg = Ctx.Parce<DataGroup12>(T("6C", T("5F26", S("20200115")), T("5F1B", S("ЗАЯВА")), T("5F19", S("8000/8000<<КИЇВ/KYIV"))));
            Assert.Equal(new DateTime(2020, 1, 15), dg.DateOfIssue);
            Assert.Equal("ЗАЯВА", dg.BasisOfIssue);
            Assert.Equal("8000", dg.Authority);
            Assert.Equal("KYIV", dg.PlaceOfIssueEng);
        }

        [Fact]
        public void Dg5FillsSameTagImagesInOrder()
        {
            // Two 5F40 elements under the same tag fill Image0 and then Image1, in the order they
            // appear.
            var dg = Ctx.Parce<DataGroup5>(T("65", T("02", H("02")), T("5F40", H("0102")), T("5F40", H("0304"))));
            Assert.Equal(2, dg.Count);
            Assert.Equal(H("0102"), dg.Image0);
            Assert.Equal(H("0304"), dg.Image1);
            Assert.Null(dg.Image2);
        }

        [Fact]
        public void Dg2FillsRepeatedNestedTemplates()
        {
            // Each 7F60 template, with its A1 header and 5F2E data, becomes one image, in order.
            var dg = Ctx.Parce<DataGroup2>(T("75", T("7F61", T("02", H("02")),
                T("7F60", T("A1", H("8002 0101")), T("5F2E", H("FFD8"))), T("7F60", T("A1", H("8002 0101")), T("5F2E", H("FFD9"))))));
            Assert.Equal(2, dg.Images.Count);
            Assert.Equal(H("FFD8"), dg.Images.Image0.Data);
            Assert.Equal(H("FFD9"), dg.Images.Image1.Data);
            Assert.Null(dg.Images.Image2);
        }

        [Fact]
        public void Dg13CustomObjectGetsExactlyItsContents()
        {
            // The 6D element holds 5 bytes and CMS is exactly those; the 9000 after the element is
            // left out.
            Assert.Equal(H("3003 020100"), Ctx.Parce<DataGroup13>(H("6D 05 3003 020100 9000")).CMS);
        }

        [Fact]
        public void Dg32RecordGivesNotationSignatureAndKeyId()
        {
            // The 03 bit string starts with its unused-bits byte 00, which is dropped, so
            // Signature is AABBCC.
            var dg = Ctx.Parce<DataGroup32>(T("7F20", T("30", T("04", S("м.<Київ")), T("5F26", S("20200115")), Notation), SigAlg, T("03", H("00 AABBCC"))));
            Assert.Equal("м.<Київ", dg.Notation.Text);
            Assert.Equal(new DateTime(2020, 1, 15), dg.Notation.DateOfChange);
            Assert.Equal(H("01020304"), dg.Notation.AuthorityKeyId.KeyIdentifier);
            Assert.Equal(H("06 08 2A8648CE3D040302"), dg.SigAlg);
            Assert.Equal(H("AABBCC"), dg.Signature);
        }

        [Fact]
        public void Dg33RecordLeavesAbsentOptionalsEmpty()
        {
            // With no 5F26 date and no 03 signature, both come back null and the record still
            // decodes.
            var dg = Ctx.Parce<DataGroup33>(T("7F21", T("30", T("04", S("ШЛЮБ")), Notation), SigAlg));
            Assert.Equal("ШЛЮБ", dg.Notation.Text);
            Assert.Null(dg.Notation.DateOfChange);
            Assert.Null(dg.Signature);
        }

        [Fact]
        public void Dg34RecordReadsContextTaggedNotation()
        {
            // Context tags 81, A2 and 83 map to Number, Renoncement and Message. Renoncement is
            // itself a template holding a 04 number and a 5F26 date.
            var dg = Ctx.Parce<DataGroup34>(T("7F22",
                T("30", T("81", S("AB123456")), T("A2", T("04", S("CD654321")), T("5F26", S("20190101"))), T("83", S("ВІДМОВА")), Notation),
                SigAlg, T("03", H("00 01"))));
            Assert.Equal("AB123456", dg.Notation.Number);
            Assert.Equal("CD654321", dg.Notation.Renoncement.DocNumber);
            Assert.Equal(new DateTime(2019, 1, 1), dg.Notation.Renoncement.Date);
            Assert.Equal("ВІДМОВА", dg.Notation.Message);
            Assert.Equal(H("01020304"), dg.Notation.AuthorityKeyId.KeyIdentifier);
        }

        [Fact]
        public void Dg14ReadsSecurityInfosBehindLongFormLengths()
        {
            // The second item has an unknown identifier and a 150-byte octet string. That needs a
            // long-form length, and so do the enclosing sequence, the set and 6E; the items after
            // it must still be found. The key's bit string 00 04010203 loses its unused-bits byte,
            // while Parameters keeps its whole encoding.
            var dg = Ctx.Parce<DataGroup14>(T("6E", T("31",
                T("30", H("06 0A 04007F00070202040202 020102 02010D")),
                T("30", H("06 03 2A0304"), T("04", new byte[150])),
                T("30", H("06 0A 04007F00070202030202 020101")),
                T("30", H("06 09 04007F000702020102"), T("30", T("30", H("06 07 2A8648CE3D0201 06 01 05")), H("03 05 00 04010203")), H("020101")),
                T("30", H("06 08 04007F0007020202 020101")))));
            Assert.Equal(AlgInfo.AES, dg.PACE_Alg);
            Assert.Equal(2, dg.PACE_Version);
            Assert.Equal(KeyInfo.ECDH, dg.CA_KeyInfo);
            Assert.Equal(AlgInfo.AES, dg.CA_Alg);
            Assert.Equal(H("04010203"), dg.Public.Data);
            Assert.Equal(H("06 07 2A8648CE3D0201 06 01 05"), dg.Public.Parameters);
            Assert.Equal(1, dg.AT_Version);
        }

        [Fact]
        public void Dg14ReadsEveryItemOfContentsHandedAtAnOffset()
        {
            var set = T("31", T("30", H("06 0A 04007F00070202040202 020102")));
            // The contents start 20 bytes into the buffer, and the zeros before them must not be
            // read.
            var dg = new DataGroup14();
            ((global::Asn1.Abstraction.IAsn1CustomObject)dg).Parce(Ctx, new byte[20].ConcatArray(set), 20, set.Length);
            Assert.Equal(AlgInfo.AES, dg.PACE_Alg);
        }

        [Fact]
        public void ObjectIdReadsMultiByteArcs()
        {
            // Arcs are base-128. 2A is 42 = 40·1+2, which gives arcs 1 and 2, and 86 48 gives
            // 6·128+72 = 840.
            Assert.Equal(new[] { 1, 2, 840, 113549, 1, 1, 11 }, Ctx.Parce<SecurityInfoItem>(H("30 0B 06 09 2A864886F70D01010B")).OID);
        }

        [Fact]
        public void CvCertificateDecodesBodyAndSignature()
        {
            // PubKey keeps the raw contents of 7F49. The CHAT byte 80 sets the first authorization
            // flag.
            var cert = Ctx.Parce<global::Asn1.CVCert>(Cv("010200030301"));
            Assert.Equal("UACVCA00001", cert.Info.IssuerId);
            Assert.Equal("UATERM00001", cert.Info.SubjectId);
            Assert.Equal(H("06 0A 04007F00070202020203 86 03 040102"), cert.Info.PubKey);
            Assert.Equal(new[] { 0, 4, 0, 127, 0, 7, 3, 1, 2, 2 }, cert.Info.HolderAuthorization.Alg);
            Assert.True(cert.Info.HolderAuthorization.Authorization[0]);
            Assert.Equal(new DateTime(2012, 3, 31), cert.Info.EffectiveDate);
            Assert.Equal(new DateTime(2013, 3, 31), cert.Info.ExpirationDate);
            Assert.Equal(H("AABBCCDD"), cert.Signature);
        }

        [Theory]
        [InlineData("truncated")]
        [InlineData("wrong tag")]
        [InlineData("wrong class")]
        [InlineData("inner overrun")]
        [InlineData("required missing")]
        [InlineData("out of order")]
        [InlineData("convert throws")]
        [InlineData("empty")]
        public void MalformedInputGivesNull(string kind)
        {
            // The malformed cases are: one byte cut off the end; outer tag 62, or context tag A1,
            // in place of 61; a 5F1F element longer than its 5-byte parent; DG12 without its 5F1B;
            // a signature placed before the certificate body; an effective month of 13; and no
            // bytes at all.
            var dg1 = Dg1(Td3);
            object result = kind switch
            {
                "truncated" => Ctx.Parce<DataGroup1>(dg1.Take(dg1.Length - 1).ToArray()),
                "wrong tag" => Ctx.Parce<DataGroup1>(new byte[] { 0x62 }.ConcatArray(dg1.Skip(1).ToArray())),
                "wrong class" => Ctx.Parce<DataGroup1>(new byte[] { 0xA1 }.ConcatArray(dg1.Skip(1).ToArray())),
                "inner overrun" => Ctx.Parce<DataGroup1>(H("61 05 5F1F 03 414243 44")),
                "required missing" => Ctx.Parce<DataGroup12>(T("6C", T("5F26", S("20200115")), T("5F19", S("8000")))),
                "out of order" => Ctx.Parce<global::Asn1.CVCert>(T("7F21", T("5F37", H("AA")), Body("010200030301"))),
                "convert throws" => Ctx.Parce<global::Asn1.CVCert>(Cv("010213030301")),
                _ => Ctx.Parce<DataGroup1>(new byte[0]),
            };
            Assert.Null(result);
        }
    }
}
