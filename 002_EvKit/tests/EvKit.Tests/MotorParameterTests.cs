using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EvKit.Motor;
using Xunit;

namespace EvKit.Tests
{
    public class MotorParameterTests
    {
        // The motor tab finds each parameter's register field by its name, with the range that
        // the register editor appends to a number field (2^size - 1), and writes it masked into a
        // 16-bit register.
        [Fact]
        public void EachParameterOwnsItsBitsOfOneNamed16BitRegister()
        {
            var registers = new Dictionary<uint, (string Name, uint Bits)>();
            foreach (MotorParameter p in Enum.GetValues<MotorParameter>())
            {
                uint address = EnumHelper.GetRegisterAddress(p), size = EnumHelper.GetBitSize(p);
                uint mask = ((1u << (int)size) - 1) << (int)EnumHelper.GetBitPosition(p);
                Assert.True(mask <= 0xFFFF, $"{p} leaves 16 bits");
                if (registers.TryGetValue(address, out var reg))
                {
                    Assert.Equal(reg.Name, EnumHelper.GetRegisterName(p));
                    Assert.True((reg.Bits & mask) == 0, $"{p} overlaps another field of {reg.Name}");
                }
                registers[address] = (EnumHelper.GetRegisterName(p), mask | reg.Bits);
                var range = Regex.Match(EnumHelper.GetFieldName(p), @"\(0 ≤ x ≤ (\d+)\)$");
                if (range.Success) Assert.Equal((1u << (int)size) - 1, uint.Parse(range.Groups[1].Value));
            }
        }

        [Fact]
        public void UndefinedParameterHasNoField()
        {
            Assert.Throws<NullReferenceException>(() => EnumHelper.GetBitSize((MotorParameter)999));
        }
    }
}
