using System.Globalization;
using System.Text;
using App;
using PackageAssistant.Data.Enums;
using Xunit;

namespace PackageAssistant.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void InstallOutputMapsToItsResult()
        {
            Assert.Equal(InstallationStatusResult.NotEnoughSpace, "Failure [INSTALL_FAILED_INSUFFICIENT_STORAGE]".ParseInstallResult());
            Assert.Equal(InstallationStatusResult.CorruptedApk, "Failure [INSTALL_PARSE_FAILED_UNEXPECTED_EXCEPTION]".ParseInstallResult());
            Assert.Equal(InstallationStatusResult.UnknownError, "Failure [INSTALL_FAILED_DEXOPT]".ParseInstallResult());
            Assert.Equal(InstallationStatusResult.UnknownError, "".ParseInstallResult());
        }

        [Fact]
        public void ChecksumsMatchTheStandardCheckValues()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xCBF43926L, FileChecksum.ComputeCrc32(data));
            Assert.Equal("15e2b0d3c33891ebb0f1ef609ec419420c20e320ce94c65fbc8c3312448eb225", FileChecksum.ComputeSha256(data));
        }

        [Fact]
        public void ByteSizesTakeTheUnitThatKeepsTheNumberUnderAThousand()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("1.5 KB", ByteSizeFormatter.FormatBytesWithUnit(1536));
            Assert.Equal("1.0 MB", ByteSizeFormatter.FormatBytesWithUnit(1023 * 1024));
            Assert.Equal("-2.0 GB", ByteSizeFormatter.FormatBytesWithUnit(-2L * 1024 * 1024 * 1024));
        }
    }
}
