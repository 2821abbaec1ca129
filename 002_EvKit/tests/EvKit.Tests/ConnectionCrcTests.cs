using System.Linq;
using System.Text;
using Connection;
using EvKit;
using Xunit;

namespace EvKit.Tests
{
    /// <summary>
    /// The check values of the sensor bus frames. Expected values are worked out bit by bit; the
    /// "123456789" ones are the standard check values of the named CRC models.
    /// </summary>
    public class ConnectionCrcTests
    {
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc8_WithEitherSensorPolynomial()
        {
            // 0x80 runs off the top at once (0x100 ^ 0x131 = 0x31), then 0x31 shifts on seven
            // times: 62, C4, B9, 43, 86, 3D, 7A.
            Assert.Equal(0x7A, ConnectionInterface.CalculateCrc8(new byte[] { 0x80 }, 0x131, 0, "msb"));
            // With init 0xFF, the datasheet example 0xBE 0xEF gives 0x92.
            Assert.Equal(0x92, ConnectionInterface.CalculateCrc8(new byte[] { 0xBE, 0xEF }, 0x131, 0xFF, "msb"));
            // A single 1 bit reaches the top after seven shifts and leaves the polynomial.
            Assert.Equal(0x07, ConnectionInterface.CalculateCrc8(new byte[] { 0x01 }, 0x107, 0, "msb"));
            Assert.Equal(0xF4, ConnectionInterface.CalculateCrc8(Check, 0x107, 0, "msb"));
        }

        [Fact]
        public void Crc16_Poly0x8005_InBothByteOrders()
        {
            Assert.Equal(new byte[] { 0x05, 0x80 }, ConnectionInterface.CalculateCrc16(new byte[] { 0x01 }, 0x8005, 0, null, true));
            Assert.Equal(new byte[] { 0xFE, 0xE8 }, ConnectionInterface.CalculateCrc16(Check, 0x8005, 0, null, false));
        }

        [Fact]
        public void BoardConfigCrcObject_SetsPolynomialInitReflectionAndOutputXor()
        {
            // The object wins over the polynomial the caller passes.
            var ccittFalse = new CRC { Polynomial = "0x1021", Initial_value = "0xFFFF", Xor_output = "0x0000" };
            Assert.Equal(new byte[] { 0x29, 0xB1 }, ConnectionInterface.CalculateCrc16(Check, 0x8005, 0, ccittFalse, false));

            var genibus = new CRC { Polynomial = "0x1021", Initial_value = "0xFFFF", Xor_output = "0xFFFF" };
            Assert.Equal(new byte[] { 0x4E, 0xD6 }, ConnectionInterface.CalculateCrc16(Check, 0, 0, genibus, true));

            var arc = new CRC { Polynomial = "0x8005", Reflect_input = true, Reflect_output = true };
            Assert.Equal(new byte[] { 0xBB, 0x3D }, ConnectionInterface.CalculateCrc16(Check, 0, 0, arc, false));

            var maxim = new CRC { Polynomial = "0x31", Initial_value = "0x00", Reflect_input = true, Reflect_output = true, Xor_output = "0x00" };
            Assert.Equal(0xA1, ConnectionInterface.CalculateCrc8(Check, 0x131, 0, "msb", maxim));
        }

        [Fact]
        public void ReflectTable_ReversesTheBitOrderOfEveryByte()
        {
            Assert.Equal(256, ConnectionInterface.REFLECT_BIT_ORDER_TABLE.Length);
            Assert.Equal(0x80, ConnectionInterface.REFLECT_BIT_ORDER_TABLE[0x01]);
            Assert.Equal(0xF0, ConnectionInterface.REFLECT_BIT_ORDER_TABLE[0x0F]);
            Assert.Equal(0x48, ConnectionInterface.REFLECT_BIT_ORDER_TABLE[0x12]);
            Assert.All(Enumerable.Range(0, 256), b => Assert.Equal(b, ConnectionInterface.REFLECT_BIT_ORDER_TABLE[ConnectionInterface.REFLECT_BIT_ORDER_TABLE[b]]));
        }

        [Fact]
        public void XnorErrorDetection_IsTheBitwiseXnorOfBusLineAndData()
        {
            Assert.Equal(0x5D, ConnectionInterface.xnorErrorDetection(0xA1, 0x03));
            Assert.Equal(0xFF, ConnectionInterface.xnorErrorDetection(0x55, 0x55));
            Assert.Equal(0x00, ConnectionInterface.xnorErrorDetection(0x0F, 0xF0));
        }
    }
}
