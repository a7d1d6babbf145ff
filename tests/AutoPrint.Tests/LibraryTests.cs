using Xunit;
using Zennerel.AutoPrint.Library;

namespace AutoPrint.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void HashesAreBase64OfTheAsciiBytes()
		{
			Assert.Equal("qUqP5cyxm6YcTAhz05Hph5gvu9M=", AutoPrintMethods.Sha1It("test"));
			Assert.Equal("CY9rzUYh03PK3k6DJie09g==", AutoPrintMethods.MD5It("test"));
		}
	}
}
