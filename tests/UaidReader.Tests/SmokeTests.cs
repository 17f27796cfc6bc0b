using UaidReader.Model;
using Xunit;

namespace UaidReader.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MrzModelReadsDocumentType()
        {
            var mrz = new MrzModel("P<UKRIVANENKO<<PETRO<<<<<<<<<<<<<<<<<<<<<<<<FE123456<7UKR8001014M3001012<<<<<<<<<<<<<<02");
            Assert.Equal(UaidReader.Common.DocumentType.P, mrz.DocType);
        }
    }
}
