/*
 * Checks the pure helper classes: Hash digests of a string and of a file, Hex conversion both
 * ways, IMEI check digits, octal and symbolic chmod conversion, and ParseBool. Each theory row is
 * a known input and output pair, and the failure cases assert the exact exception type or the
 * empty-string result each helper uses for bad input.
 */
using AndroidCtrl.Tools;

namespace AndroidCtrl.Tests;

/// <summary>Hashes, hex, IMEI, chmod notation, bool parsing.</summary>
public sealed class LocalToolsTests
{
    [Theory]
    [InlineData(HashMode.MD5, "900150983CD24FB0D6963F7D28E17F72")]
    [InlineData(HashMode.SHA1, "A9993E364706816ABA3E25717850C26C9CD0D89D")]
    [InlineData(HashMode.SHA256, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD")]
    public void Hash_OfStringAndFile_IsUpperHexDigest(HashMode mode, string expected)
    {
        // GetTempFileName creates the file; the finally deletes it even if an assert fails.
        string file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "abc");
            // The string and the file hold the same three bytes, so both must give the same
            // uppercase hex digest.
            Assert.Equal(expected, Hash.FromString("abc", mode));
            Assert.Equal(expected, Hash.FromFile(file, mode));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void Hash_FromMissingFile_Throws() =>
        Assert.Throws<FileNotFoundException>(() => Hash.FromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));

    [Fact]
    public void Hex_RoundTripsBytesAndText()
    {
        Assert.Equal("00ABFF7F", Hex.FromBytes([0x00, 0xAB, 0xFF, 0x7F]));
        // ToBytes accepts mixed case, while FromBytes always writes uppercase.
        Assert.Equal(new byte[] { 0x00, 0xAB, 0xFF, 0x7F }, "00abFF7f".ToBytes());
        // FromString hexes each character code, so A, B, C become 41, 42, 43.
        Assert.Equal("414243", Hex.FromString("ABC"));
        Assert.Equal("ABC", Hex.ToString("414243"));
    }

    [Theory]
    [InlineData("0G")]
    [InlineData("ABC")]
    public void Hex_ToBytes_RejectsInvalidHex(string hex) =>
        Assert.Throws<FormatException>(() => hex.ToBytes());

    [Fact]
    public void IMEI_ChecksumBuildAndVerify()
    {
        // The Luhn sum doubles every second digit from the right: 1→2, 7→14→5, 2→4, 0, 4→8, 1→2,
        // 9→18→9. Adding the undoubled digits gives 52, so the check digit is 10 − 2 = 8.
        Assert.Equal(8, IMEI.CalculateChecksum("49015420323751"));
        // V1 takes parts of 6, 2 and 6 digits and V2 parts of 2, 6 and 6; both append the same
        // check digit to form 15 digits.
        Assert.Equal("490154203237518", IMEI.BuildFromPartsV1("490154", "20", "323751"));
        Assert.Equal("490154203237518", IMEI.BuildFromPartsV2("49", "015420", "323751"));
        Assert.True(IMEI.Verify("490154203237518"));
        Assert.True(IMEI.Verify(IMEI.BuildFromPartsV1("490154", "20", "323751", "01")));
        // Only the last digit differs from the valid number, so the checksum alone fails it.
        Assert.False(IMEI.Verify("490154203237519"));
    }

    [Fact]
    public void IMEI_RejectsMalformedInput()
    {
        // Thirteen digits, a letter, or a five-digit first part raise FormatException; an empty
        // part raises ArgumentNullException instead.
        Assert.Throws<FormatException>(() => IMEI.Verify("4901542032375"));
        Assert.Throws<FormatException>(() => IMEI.Verify("49015420323751X"));
        Assert.Throws<FormatException>(() => IMEI.BuildFromPartsV1("49015", "20", "323751"));
        Assert.Throws<ArgumentNullException>(() => IMEI.BuildFromPartsV1("490154", "", "323751"));
    }

    [Theory]
    [InlineData("0755", "rwxr-xr-x")]
    [InlineData("4755", "rwsr-xr-x")]
    [InlineData("6644", "rwSr-Sr--")]
    [InlineData("2750", "rwxr-s---")]
    [InlineData("1777", "rwxrwxrwt")]
    [InlineData("1770", "rwxrwx--T")]
    public void ConvertUnixChmod_ConvertsBothWays(string octal, string symbolic)
    {
        Assert.Equal(symbolic, ToolBox.ConvertUnixChmod(octal));
        Assert.Equal(octal, ToolBox.ConvertUnixChmod(symbolic));
    }

    [Theory]
    [InlineData("", "")]
    [InlineData("75", "")]
    [InlineData("07a5", "")]
    public void ConvertUnixChmod_UnknownFormIsEmpty(string chmod, string expected) =>
        Assert.Equal(expected, ToolBox.ConvertUnixChmod(chmod));

    [Theory]
    [InlineData("1\n", true)]
    [InlineData("", false)]
    public void ParseBool_AcceptsTrueOnOne(string value, bool expected) =>
        Assert.Equal(expected, ToolBox.ParseBool(value));
}
