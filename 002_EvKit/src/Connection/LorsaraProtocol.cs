/*
 * Builds register read and write frames for the EvKit link, sends them through ConnectionInterface
 * and checks the reply. Each request goes out with ConnectionInterface.write. The reply is then
 * read as one length byte followed by msgLength - 1 bytes; the first two are message type and
 * status, so any data starts at index 2. ReadReg and the single-byte WriteReg shift the address
 * left by two and add a parity bit from parity, while the multi-byte WriteReg sends the address
 * unchanged. Both WriteReg overloads pause DataContext.Streaming for the transfer when configured
 * and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connection
{
    public static class LorsaraProtocol
    {
        #region DATA MEMBERS
        public static byte MUST_SET_BYTE_FOR_READ = 0x02;

        public static byte LORSARA_REVID = 0x22;
        public static byte LORSARA_ID = 0xC1;

        //protocol commands
        static byte EVKIT_MSG_READ_REQ_2 = 0x03;
        /// <summary>
        /// Request and response type codes. A response is accepted only when its first byte equals
        /// the matching RESP code and its second byte equals the success value.
        /// </summary>
        static byte EVKIT_MSG_READ_RESP_2 = 0x04;
        static byte EVKIT_MSG_WRITE_REQ_2 = 0x01;
        static byte EVKIT_MSG_WRITE_RESP_2 = 0x02;

        static public byte EVKIT_SUCCESS = 0;

        #endregion

        #region METHODS

        /// <summary>
        /// Counts the '1' characters in the binary string of register and returns 1 when that count
        /// is even and 0 when it is odd, so the returned bit plus the set bits always make an odd
        /// total. Example: 0x05 is 00000101, with two ones, so it returns 1; 0x16 is 00010110, with
        /// three ones, so it returns 0.
        /// </summary>
        public static byte parity(byte register)
        {
            byte PARITY_ODD = (byte)1;
            byte PARITY_EVEN = (byte)0;

            // get binary string from reg (8bit reg -> return "10010011")
            var binStr = EvKit.SensorInfrastructure.Helpers.ConversionHelper.ConvertToBinary(register);

            //create listChars from bin string
            List<char> ons = new List<char>();
            foreach (var ch in binStr)
                if (ch == '1') ons.Add(ch);

            //if the number of ons is even, put a 1 in the parity bit, else put 0
            if (ons.Count % 2 == 0)
                return PARITY_ODD;
            else
                return PARITY_EVEN;
        }

        public static byte[] ReadReg(byte sad, byte target, byte addr, int length = 1)
        {
            byte[] retArr = new byte[1];
            ConnectionInterface.ConsoleOut(string.Format("LorsaraProtocol::readReg: addr: {0}", addr.ToString()));
            List<byte> msgs = new List<byte>();
            try
            {
                byte parity_bit = parity(addr);
                // Shifting left by two drops the top two bits of addr and frees bits 1 and 0; bit
                // 0 takes the parity of the unshifted addr. Example: addr 0x05 gives parity 1, so
                // 0x14 | 1 = 0x15 is sent.
                byte msgToSend = (byte)((addr << 2) | parity_bit);

                // Frame layout: a length byte equal to the six bytes of the frame, then
                // READ_REQ_2, target, sad, the coded address, and the number of bytes wanted. The
                // count is cast to byte, so values above 255 wrap.
                byte[] readRegCmd = { 0x06, EVKIT_MSG_READ_REQ_2, target, sad, msgToSend, (byte)length };

                ConnectionInterface.write(readRegCmd, 6);
                
                // we want to read it back...
                retArr = new byte[1024];
                // The first reply byte is the reply length. The remaining msgLength - 1 bytes go
                // into a fresh 1024-byte buffer, with the expected response type passed along to
                // read.
                int msgLength = ConnectionInterface.readByte(false); // We read the length of the message to be recieved back
                if (msgLength > 0)
                {
                    ConnectionInterface.read(ref retArr, msgLength - 1, false, EVKIT_MSG_READ_RESP_2);

                    Byte msgType = retArr[0];
                    Byte msgStatus = retArr[1];

                    // Only a READ_RESP_2 reply with a success status yields data. Any other reply,
                    // a zero length or an exception returns an empty array rather than null.
                    if ((msgType == EVKIT_MSG_READ_RESP_2) && (msgStatus == EVKIT_SUCCESS))
                    {
                        //Return the array here without the first two bytes (msgType and msgStatus)
                        int k = 2;
                        // Copies exactly length bytes starting after type and status; for example,
                        // length 2 takes retArr[2] and retArr[3]. The count comes from the
                        // request, not from msgLength.
                        for (int i = 0; i < length; i++)
                        {
                            msgs.Add(retArr[k++]);
                        }
                    }
                }
                else
                {
                    EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(
                        string.Format("LorsaraProtocol:ReadReg Fatal Error : msgLength returned 0",
                        EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR),
                        EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                }
            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("LorsaraProtocol::ReadReg", e, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
            ConnectionInterface.ConsoleOut(string.Format("Read resp: {0}", string.Join(",", msgs)));

            return msgs.ToArray();
        }

        //WRITE
        public static bool WriteReg(byte sad, byte target, byte addr, byte[] value)
        {
            bool writeSuccess = true;
            ConnectionInterface.ConsoleOut(string.Format("LorsaraProtocol::WriteReg: sad: {0}, addr: {1}, value: {2}", sad.ToString(), addr.ToString(), value.ToString()));
            // If no port connected, return false
            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("LorsaraProtocol::WriteReg: Not connected");
                return false;
            }

            // Streaming is paused only when the disable flag is set and streaming is currently on.
            // The finally block turns it back on only in that same case, including after an
            // exception.
            bool streamBackup = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            // Do actual work.
            try
            {
                if (streamBackup)
                {
                    // turn off data streaming while we do our register read
                    ConnectionInterface.DataContext.Streaming = false;
                }

                List<Byte> writeRegCmd = new List<byte>();
                // Unlike the single-byte overload, this frame has no parity-coded address;
                // addr is sent as given.
                writeRegCmd.Add((byte)(value.Length + 5));
                writeRegCmd.Add(EVKIT_MSG_WRITE_REQ_2);
                writeRegCmd.Add(target);
                writeRegCmd.Add(sad);
                writeRegCmd.Add(addr);
                writeRegCmd.AddRange(value);
                byte[] msg = writeRegCmd.ToArray();

                // send the write command...
                ConnectionInterface.write(msg, msg.Length);

                byte[] retArr = new byte[1024];
                int msgLength = ConnectionInterface.readByte(false);
                if (msgLength > 0)
                {
                    ConnectionInterface.read(ref retArr, msgLength - 1, false, Protocol.EVKIT_MSG_WRITE_RESP_2);

                    // Only a reply with the wrong type or a failing status sets false. Not being
                    // connected also returns false, as does an exception. A zero length leaves
                    // the result true.
                    if ((retArr[0] != EVKIT_MSG_WRITE_RESP_2) || (retArr[1] != Protocol.EVKIT_SUCCESS))
                    {
                        byte[] subArr = new byte[msgLength];
                        Array.Copy(retArr, subArr, msgLength);
                        EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(
                        string.Format("LorsaraProtocol::WriteReg: Invalid response: {0}",
                        BitConverter.ToString(subArr)),
                        EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        writeSuccess = false;
                    }
                }

            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("LorsaraProtocol::WriteReg", e, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                writeSuccess = false;
            }
            finally
            {
                if (streamBackup) { 
                    // turn data streaming back on
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }
            return writeSuccess;
        }

        public static bool WriteReg(byte sad, byte target, byte addr, byte value)
        {
            bool writeSuccess = true;

            ConnectionInterface.ConsoleOut(string.Format("LorsaraProtocol::WriteReg: sad: {0}, addr: {1}, value: {2}", sad.ToString(), addr.ToString(), value.ToString()));
            // If no port connected, return false
            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("LorsaraProtocol::WriteReg: Not connected");
                return false;
            }

            bool streamBackup = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            // Do actual work.
            try
            {
                if (streamBackup)
                {
                    // turn off data streaming while we do our register read
                    ConnectionInterface.DataContext.Streaming = false;
                }
                // Only protocol major versions 2 and 3 are handled. For any other version nothing
                // is sent and the method returns true.
                if (Protocol.major_v == 2 || Protocol.major_v == 3)
                {
                    // Bit 1 is set before parity is taken, so parity covers the address and that
                    // flag together. Example: addr 0x05 gives 0x14 | 2 = 0x16, which has three
                    // ones, so parity is 0 and 0x16 is sent.
                    byte parity_bit = parity((byte)((addr << 2) | 2));
                    byte msgToSend = (byte)((addr << 2) | 2 | parity_bit);

                    byte[] writeRegCmd = { 0x06, EVKIT_MSG_WRITE_REQ_2, target, sad, msgToSend, value };

                    // send the write command...
                    ConnectionInterface.write(writeRegCmd, 6);

                    byte[] retArr = new byte[1024];
                    int msgLength = ConnectionInterface.readByte(false);
                    if (msgLength > 0)
                    {
                        ConnectionInterface.read(ref retArr, msgLength - 1, false, Protocol.EVKIT_MSG_WRITE_RESP_2);

                        // A reply counts as failed when its type is not WRITE_RESP_2 or its status
                        // differs from Protocol.EVKIT_SUCCESS. A zero reply length skips this
                        // check and leaves the result true.
                        if ((retArr[0] != EVKIT_MSG_WRITE_RESP_2) || (retArr[1] != Protocol.EVKIT_SUCCESS))
                        {
                            byte[] subArr = new byte[msgLength];
                            Array.Copy(retArr, subArr, msgLength);
                            EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(
                                string.Format("LorsaraProtocol::WriteReg: Invalid response: {0}",
                                BitConverter.ToString(subArr)),
                                EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            writeSuccess = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("LorsaraProtocol::WriteReg", e, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                writeSuccess = false;
            }
            finally
            {
                if (streamBackup)
                {
                    // turn data streaming back on
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }
            return writeSuccess;
        }
        #endregion
    }
}
