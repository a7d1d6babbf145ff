/*
 * Unit tests of library helpers outside the AutoPrint collection: fixed Base64 hashes of "test",
 * and HighPerfTimer's milliseconds covering a 300 ms sleep and matching its seconds.
 */
using System.Threading;
using Utils;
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

		[Fact]
		public void HighPerfTimerCountsPartsOfASecond()
		{
			HighPerfTimer timer = new HighPerfTimer();
			timer.Start();
			Thread.Sleep(300);
			timer.Stop();

			Assert.InRange(timer.ElapsedMS, 250, 5000);
			Assert.Equal(timer.ElapsedMS / 1000d, timer.ElapsedS, 2);
		}
	}
}
