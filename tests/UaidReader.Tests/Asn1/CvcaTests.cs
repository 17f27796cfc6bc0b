using UaidReader.Core.Extentions;
using Xunit;

namespace UaidReader.Tests.Decoder
{
    public class CvcaTests
    {
        /// <summary>
        /// EF.CVCA holds up to two CARs (tag 42), padded with zeros; MrtdContext tries each of them.
        /// </summary>
        [Theory]
        [InlineData("420B 554143564341303030303100000000", new[] { "UACVCA00001" })]
        [InlineData("420B 5541435643413030303031 420B 5541435643413030303032", new[] { "UACVCA00001", "UACVCA00002" })]
        public void EveryCarOfTheFileIsRead(string file, string[] cars)
        {
            Assert.Equal(cars, global::Asn1.BSI.Utils.ParceCVCertId(file.Replace(" ", "").ToByteArray()));
        }
    }
}
