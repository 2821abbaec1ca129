/*
 * Checks the register editor's text conversions: register text to bytes, bit-position strings to a
 * mask, start bit and size, size and byte-order attributes to enum values, and bad text to fixed
 * fallbacks, where only an unknown size throws.
 */
using System;
using EvKit.SensorInfrastructure.Helpers;
using Xunit;
using static EvKit.SensorInfrastructure.Values.Enums;

namespace EvKit.Tests
{
    public class ConversionHelperTests
    {
        [Fact]
        public void RegisterPorTextGivesBytesWhoseFieldsReadAndWrite()
        {
            // "165" is read as decimal, so the byte is 0xA5; likewise 4660 is 0x1234, returned low
            // byte first.
            byte por = ConversionHelper.StringToByte("165", "8");
            Assert.Equal(0xA5, por);
            Assert.Equal(new byte[] { 0x34, 0x12 }, ConversionHelper.StringToExceptionByte("4660", "hex", "16"));
            // (0xA5 & 0xF0) >> 4 is 10; setting that nibble to 3 keeps the low 5 and gives 0x35.
            Assert.Equal(10, ConversionHelper.GetValue(por, 0xF0, 4));
            Assert.Equal(0x35, ConversionHelper.SetBitPattern(por, 3 << 4, 0xF0));
        }

        [Fact]
        public void FieldBitPositionsGiveMaskStartAndSize()
        {
            // Read from bit 7 down, the numbered labels sit on bits 5 to 2, giving mask 0x3C,
            // start 2 and size 4. A non-empty first argument overrides the mask.
            const string bitPos = "0@x:x:7:6:5:4:x:x";
            Assert.Equal(0b00111100, ConversionHelper.ConvertToIntMask("", bitPos));
            Assert.Equal(2, ConversionHelper.ConvertToIntBitStartPos("", bitPos));
            Assert.Equal(4, ConversionHelper.ConvertToIntSize("", bitPos));
            Assert.Equal(12, ConversionHelper.ConvertToIntMask("12", bitPos));
        }

        [Fact]
        public void RegisterSizeAndOrderAttributesResolve()
        {
            Assert.Equal(BitSize.BIT_8, ConversionHelper.resolveRegisterBitSize(""));
            Assert.Equal(BitSize.BIT_16, ConversionHelper.resolveRegisterBitSize("16"));
            Assert.Equal(BitSize.BIT_24, ConversionHelper.resolveRegisterBitSize("24"));
            Assert.Equal(BitSize.BIT_32, ConversionHelper.resolveRegisterBitSize("32"));
            Assert.Equal(3, ConversionHelper.resolveRegisterAddressSize("24"));
            Assert.Equal(Endian.LITTLE_ENDIAN, ConversionHelper.resolveEndian("little-endian"));
            // Only the spelled-out "little-endian" selects little endian; "LE" gives big endian.
            Assert.Equal(Endian.BIG_ENDIAN, ConversionHelper.resolveEndian("LE"));
        }

        [Fact]
        public void FrameWordsAndFirmwareBytesFormat()
        {
            ushort[] frame = { 0x1234 };
            Assert.Equal(new byte[] { 0x12, 0x34 }, ConversionHelper.ConvertUShortToByteArray(frame, Endian.BIG_ENDIAN));
            Assert.Equal(new byte[] { 0x34, 0x12 }, ConversionHelper.ConvertUShortToByteArray(frame, Endian.LITTLE_ENDIAN));
            Assert.Equal(0x1234, ConversionHelper.ByteArrayToUShort(new byte[] { 0x34, 0x12 }, "test"));
            Assert.Equal("0a1b", ConversionHelper.ByteArrayToString(new byte[] { 0x0A, 0x1B }, true));
            Assert.Equal("0A:1B", ConversionHelper.ByteArrayToString(new byte[] { 0x0A, 0x1B }, false));
        }

        [Fact]
        public void BadRegisterTextFallsBackOrThrows()
        {
            // 256 overflows a byte and size "16" is not a byte, so both give 0, as does a 3-byte
            // array read as a ushort.
            Assert.Equal(0, ConversionHelper.StringToByte("256", "8"));
            Assert.Equal(0, ConversionHelper.StringToByte("5", "16"));
            Assert.Equal(0, ConversionHelper.ByteArrayToUShort(new byte[3], "test"));
            // An address written with "0x" is not parsed and gives 0.
            Assert.Equal(0u, ConversionHelper.StringToUintAddress("0x10"));
            Assert.Equal(1u, ConversionHelper.ConvertTouInt("mask"));
            Assert.Equal(-1, ConversionHelper.ConvertToInt(""));
            Assert.Throws<FormatException>(() => ConversionHelper.resolveRegisterBitSize("wide"));
        }
    }
}
