/*
 * These tests check serial normalisation. A blank serial, one with a non-digit, and one of 32 or
 * 42 digits are each refused with a fixed Chinese message. The Try variant and the throwing
 * variant must report the same text. Spaces and dash-like separators are removed before 40 digits
 * are accepted.
 */
using DradeRen.Core.Licensing;
using Xunit;

namespace DradeRen.Core.Tests.Licensing;

public sealed class AgtLicenseSerialTests
{
    [Theory]
    [InlineData("   ", "請輸入授權序號。")]
    [InlineData("1234567812345678123456781234567812345678A", "序號只能包含數字，可包含空白或連字號作為分隔。")]
    [InlineData("12345678123456781234567812345678", "序號長度不正確，請確認是否完整貼上。")]
    [InlineData("123456781234567812345678123456781234567812", "序號長度不正確，請確認是否完整貼上。")]
    public void TryNormalizeAndValidate_RejectsBlankNonDigitAndWrongLength(string serial, string expectedMessage)
    {
        bool valid = AgtLicenseSerial.TryNormalizeAndValidate(serial, out _, out string message);

        Assert.False(valid);
        Assert.Equal(expectedMessage, message);
        Assert.Equal(expectedMessage, Assert.Throws<AgtLicenseException>(() => AgtLicenseSerial.NormalizeAndValidate(serial)).Message);
    }

    [Fact]
    public void NormalizeAndValidate_IgnoresSpacesAndDashSeparators()
    {
        // The separators here are ASCII space and hyphen, an en dash, an ideographic space, a
        // zero-width space and a minus sign. Five groups of eight give the 40 digits.
        string serial = " 12345678-12345678\u201312345678\u3000\u200B12345678 \u2212 12345678 ";

        Assert.Equal("1234567812345678123456781234567812345678", AgtLicenseSerial.NormalizeAndValidate(serial));
    }
}
