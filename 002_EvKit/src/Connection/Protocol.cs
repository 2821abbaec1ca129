/*
 * Builds and decodes the byte frames exchanged with an evaluation-kit adapter. Each request starts
 * with its total length, counting that byte, followed by a message type. Each reply is read as a
 * length byte plus the rest, so reply index 0 is the type and index 1 the status.
 * GetProtocolVersion stores the device version in static fields through CheckProtocolVersion, and
 * many methods branch on major_v, so a version query must succeed first. ReadReg and WriteReg
 * carry register traffic, the Pack helpers add bus-specific layouts and check bytes, and the
 * streaming methods keep streamIndList and useProtocolForData matched to what the device accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvKit;
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Logger;

namespace Connection
{
    /// <summary>
    /// All protocol state lives in static fields, so the version fields always describe whichever
    /// device last answered a version request. GetProtocolVersion holds messagingLock, and
    /// writeGPIOPins, ReadGPIOLines, gpio_config_for_adc and PWMConfigRequest hold connAccessLock.
    /// The register, packing and streaming methods take no lock themselves, so keeping one request
    /// and its reply from interleaving with another is left to whoever calls them.
    /// </summary>
    public static class Protocol
    {
        #region STATIC AND ENUMS ---------------------------------------------------------------------------

        /// <summary>
        /// The evkit msg success
        /// </summary>
        public static byte EVKIT_SUCCESS = 0x0;
        /// <summary>
        /// The evkit msg version req
        /// </summary>
        private static byte EVKIT_MSG_VERSION_REQ = 0x5;
        /// <summary>
        /// The evkit msg version resp
        /// </summary>
        private static byte EVKIT_MSG_VERSION_RESP = 0x6;
        /// <summary>
        /// The evkit msg read req
        /// </summary>
        private static byte EVKIT_MSG_READ_REQ = 0x1;
        /// <summary>
        /// The evkit msg read resp
        /// </summary>
        private static byte EVKIT_MSG_READ_RESP = 0x2;
        /// <summary>
        /// The evkit msg write req
        /// </summary>
        public static byte EVKIT_MSG_WRITE_REQ = 0x3;
        /// <summary>
        /// The evkit msg write resp
        /// </summary>
        public static byte EVKIT_MSG_WRITE_RESP = 0x4;
        /// <summary>
        /// The evkit msg enable int resp
        /// </summary>
        private static byte EVKIT_MSG_ENABLE_INT_RESP = 0x8;
        /// <summary>
        /// The evkit msg create macro req
        /// </summary>
        public static byte EVKIT_MSG_CREATE_MACRO_REQ = 0xB;
        /// <summary>
        /// The evkit msg create macro resp
        /// </summary>
        private static byte EVKIT_MSG_CREATE_MACRO_RESP = 0xC;
        /// <summary>
        /// The evkit msg add macro action req
        /// </summary>
        public static byte EVKIT_MSG_ADD_MACRO_ACTION_REQ = 0xF;
        /// <summary>
        /// The evkit msg add macro action resp
        /// </summary>
        private static byte EVKIT_MSG_ADD_MACRO_ACTION_RESP = 0x10;
        /// <summary>
        /// The evkit msg start macro req
        /// </summary>
        private static byte EVKIT_MSG_START_MACRO_REQ = 0x11;
        /// <summary>
        /// The evkit msg start macro resp
        /// </summary>
        private static byte EVKIT_MSG_START_MACRO_RESP = 0x12;
        /// <summary>
        /// The evkit msg i2c rw req
        /// </summary>
        private static byte EVKIT_MSG_I2C_RW_REQ = 0x25;
        /// <summary>
        /// The evkit msg i2c rw resp
        /// </summary>
        private static byte EVKIT_MSG_I2C_RW_RESP = 0x26;
        /// <summary>
        /// The evkit msg dev info req
        /// </summary>
        public static byte EVKIT_MSG_DEV_INFO_REQ = 0x1B;
        /// <summary>
        /// The evkit msg dev id resp
        /// </summary>
        public static byte EVKIT_MSG_DEV_ID_RESP = 0x1C;

        /// <summary>
        /// The evkit msg read req2
        /// </summary>
        public static byte EVKIT_MSG_READ_REQ_2 = 0x03;
        /// <summary>
        /// The evkit msg read resp2
        /// </summary>
        public static byte EVKIT_MSG_READ_RESP_2 = 0x04;
        /// <summary>
        /// The evkit msg write req2
        /// </summary>
        public static byte EVKIT_MSG_WRITE_REQ_2 = 0x01;
        /// <summary>
        /// The evkit msg write resp2
        /// </summary>
        public static byte EVKIT_MSG_WRITE_RESP_2 = 0x02;
        /// <summary>
        /// The evkit msg gpio config req
        /// </summary>
        public static byte EVKIT_MSG_GPIO_CONFIG_REQ = 0x09;
        /// <summary>
        /// The evkit msg gpio config resp
        /// </summary>
        public static byte EVKIT_MSG_GPIO_CONFIG_RESP = 0x0A;
        /// <summary>
        /// The evkit msg gpio state req
        /// </summary>
        public static byte EVKIT_MSG_GPIO_STATE_REQ = 0x07;
        /// <summary>
        /// The evkit msg gpio state resp
        /// </summary>
        public static byte EVKIT_MSG_GPIO_STATE_RESP = 0x08;
        /// <summary>
        /// The evkit msg configure req
        /// </summary>
        public static byte EVKIT_MSG_CONFIGURE_REQ = 0x1F;
        /// <summary>
        /// The evkit msg configure resp
        /// </summary>
        public static byte EVKIT_MSG_CONFIGURE_RESP = 0x20;

        /// <summary>
        /// The evkit gpio pin connected
        /// </summary>
        private static byte EVKIT_GPIO_PIN_CONNECTED = 0x01;
        /// <summary>
        /// The evkit gpio pin disconnected
        /// </summary>
        private static byte EVKIT_GPIO_PIN_DISCONNECTED = 0x00;

        /// <summary>
        /// The evkit gpio pin input
        /// </summary>
        private static byte EVKIT_GPIO_PIN_INPUT = 0x00;
        /// <summary>
        /// The evkit gpio pin output
        /// </summary>
        private static byte EVKIT_GPIO_PIN_OUTPUT = 0x01;
        /// <summary>
        /// The evkit msg write req2
        /// </summary>
        public static byte EVKIT_MSG_WRITE2_REQ = 0x25;
        /// <summary>
        /// The evkit msg write resp2
        /// </summary>
        public static byte EVKIT_MSG_WRITE2_RESP = 0x26;
        /// <summary>
        /// The evkit msg read request2
        /// </summary>
        public static byte EVKIT_MSG_READ2_REQ = 0x27;
        /// <summary>
        /// The evkit msg read resp2
        /// </summary>
        public static byte EVKIT_MSG_READ2_RESP = 0x28;

        /// <summary>
        /// The evkit gpio pin pulldown
        /// </summary>
        private static byte EVKIT_GPIO_PIN_PULLDOWN = 0x01;
        /// <summary>
        /// The evkit gpio pin pullup
        /// </summary>
        private static byte EVKIT_GPIO_PIN_PULLUP = 0x02;
        /// <summary>
        /// The evkit gpio pin nodrive
        /// </summary>
        private static byte EVKIT_GPIO_PIN_NODRIVE = 0x00;
        /// <summary>
        /// The evkit gpio pin drivelow
        /// </summary>
        private static byte EVKIT_GPIO_PIN_DRIVELOW = 0x01;
        /// <summary>
        /// The evkit gpio pin drivehigh
        /// </summary>
        private static byte EVKIT_GPIO_PIN_DRIVEHIGH = 0x02;

        /// <summary>
        /// The evkit pwm pol high
        /// </summary>
        private static byte EVKIT_PWM_POL_HIGH = 0x01;
        /// <summary>
        /// The evkit pwm pol low
        /// </summary>
        private static byte EVKIT_PWM_POL_LOW = 0x02;

        /// <summary>
        /// Pwm config request message type
        /// </summary>
        public static byte EVKIT_MSG_PWM_CONFIG_REQ = 0x23;
        /// <summary>
        /// Pwm config response message type
        /// </summary>
        public static byte EVKIT_MSG_PWM_CONFIG_RESP = 0x24;

        /// <summary>
        /// The pwm polarity dictionary
        /// </summary>
        private static Dictionary<string, byte> EVKIT_PWM_POLLARITY_DICT = new Dictionary<string, byte>()
        {
                {"EVKIT_GPIO_PIN_SENSE_LOW", EVKIT_PWM_POL_LOW},
                {"EVKIT_GPIO_PIN_SENSE_HIGH", EVKIT_PWM_POL_HIGH },
        };

        /// <summary>
        /// The int1 gpio
        /// </summary>
        private static string INT1_GPIO = "gpio1";
        /// <summary>
        /// The int2 gpio
        /// </summary>
        private static string INT2_GPIO = "gpio2";
        /// <summary>
        /// The int3 gpio
        /// </summary>
        private static string INT3_GPIO = "gpio3";
        /// <summary>
        /// The int4 gpio
        /// </summary>
        private static string INT4_GPIO = "gpio4";
        /// <summary>
        /// The nopull
        /// </summary>
        private static int NOPULL = 0;
        /// <summary>
        /// The pulldown
        /// </summary>
        private static int PULLDOWN = 1;
        /// <summary>
        /// The pullup
        /// </summary>
        private static int PULLUP = 2;
        /// <summary>
        /// The nodrive
        /// </summary>
        private static int NODRIVE = 2;
        /// <summary>
        /// The drivelow
        /// </summary>
        private static int DRIVELOW = 0;
        /// <summary>
        /// The drivehigh
        /// </summary>
        private static int DRIVEHIGH = 1;

        /// <summary>
        /// Adc read request message type
        /// </summary>
        public static byte EVKIT_MSG_ADC_READ2_REQ = 0x21;
        /// <summary>
        /// Adc read response message type
        /// </summary>
        public static byte EVKIT_MSG_ADC_READ2_RESP = 0x22;

        /// <summary>
        /// Spi request message type
        /// </summary>
        public static byte EVKIT_MSG_SPI_RW_REQ = 0x19;
        /// <summary>
        /// Spi response message type
        /// </summary>
        public static byte EVKIT_MSG_SPI_RW_RESP = 0x1A;
        /// <summary>
        /// The evkit msg read req_3
        /// </summary>
        public static byte EVKIT_MSG_READ_REQ_3 = 0x27;
        /// <summary>
        /// The evkit msg read resp_3
        /// </summary>
        public static byte EVKIT_MSG_READ_RESP_3 = 0x28;

        /// <summary>
        /// The read addr0
        /// For SPI protocol registers
        /// </summary>
        private static byte READ_ADDR0 = 0x04;
        /// <summary>
        /// The read addr1
        /// </summary>
        private static byte READ_ADDR1 = 0x05;
        /// <summary>
        /// The read addr2
        /// </summary>
        private static byte READ_ADDR2 = 0x06;
        /// <summary>
        /// The read addr3
        /// </summary>
        private static byte READ_ADDR3 = 0x07;
        /// <summary>
        /// The read addrd
        /// </summary>
        private static byte READ_ADDRD = 0x0f;
        /// <summary>
        /// The write addr0
        /// </summary>
        private static byte WRITE_ADDR0 = 0x0;
        /// <summary>
        /// The write addr1
        /// </summary>
        private static byte WRITE_ADDR1 = 0x01;
        /// <summary>
        /// The write addr2
        /// </summary>
        private static byte WRITE_ADDR2 = 0x02;
        /// <summary>
        /// The write addr3
        /// </summary>
        private static byte WRITE_ADDR3 = 0x03;
        /// <summary>
        /// The write addrs
        /// </summary>
        private static byte WRITE_ADDRS = 0x08;

        /// <summary>
        /// The BD183 98RUV dpwm1l
        /// </summary>
        private static byte BD18398RUV_DPWM1L = 0x0b;
        /// <summary>
        /// The BD183 98RUV dpwm2l
        /// </summary>
        private static byte BD18398RUV_DPWM2L = 0x0d;
        /// <summary>
        /// The BD183 98RUV dpwm3l
        /// </summary>
        private static byte BD18398RUV_DPWM3L = 0x0f;
        /// <summary>
        /// The BD183 98RUV dpwm1h
        /// </summary>
        private static byte BD18398RUV_DPWM1H = 0x0a;
        /// <summary>
        /// The BD183 98RUV dpwm2h
        /// </summary>
        private static byte BD18398RUV_DPWM2H = 0x0c;
        /// <summary>
        /// The BD183 98RUV dpwm3h
        /// </summary>
        private static byte BD18398RUV_DPWM3H = 0x0e;

        /// <summary>
        /// The BD183 98RUV chen chon3
        /// </summary>
        private static byte BD18398RUV_CHEN_CHON3 = 0x04;
        /// <summary>
        /// The BD183 98RUV chen chon2
        /// </summary>
        private static byte BD18398RUV_CHEN_CHON2 = 0x02;
        /// <summary>
        /// The BD183 98RUV chen chon1
        /// </summary>
        private static byte BD18398RUV_CHEN_CHON1 = 0x01;

        /// <summary>
        /// The pullup dictionary
        /// </summary>
        private static Dictionary<int, byte> pullup_dict = new Dictionary<int, byte>() {
                {NOPULL, EVKIT_GPIO_PIN_CONNECTED},
                {PULLDOWN, EVKIT_GPIO_PIN_PULLDOWN},
                {PULLUP, EVKIT_GPIO_PIN_PULLUP},
            };


        /// <summary>
        /// The drivemode dictionary
        /// </summary>
        private static Dictionary<int, byte> _drivemode_dict = new Dictionary<int, byte> {
            {NODRIVE, EVKIT_GPIO_PIN_NODRIVE},
            {DRIVELOW, EVKIT_GPIO_PIN_DRIVELOW},
            {DRIVEHIGH, EVKIT_GPIO_PIN_DRIVEHIGH},
            };

        /// <summary>
        /// The int GPIO dictionary
        /// </summary>
        private static Dictionary<int, String> INT_GPIO_DICT =
            new Dictionary<int, string>{
                    {1, INT1_GPIO},
                    {2, INT2_GPIO},
                    {3, INT3_GPIO},
                    {4, INT4_GPIO},
                };

        /// <summary>
        /// The registe to read command dictionary
        /// </summary>
        private static Dictionary<int, Byte> REG_TO_READ_CMD = new Dictionary<int, byte>{
                {0, READ_ADDR0},
                {1, READ_ADDR1},
                {2, READ_ADDR2},
                {3, READ_ADDR3},
                {0xf, READ_ADDRD},
        };

        /// <summary>
        /// The registe to write command dictionary
        /// </summary>
        private static Dictionary<int, Byte> REG_TO_WRITE_CMD = new Dictionary<int, byte>{
                {0, WRITE_ADDR0},
                {1, WRITE_ADDR1},
                {2, WRITE_ADDR2},
                {3, WRITE_ADDR3},
                {0x8, WRITE_ADDRS},
        };
        /// <summary>
        /// The command to read register dictionary
        /// </summary>
        private static Dictionary<int, byte> CMD_TO_READ_REG = new Dictionary<int, byte>{
            {READ_ADDR0, 0},
            {READ_ADDR1, 1},
            {READ_ADDR2, 2},
            {READ_ADDR3, 3},
        };

        /// <summary>
        /// The major version of protocol in device
        /// This will be set when protocol version is queried
        /// </summary>
        public static byte major_v = 0x0;

        /// <summary>
        /// The minor version of protocol in device
        /// This will be set when protocol version is queried
        /// </summary>
        public static byte minor_v = 0x0;

        /// <summary>
        /// The patch version of protocol in device
        /// This will be set when protocol version is queried
        /// </summary>
        public static byte patch = 0x0;

        /// <summary>
        /// The release information version of protocol in device
        /// This will be set when protocol version is queried
        /// </summary>
        public static ushort relinfo = 0x0;

        /// <summary>
        /// The board id
        /// This will be set always when connection is established
        /// </summary>
        public static short board_id = -1;

        /// <summary>
        /// The debug mode
        /// </summary>
        private static bool debugMode = false;

        /// <summary>
        /// The must be set MSB for read protocol
        /// Currently this is only used in lorsara adapter
        /// </summary>
        public static byte MUST_SET_MSB_FOR_READ = 0x01;
        /// <summary>
        /// The configuration SPI protocol
        /// </summary>
        public static byte CFG_SPI_PROTOCOL = 0x3;
        /// <summary>
        /// The BUS 1 PROTOCOL 4
        /// </summary>
        public static byte BUS_1_PROTOCOL4 = 0x4;
        /// <summary>
        /// The BUS 1 PROTOCOL 5
        /// </summary>
        public static byte BUS_1_PROTOCOL5 = 0x5;
        /// <summary>
        /// The BUS 1 PROTOCOL 6
        /// </summary>
        public static byte BUS_1_PROTOCOL6 = 0x6;
        /// <summary>
        /// The BUS 1 PROTOCOL 7
        /// </summary>
        public static byte BUS_1_PROTOCOL7 = 0x7;
        /// <summary>
        /// The BUS 1 PROTOCOL 9
        /// </summary>
        public static byte BUS_1_PROTOCOL9 = 0x9;
        /// <summary>
        /// The BUS 1 PROTOCOL 10
        /// </summary>
        public static byte BUS_1_PROTOCOL10 = 0xa;
        /// <summary>
        /// The BUS 1 PROTOCOL 11
        /// </summary>
        public static byte BUS_1_PROTOCOL11 = 0xb;
        /// <summary>
        /// The BUS 1 PROTOCOL 12
        /// </summary>
        public static byte BUS_1_PROTOCOL12 = 0xc;
        /// <summary>
        /// The BUS 1 PROTOCOL 13
        /// </summary>
        public static byte BUS_1_PROTOCOL13 = 0xd;
        /// <summary>
        /// The BUS 1 PROTOCOL 14
        /// </summary>
        public static byte BUS_1_PROTOCOL14 = 0xe;
        /// <summary>
        /// The BUS 1 PROTOCOL 15
        /// </summary>
        public static byte BUS_1_PROTOCOL15 = 0xf;

        #endregion

        #region GET PROTOCOL RELATED FUNCTIONS --------------------------------------------------------------

        /// <summary>
        /// Gets the protocol version.
        /// </summary>
        public static void GetProtocolVersion(bool clearBuffer = false, bool clearingInterrupt = false)
        {
            // readSuccess is set once a version reply has been parsed, and sucessPowerOFF once an
            // all-zero reply is seen while draining. Either one ends the retry loop at the bottom
            // of the current pass.
            bool readSuccess = false;
            bool sucessPowerOFF = false;

            // The whole retry loop runs under messagingLock, so no other holder of that lock can
            // write a frame between this request and the reply read for it.
            lock (ConnectionInterface.messagingLock)
            {

                // Five passes by default. A buffer clear on a FIFO-enabled channel doubles this to
                // ten, giving the drain more chances to empty the queue.
                int MAX_READ_RETRY_COUNT = 5;
                if (clearBuffer)
                {
                    if (ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
                    {
                        MAX_READ_RETRY_COUNT *= 2;
                    }
                }

                // Each pass writes a fresh request. An exception in one pass is logged by the
                // catch at the end of the body, and the loop moves on to the next pass.
                for (int r_cnt = 0; r_cnt < MAX_READ_RETRY_COUNT; r_cnt++) //Increased for looping, to avoid possible timing issues
                {
                    try
                    {

                        // Two-byte frame: length 2, which counts the length byte itself, followed
                        // by the message type. The version request carries no payload.
                        byte[] req = new byte[] { 0x02, EVKIT_MSG_VERSION_REQ };
                        // Read sizes are 1024 bytes for a normal query, 5120 when clearing the
                        // buffer, and 40960 (1024 * 5 * 8) when clearing on a FIFO-enabled
                        // channel.
                        int readbuffersize = 1024;

                        if (clearBuffer)
                        {
                            readbuffersize = 1024 * 5;
                        }

                        /* The FIFO actions are slower to refresh the queue, clearing them out takes an additional delay  */
                        if (clearBuffer)
                        {
                            if (ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
                            {
                                readbuffersize *= 8;
                            }
                        }

                        // This request is written before the connection-type branches, so its
                        // reply is what the drain loop or the WIN__BLE read below picks up first.
                        ConnectionInterface.write(req, req.Length);
                        byte[] ba = new byte[readbuffersize];


                        /* When clearing the buffer, we only want it to check for a POWEROFF response  */
                        if (clearBuffer && ((ConnectionInterface.DataContext.Connection == default(EvKit.ConnectionType)) || (ConnectionInterface.DataContext.Connection == EvKit.ConnectionType.ANDROID__BLE) || (ConnectionInterface.DataContext.Connection == EvKit.ConnectionType.SOCKET)))
                        {
                            // Only reached when clearing the buffer on the default connection
                            // type, ANDROID__BLE or SOCKET. The read timeout drops to 50 for the
                            // drain reads, and the finally block restores the default even if a
                            // read throws, so later callers are not left with the short timeout.
                            try
                            {
                                //This read timeout was to need to be decreased to 50.
                                ConnectionInterface.SetReadTimeout(50);
                                // Up to ten drain reads. Each one takes whatever is available up
                                // to readbuffersize, so a backlog of streamed frames is consumed
                                // in a few reads rather than one frame at a time.
                                for (int i = 0; i < 10; i++)
                                {
                                    // With readMax set, ReadProtocolResponse always returns at
                                    // least five bytes, so indexes 0 to 3 in the tests below are
                                    // present even for a short reply.
                                    ba = ReadProtocolResponse(true, readbuffersize, false);

                                    /* We only want to receive data to check for a POWEROFF response  */
                                    if (ba[0] == 0x0 && ba[1] == 0x0 && ba[2] == 0 && ba[3] == 0)
                                    {
                                        // A reply whose first four bytes are all zero is taken as
                                        // the power-off case. While connectingSolnotoIotUsb is
                                        // set, this marks the device as powered off, and the drain
                                        // loop stops at once.
                                        if (ConnectionInterface.connectingSolnotoIotUsb)
                                        {
                                            ConnectionInterface.DataContext.SolnotoIotPoweredOn = false;
                                        }
                                        sucessPowerOFF = true;
                                        break;
                                    }
                                    else if (ConnectionInterface.connectingSolnotoIotUsb)
                                    {
                                        // Any other reply during that connection attempt marks the
                                        // device powered on and clears connectingSolnotoIotUsb, so
                                        // only the first reply read decides the power state.
                                        ConnectionInterface.DataContext.SolnotoIotPoweredOn = true;
                                        ConnectionInterface.connectingSolnotoIotUsb = false;
                                    }

                                    //Because we discarded our request response 
                                    //(to receive a POWEROFF trailing response, we need to get and check the response version again.
                                    //It is possible to have multiple POWEROFF responses from the stream queue so we parse responses after the first read.
                                    if (!clearingInterrupt && ba[0] == EVKIT_MSG_VERSION_RESP && ba[1] == EVKIT_SUCCESS)
                                    {
                                        // Version replies are parsed only when the caller is not
                                        // clearing an interrupt. A successful parse does not stop
                                        // the drain, so later reads in the same loop still look
                                        // for a power-off reply.
                                        CheckProtocolVersion(ba);
                                        readSuccess = true;
                                    }
                                    else if (i == 0)
                                    {
                                        // When the first drain read yields no accepted version
                                        // reply (always the case while clearing an interrupt), the
                                        // request is sent once more so a fresh reply can arrive
                                        // within the remaining nine reads.
                                        ConnectionInterface.write(req, req.Length);
                                    }
                                }
                            }
                            finally
                            {
                                ConnectionInterface.ResetDefaultReadTimeout();
                            }
                        }
                        else if (ConnectionInterface.DataContext.Connection == EvKit.ConnectionType.WIN__BLE)
                        {
                            // WIN__BLE replies are read as a length byte, then the remaining
                            // bytes, with the expected message type passed to read. A zero length
                            // leaves readSuccess false, so a later pass, or the fallback below for
                            // normal queries, can try again.
                            int msgLength = ConnectionInterface.readByte();
                            if (msgLength > 0)
                            {
                                ConnectionInterface.read(ref ba, msgLength - 1, false, EVKIT_MSG_VERSION_RESP);
                                // A successful version reply goes through CheckProtocolVersion,
                                // which stores major, minor, patch, relinfo and board id in the
                                // static fields and in DataContext.
                                if (ba[0] == EVKIT_MSG_VERSION_RESP && ba[1] == EVKIT_SUCCESS)
                                {
                                    CheckProtocolVersion(ba);
                                    readSuccess = true;
                                }
                            }
                        }


                        // Once shutdown has started, the method returns straight away, skipping
                        // the fallback and any further passes. The lock statement still releases
                        // messagingLock on this early return.
                        if (ConnectionInterface.shutdownInitiated)
                        {
                            //We dont need to check for protocol version if shut down is initiated
                            return;
                        }

                        // Fallback for a normal query that has not parsed a reply yet. For
                        // connection types other than WIN__BLE, this is the only place a normal
                        // query reads its reply. It writes the request again and, on a wrong or
                        // failed reply, sleeps 100 ms before the next pass.
                        if (!readSuccess && !clearBuffer)
                        {
                            ConnectionInterface.write(req, req.Length);
                            // Reads the reply as a length byte, then the remaining length - 1
                            // bytes into ba, starting at the message type.
                            int msgLength = ConnectionInterface.readByte();
                            if (msgLength > 0)
                            {
                                ConnectionInterface.read(ref ba, msgLength - 1, false, EVKIT_MSG_VERSION_RESP);
                                if (ba[0] == EVKIT_MSG_VERSION_RESP && ba[1] == EVKIT_SUCCESS)
                                {
                                    CheckProtocolVersion(ba);
                                    // Leaves the retry loop directly once the version fields have
                                    // been stored; readSuccess is not set on this path and is not
                                    // read after the loop.
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(100);
                                }
                            }
                        }

                        // A parsed version or a power-off reply ends the retries; otherwise the
                        // next pass sends another request.
                        if (readSuccess || sucessPowerOFF)
                        {
                            break;
                        }


                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("Protocol::GetProtocolVersion: ", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a device-info request whose third byte selects which item is wanted, retrying up
        /// to five times, and stores the decoded item in the matching DataContext field. Returns
        /// true on the first reply of type EVKIT_MSG_DEV_ID_RESP, with payload decoding starting at
        /// index 2. Build-time and development-build items return false when major_v is below 3,
        /// which includes a device whose version has not been queried (major_v 0).
        /// </summary>
        public static bool GetFirmwareVersionData(FirmwareVersionDataType firmwareVersionData)
        {
            int MAX_READ_RETRY_COUNT = 5;

            // Three-byte frame: length 3, message type, then the requested FirmwareVersionDataType
            // as its byte value.
            byte[] devReq = new byte[] { 0x3, EVKIT_MSG_DEV_INFO_REQ, (byte)firmwareVersionData };
            // Fixed payload sizes copied from the reply: four bytes for the software version,
            // eight for the device UID and four for the build timestamp.
            byte[] firmwareVersion = new byte[4];
            byte[] deviceUidVersion = new byte[8];
            /*For EVKIT_FW_BUILD_TIME subset that has raw seconds from 1970-01-01 00:00:00 stored in a uint32_t*/
            byte[] firmwareBuildTimestamp = new byte[4];
            int readbuffersize = 1024;

            //Initialize each variable

            if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_SW_VER)
            {
                // Each target field is cleared before the request, so a failed query leaves an
                // empty string or false rather than the previous device's value.
                ConnectionInterface.DataContext.FirmwareVersion = "";
            }
            else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_DEV_ID)
            {
                ConnectionInterface.DataContext.DeviceUIDVersion = "";
            }
            else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_BUILD_TIME)
            {
                ConnectionInterface.DataContext.FirmwareBuildTime = "";
                //Intializing the variables for older firmware versions that do not support the datatype request
                if (major_v < 3)
                {
                    // Returns before any frame is sent, after the field has already been reset to
                    // its empty value.
                    return false;
                }
            }
            else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_BUILD_DEVEL)
            {
                ConnectionInterface.DataContext.FirmwareIsDevelopmentBuild = false;
                //Intializing the variables for older firmware versions that do not support the datatype request
                if (major_v < 3)
                {
                    return false;
                }
            }
            for (int i = 0; i < MAX_READ_RETRY_COUNT; i++)
            {
                // Each retry sends the request again and allocates a fresh 1024-byte reply buffer,
                // so nothing from an earlier attempt can be decoded by mistake.
                ConnectionInterface.write(devReq, devReq.Length);
                byte[] devResp = new byte[readbuffersize];

                // A zero length is logged and the loop retries; a reply of another type is dropped
                // without a log and also leads to a retry.
                int msgLength = ConnectionInterface.readByte();
                if (msgLength > 0)
                {
                    ConnectionInterface.read(ref devResp, msgLength - 1, false, EVKIT_MSG_DEV_ID_RESP);

                    // Only the message type decides whether the reply is used; the selected item
                    // then decides how many bytes are taken from index 2.
                    if (devResp[0] == EVKIT_MSG_DEV_ID_RESP)
                    {
                        if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_SW_VER)
                        {
                            // Four version bytes are taken from index 2, right after the type and
                            // status bytes.
                            Array.Copy(devResp, 2, firmwareVersion, 0, 4);
                            ConnectionInterface.DataContext.FirmwareVersion = ConversionHelper.ByteArrayToString(firmwareVersion, true);
                            return true;
                        }
                        else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_DEV_ID)
                        {
                            // Eight UID bytes from index 2; they are converted with the second
                            // argument false, unlike the version bytes above.
                            Array.Copy(devResp, 2, deviceUidVersion, 0, 8);
                            ConnectionInterface.DataContext.DeviceUIDVersion = ConversionHelper.ByteArrayToString(deviceUidVersion, false);
                            return true;
                        }
                        else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_BUILD_TIME)
                        {
                            Array.Copy(devResp, 2, firmwareBuildTimestamp, 0, 4);
                            // The four bytes are read as a signed 32-bit count of seconds in host
                            // byte order and added to 1970-01-01 UTC. A value of 3600, for
                            // example, gives 1970-01-01T01:00:00Z once formatted with the sortable
                            // pattern and a trailing Z.
                            DateTime buildTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(new TimeSpan(0, 0, BitConverter.ToInt32(firmwareBuildTimestamp, 0)));
                            ConnectionInterface.DataContext.FirmwareBuildTime = string.Format("{0:s}Z", buildTime);
                            return true;
                        }
                        else if (firmwareVersionData == FirmwareVersionDataType.EVKIT_FW_BUILD_DEVEL)
                        {
                            // Only a value of exactly 1 marks a development build. Any other byte
                            // leaves the flag false from the reset above, and the method still
                            // returns true.
                            if (devResp[2] == 0x01)
                            {
                                ConnectionInterface.DataContext.FirmwareIsDevelopmentBuild = true;
                            }
                            return true;
                        }
                    }
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("GetFirmwareAndDeviceUIDVersion Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                }
            }
            // Reached after five passes without a reply of the right type; the field keeps the
            // empty value set before the loop.
            return false;
        }
        #endregion  -----------------------GET PROTOCOL RELATED FUNCTIONS ---------------------------------

        #region PROTOCOL RELATED FUNCTIONS START-------------------------------------------------------------

        /// <summary>
        /// Determines whether [is protocol version supported] [the specified protocol version in device].
        /// </summary>
        /// <param name="received_major">The protocol major version in device.</param>
        /// <param name="received_minor">The protocol minor version in device.</param>
        /// <param name="received_patch">The protocol patch version in device.</param>
        /// <param name="received_relinfo">The protocol relinfo version in device.</param>
        /// <param name="expectedMajor">The protocol version in JSON.</param>
        /// <param name="expectedMinor">The expected minor.</param>
        /// <param name="expectedPatch">The expected patch.</param>
        /// <param name="expectedRelinfo">The expected relinfo.</param>
        /// <returns></returns>
        private static bool IsVersionSupported(byte received_major, byte received_minor, byte received_patch, ushort received_relinfo, byte expectedMajor, byte expectedMinor, byte expectedPatch, ushort expectedRelinfo)
        {
            // Major and relinfo must match exactly, minor must be at least the expected one, and
            // patch only matters when the minors are equal. With expected 3.2.5 and relinfo 0:
            // 3.3.0 passes because its minor is higher, 3.2.5 and 3.2.9 pass, 3.2.4 fails, and
            // 4.0.0 fails on the major.
            if (received_major == expectedMajor && received_minor >= expectedMinor &&
                (received_patch >= expectedPatch || received_minor > expectedMinor) && received_relinfo == expectedRelinfo)
            {
                return true;

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the first version is not newer than the second. Differing majors are
        /// compared directly. Otherwise IsVersionSupported is called with the second triple as the
        /// received version, the first as the expected one, and relinfo 0 on both sides. So 1.2.3
        /// against 1.2.3 gives true, 1.3.0 against 1.2.9 gives false, and 1.9.9 against 2.0.0 gives
        /// true. The byte casts keep only the low eight bits.
        /// </summary>
        public static bool CompareGUIVersions(int major_version,
                                                int minor_version,
                                                int build_number,
                                                int major_version2,
                                                int minor_version2,
                                                int build_number2)
        {
            // Different majors decide the result alone: 1.x counts as older than 2.x whatever the
            // minor and build numbers are.
            if (major_version != major_version2)
                return major_version<major_version2;

            return IsVersionSupported((byte)major_version2, (byte)minor_version2, (byte)build_number2, 0, (byte)major_version, (byte)minor_version, (byte)build_number, 0);
        }

        /// <summary>
        /// Determines whether [is protocol version supported] [the protocol version in device].
        /// </summary>
        /// <param name="protocolVersionInJSON">The protocol version in JSON.</param>
        /// <returns></returns>
        public static bool IsProtocolVersionSupported(dynamic protocolVersionInJSON)
        {
            // supported starts false. A null JSON value is treated as no requirement and ends as
            // true. A non-null value stays false until a version reply has set major_v to
            // something other than 0.
            bool supported = false;
            if (protocolVersionInJSON != null && major_v != 0) //Fixes infinite loop error this is normally null on first run.
            {
                List<string> protocolVersionList = new List<string>();
                // The board configuration may hold one version string or an array of them; each
                // array element is turned into a string with ToString before parsing.
                if (((Newtonsoft.Json.Linq.JToken)protocolVersionInJSON).Type == Newtonsoft.Json.Linq.JTokenType.Array)
                {
                    foreach (dynamic prot in protocolVersionInJSON)
                    {
                        protocolVersionList.Add(prot.ToString());
                    }

                }
                else
                {
                    protocolVersionList.Add(protocolVersionInJSON.ToString());
                }

                // The device is accepted as soon as any listed version matches, so list order only
                // affects how many strings get parsed.
                foreach (string version in protocolVersionList)
                {
                    if (IsProtocolVersionSupported(version))
                    {
                        supported = true;
                        break;
                    }
                }
            }
            else
            {
                if (protocolVersionInJSON == null)
                {
                    supported = true;
                }
            }

            return supported;
        }

        /// <summary>
        /// Determines whether [is protocol version supported] [the protocol version in device].
        /// </summary>
        /// <param name="protocolVersionStringInConfig">The protocol version in device.</param>
        /// <returns></returns>
        private static bool IsProtocolVersionSupported(string protocolVersionStringInConfig)
        {
            // Parses major.minor[.patch][-relinfo]. '3.1.2-7' gives relinfo 7, major 3, minor 1
            // and patch 2, and '2.0' gives patch 0 and relinfo 0. Any part that fails TryParse
            // becomes 0. A string with more than one '-' is split on '.' as a whole, so '1.2-3-4'
            // yields minor 0.
            ushort buildConfigRelInfo = 0;
            string[] split1 = protocolVersionStringInConfig.Split(new char[] { '-' });
            if (split1.Length == 2)
            {
                ushort.TryParse(split1[1], out buildConfigRelInfo);
                split1 = split1[0].Split(new char[] { '.' });
            }
            else
            {
                split1 = protocolVersionStringInConfig.Split(new char[] { '.' });
            }

            // A string without any '.' has no second element, so split1[1] throws
            // IndexOutOfRangeException out to the caller.
            string buildConfigMajorVersion = split1[0];
            string buildConfigMinorVersion = split1[1];

            byte buildConfigMajor = 0;
            byte buildConfigMinor = 0;

            byte.TryParse(buildConfigMajorVersion, out buildConfigMajor);
            byte.TryParse(buildConfigMinorVersion, out buildConfigMinor);

            byte buildConfigPatch = 0;
            if (split1.Length == 3)
            {
                byte.TryParse(split1[2], out buildConfigPatch);
            }

            // Compares the stored device version against the parsed expectation using the rules in
            // IsVersionSupported.
            return IsVersionSupported(major_v, minor_v, patch, relinfo, buildConfigMajor, buildConfigMinor, buildConfigPatch, buildConfigRelInfo);
        }

        /// <summary>
        /// Checks the protocol version.
        /// </summary>
        /// <param name="versionResp">The version response.</param>
        private static bool CheckProtocolVersion(byte[] versionResp)
        {
            // Reply layout: index 0 type, 1 status, 2 major, 3 minor, 4 board id, 5 patch (held in
            // payload_length), 6 and 7 relinfo. Arrays shorter than four bytes are ignored and
            // return false without touching any state or refreshing the menu.
            bool supported = false;

            if (versionResp.Length >= 4)
            {
                byte messageType = versionResp[0];
                byte status = versionResp[1];
                byte receivedMajor = versionResp[2];
                byte receivedMinor = versionResp[3];
                short board_id = -1;

                // 2 + 1 + 1 + 1 is five bytes, the smallest array that contains index 4; shorter
                // replies keep board_id at -1.
                if (versionResp.Length >= (2 + 1 + 1 + 1))
                {
                    board_id = versionResp[4];
                }

                byte payload_length = 0;
                // Six bytes or more are needed for index 5; shorter replies leave patch at 0.
                if (versionResp.Length >= (2 + 1 + 1 + 1 + 1))
                {
                    payload_length = versionResp[5];
                }

                ushort receivedRelInfo = 0;
                // relinfo is taken only when the array is exactly eight bytes long, converting two
                // bytes in host byte order; any other length leaves it 0.
                if (versionResp.Length == (2 + 1 + 1 + 1 + 1 + 2))
                {
                    receivedRelInfo = BitConverter.ToUInt16(new byte[] { versionResp[6], versionResp[7] }, 0);
                }

                // Only a successful version reply updates state. Any other reply of four or more
                // bytes skips straight to the menu refresh below.
                if (messageType == EVKIT_MSG_VERSION_RESP && status == EVKIT_SUCCESS)
                {
                    string protocolVersionMsg = string.Format("Protocol version in device: {0}.{1}", receivedMajor, receivedMinor);
                    ConnectionInterface.ConsoleOut(protocolVersionMsg);
                    LogHelper.Instance.PrintToSystemLog(protocolVersionMsg, false);

                    // The static fields are written before the support check, so they hold the
                    // device's numbers even when the version is then rejected.
                    major_v = receivedMajor;
                    minor_v = receivedMinor;
                    patch = payload_length;
                    relinfo = receivedRelInfo;
                    // The local board_id shadows the static field, so the class name is needed to
                    // reach the static one.
                    Protocol.board_id = board_id;

                    // DataContext gets the same values as decimal strings; a reply too short for
                    // index 4 shows board id -1.
                    ConnectionInterface.DataContext.BoardId = board_id.ToString();
                    ConnectionInterface.DataContext.FirmwarePatch = payload_length.ToString();
                    ConnectionInterface.DataContext.FirmwareRelInfo = receivedRelInfo.ToString();

                    // Expected versions come from the board configuration's protocol_version entry
                    // and are fetched before the mismatch flag is reset.
                    dynamic expected_protocol_versions = ConnectionInterface.DataContext.ReadBoardConfigJSON("protocol_version");
                    //reset version mismatch everytime we communicate
                    ConnectionInterface.DataContext.ProtocolVersionMismatch = false;

                    // Majors below 2 are rejected outright and show the version window. Majors of
                    // 2 or more are then matched against the configured list.
                    if (receivedMajor >= 2)
                    {
                        supported = true;
                        ConnectionInterface.DataContext.VersionWindowVisible = false;
                    }
                    else
                    {
                        ConnectionInterface.DataContext.VersionWindowVisible = true;
                    }

                    // The displayed protocol version is set whether or not it turns out to be
                    // supported.
                    ConnectionInterface.DataContext.ProtocolVersion = string.Format("{0}.{1}", receivedMajor, receivedMinor);

                    if (supported)
                    {
                        if (IsProtocolVersionSupported(expected_protocol_versions))
                        {
                            ConnectionInterface.DataContext.VersionWindowVisible = false;
                            ConnectionInterface.DataContext.ProtocolVersionMismatch = false;
                        }
                        else
                        {
                            // A configured list that does not include the device version flags a
                            // mismatch, shows the window and makes the method return false.
                            ConnectionInterface.DataContext.ProtocolVersionMismatch = true;
                            ConnectionInterface.DataContext.VersionWindowVisible = true;
                            supported = false;
                        }
                    }
                }
                // Runs for any reply of at least four bytes, even one that is not a version reply.
                // Dispatcher.Invoke blocks this thread until the UI thread has refreshed the menu.
                // In CLI there is no menu, and the UI thread waits in App.OnStartup.
                if (!((App)System.Windows.Application.Current).options.CLI)
                {
                    ConnectionInterface.myMainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        ConnectionInterface.DataContext.RefreshSensorStreamMenu();
                    }));
                }
            }

            // GetProtocolVersion does not use this result; it relies only on the side effects on
            // the static fields and DataContext.
            return supported;
        }
        #endregion  ---------------------------------------- END PROTOCOL RELATED FUNCTIONS

        #region STREAMING FUNCTIONS START ------------------------------------------------------------

        /// <summary>
        /// Enables the stream.
        /// </summary>
        /// <returns></returns>
        public static bool EnableStream()
        {
            // Chooses the setup path by protocol major: 1 uses the interrupt frames, 2 and 3 use
            // the macro frames. Any other value, including 0 before a version reply, logs and
            // returns false without sending anything.
            if (major_v == 1)
            {
                return EnableInterrupt();
            }
            else if (major_v == 2 || major_v == 3)
            {
                try
                {
                    // GPIO and ADC measurement is paused during macro setup and restarted in the
                    // finally block, so it resumes even when EnableMacro returns false or throws.
                    ConnectionInterface.DataContext.startGPIOandADCmeasurement(false);

                    return EnableMacro();
                }
                finally
                {

                    ConnectionInterface.DataContext.startGPIOandADCmeasurement(true);
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableStream: Unable to enable stream, invalid protocol version", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return false;
            }
        }

        /// <summary>
        /// Disables the stream.
        /// </summary>
        /// <returns></returns>
        public static bool DisableStream()
        {
            // Same pause-and-resume around DisableAllStreams as in EnableStream, for majors 1 to
            // 3; other values log and return false.
            if(major_v == 1 || major_v == 2 || major_v == 3)
            {
                try
                {
                    ConnectionInterface.DataContext.startGPIOandADCmeasurement(false);

                    return DisableAllStreams();
                }
                finally
                {
                    ConnectionInterface.DataContext.startGPIOandADCmeasurement(true);
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::DisableStream: Unable to disable stream, invalid protocol version", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return false;
            }
        }

        /// <summary>
        /// Enables the interrupt.
        /// </summary>
        /// <returns></returns>
        private static bool EnableInterrupt()
        {
            {
                // Major-1 stream start. Makes sure the stream start frame exists, optionally arms
                // a second interrupt for two combined stream configurations, then sends the start
                // frame and reads the reply. Any other major throws; EnableStream checks major_v
                // before calling.
                if (major_v != 1)
                {
                    throw new Exception("Invalid protocol version in use");
                }
                // StreamModificationsDone is cleared at the start of every enable attempt, before
                // any frame is sent.
                ConnectionInterface.DataContext.StreamModificationsDone = false;
                // An empty start frame or an unconfigured stream triggers configureStream. The
                // method only gives up if the start frame is still empty afterwards.
                if (ConnectionInterface.streamStartMsg.Count == 0 || !ConnectionInterface.streamConfigured)
                {
                    ConnectionInterface.configureStream(false, "");
                    if (ConnectionInterface.streamStartMsg.Count == 0)
                    {
                        ConnectionInterface.ConsoleOut("Protocol::EnableInterrupt: Stream start message not defined");

                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableInterrupt: Stream start message not defined", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                        return false;
                    }
                }
                else
                {
                    //Check if we need to Perform Non Destructve read write for KX
                    if (!ConnectionInterface.DataContext.PerformingRegisterDump)
                    {
                        //Register all the registers from the platform and send it to the device
                        ConnectionInterface.writeRegisters(new string[] { "configure" });
                        //sets the start stream messages, turn on MOT
                        ConnectionInterface.activateStream();
                    }
                    else
                    {
                        // During a register dump, the register write and stream activation are
                        // skipped, and only the existing start frame is sent below.
                        Console.Out.WriteLine("Protocol::EnableInterrupt: configure & activate stream skipped");
                    }
                }

                //some cases require 2 streams, update those streams here
                //Used for the FF and Acc
                if (ConnectionInterface.DataContext.SensorStreamConfig.EndsWith("_KX122_DT_FF"))
                {
                    // Both hard-coded frames start with length 8, matching their eight bytes, and
                    // differ only in their seventh byte. The 100 ms pause follows the second
                    // enable before the main start frame is sent.
                    EnableSecondInterrupt(new byte[] { 0x08, 0x07, 0x0D, 0x01, 0x02, 0x1F, 18, 0x0c });
                    Thread.Sleep(100);
                }
                else if (ConnectionInterface.DataContext.SensorStreamConfig == "KXG03_KX126_DT_FF")
                {
                    EnableSecondInterrupt(new byte[] { 0x08, 0x07, 0x0D, 0x01, 0x02, 0x1F, 20, 0x0c });
                    Thread.Sleep(100);
                }
                else
                {
                    // Without a second interrupt the indicator list is emptied, so the main
                    // stream's indicator ends up as its only entry.
                    ConnectionInterface.streamIndList.Clear();
                }

                try
                {
                    // The start frame is copied out of streamStartMsg once and reused unchanged
                    // for the retry further down.
                    int msgSIze = ConnectionInterface.streamStartMsg.Count;
                    byte[] msg = ConnectionInterface.streamStartMsg.ToArray();

                    // The FIFO FFT timer is stopped for non-FIFO channels, and restarted only
                    // after a successful start on a FIFO channel.
                    if(!ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
			        {
			        	ConnectionInterface.fftTimerFIFO.Change(Timeout.Infinite, Timeout.Infinite);  // Stop Timer
				    }

                    // Writes the stream start frame as prepared by configureStream, or as left in
                    // place by the configure and activate calls above.
                    ConnectionInterface.write(msg, msgSIze);

                    //changed to fixed length
                    //response will be EVKIT_MSG_ENABLE_INT_RESP.ind.status
                    byte[] resp = new byte[4];

                    // The reply is the number of bytes its length byte announces, or four zero
                    // bytes when no length arrives.
                    resp = ReadProtocolResponse(false, 1024, false);

                    // For this reply, index 1 holds the stream indicator, named status here. A
                    // nonzero indicator with the enable-interrupt reply type counts as a
                    // successful start.
                    byte messageType = resp[0];
                    byte status = resp[1];

                    // Successful Enable
                    if (messageType == EVKIT_MSG_ENABLE_INT_RESP && status != EVKIT_SUCCESS)
                    {
                        if(ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
                        {
                            // Refresh flush the FIFO buffer - otherwise we get incorrect data is then flushed when its re-enabled due to overspill.
                            ConnectionInterface.readRegister("KMX62", 0x7A, 1); 
                            // Restarts the FIFO FFT timer after a one-second delay, repeating at
                            // the FFT_refresh_interval setting.
                            ConnectionInterface.fftTimerFIFO.Change(1000, EvKit.Properties.Settings.Default.FFT_refresh_interval);  
                           
                        }
                        // useProtocolForData is turned on, and the indicator is inserted at index
                        // 0, ahead of any indicator added by the second interrupt.
                        ConnectionInterface.useProtocolForData = true;
                        ConnectionInterface.streamIndList.Insert(0, status);
                        return true;
                    }

                    // On a failed start, all streams are disabled, which also clears streamIndList
                    // and drains and flushes the connection. The start frame is then sent once
                    // more.
                    DisableAllStreams();

                    // Refresh flush the FIFO buffer - otherwise we get incorrect data is then flushed when its re-enabled due to overspill.
                    if (ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
                    {
                        ConnectionInterface.readRegister("KMX62", 0x7A, 1);                       
                    }
                    
                    ConnectionInterface.write(msg, msgSIze);                        

                    resp = ReadProtocolResponse(false, 1024, false);

                    messageType = resp[0];
                    status = resp[1];

                    // The second attempt uses the same rule. streamIndList was cleared by
                    // DisableAllStreams, so this indicator becomes its only entry.
                    if (messageType == EVKIT_MSG_ENABLE_INT_RESP && status != EVKIT_SUCCESS)
                    {
                        ConnectionInterface.useProtocolForData = true;
                        ConnectionInterface.streamIndList.Add(status);
                        return true;
                    }

                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableInterrupt: Invalid response: type: {0}, ind: {1}, status: {2}", messageType.ToString(), status.ToString(), resp[2].ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    // Returns false after two failed attempts, with the stream already disabled by
                    // the first failure.
                    return false;

                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("Protocol::EnableInterrupt", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    return false;
                }
            }

        }

        /// <summary>
        /// Enables the second interrupt.
        /// </summary>
        /// <param name="streamStartMsg">The stream start MSG.</param>
        /// <returns></returns>
        private static bool EnableSecondInterrupt(byte[] streamStartMsg)
        {
            // Major-1 only. Sends a prepared interrupt frame and appends its nonzero indicator
            // from reply index 1 to streamIndList. A zero indicator or a wrong reply type logs and
            // returns false, and any other major throws.
            if (major_v == 1)
            {

                try
                {
                    ConnectionInterface.write(streamStartMsg, streamStartMsg.Length);

                    //changed to fixed length
                    //response will be EVKIT_MSG_ENABLE_INT_RESP.ind.status
                    byte[] resp = new byte[4];

                    resp = ReadProtocolResponse(false, 1024, false);

                    byte messageType = resp[0];
                    byte status = resp[1];

                    if (messageType == EVKIT_MSG_ENABLE_INT_RESP && status != EVKIT_SUCCESS)
                    {
                        ConnectionInterface.streamIndList.Add(status);
                        return true;
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableSecondInterrupt: Invalid response: type: {0}, ind: {1}, status: {2}", messageType.ToString(), resp[1].ToString(), resp[2].ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("Protocol::EnableSecondInterrupt", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    return false;
                }
            }
            else
            {
                throw new Exception("Invalid protocol version in use");
            }
        }

        /// <summary>
        /// Disables all stream.
        /// </summary>
        /// <returns></returns>
        private static bool DisableAllStreams()
        {
            // The indicator list is emptied first, so it is empty afterwards even when the method
            // returns false because the connection is down.
            ConnectionInterface.streamIndList.Clear();
            if (!ConnectionInterface.IsConnected())
            {
                ConnectionInterface.ConsoleOut("Protocol::DisableAllStreams: Not connected");
                return false;
            }

            // Protocol-based data handling is switched off before the deactivate request is sent.
            ConnectionInterface.useProtocolForData = false;

            //Check if we need to Perform Non Destructve read write for KX
            if (!ConnectionInterface.DataContext.PerformingRegisterDump)
            {
                ConnectionInterface.deactivateStream();
            }
            else
            {
                Console.Out.WriteLine("Protocol::DisableAllStreams: Deactivate stream skipped");
            }

            // MAX20303 may send a powerOff, see what it was as we will clear this prior to setting it.
            GetProtocolVersion(!ConnectionInterface.shutdownInitiated, true);

            // GetProtocolVersion above runs in clearing mode unless shutdown has started, with
            // clearingInterrupt set, so pending replies are drained without being parsed as
            // versions. FlushConnection then discards whatever is left, and any connected device
            // gets true.
            ConnectionInterface.FlushConnection();
            return true;
        }
        #endregion  STREAMING FUNCTIONS END



        #region MACRO OPERATION RELATED FUNCTIONS ---------------------------------
        /// <summary>
        /// Enables the macro.
        /// </summary>
        /// <returns></returns>
        private static bool EnableMacro()
        {
            {
                // Major 2 and 3 stream start. Every configured frame except START_MACRO requests
                // is sent in order and its reply checked, then the held-back start requests are
                // sent last. The whole sequence may run twice, with all streams disabled in
                // between; any other major throws.
                if (major_v != 2 && major_v != 3)
                {
                    throw new Exception("Invalid protocol version in use");
                }
                ConnectionInterface.DataContext.StreamModificationsDone = false;
                // Same configure-or-write logic as the major-1 path, but checking the list of
                // start frames instead of a single frame.
                if (ConnectionInterface.streamStartMsgs.Count == 0 || !ConnectionInterface.streamConfigured)
                {
                    ConnectionInterface.configureStream(false, "");
                    if (ConnectionInterface.streamStartMsgs.Count == 0)
                    {
                        ConnectionInterface.ConsoleOut("Protocol::EnableMacro: Stream start messages not defined");
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: Stream start messages not defined", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                        return false;
                    }
                }
                else
                {
                    //Check if we need to Perform Non Destructve read write for KX
                    if (!ConnectionInterface.DataContext.PerformingRegisterDump)
                    {
                        //Register all the registers from the platform and send it to the device
                        ConnectionInterface.writeRegisters(new string[] { "configure" });
                        //Enable the MOT
                        ConnectionInterface.activateStream();
                    }
                    else
                    {
                        Console.Out.WriteLine("Protocol::EnableMacro: configure & activate stream skipped");
                    }
                }


                // Stream ids are collected afresh on each enable. The FIFO FFT timer is stopped
                // for non-FIFO channels before any frame goes out.
                ConnectionInterface.streamIndList.Clear();
                if (!ConnectionInterface.DataContext.FIFOEnabledChannelSelected())
                {
                    ConnectionInterface.fftTimerFIFO.Change(Timeout.Infinite, Timeout.Infinite);
                }


                // At most two attempts. A failure on the first disables all streams and tries
                // again; a failure on the second returns false.
                for (int i = 0; i < 2; i++)
                {
                    // msgSuccess reflects only the most recent frame or start request. If every
                    // frame is skipped and there are no start requests, it stays false and the
                    // attempt counts as failed.
                    bool msgSuccess = false;

                    List<List<byte>> startMacroMessageList = new List<List<byte>>();

                    foreach (List<byte> ba in ConnectionInterface.streamStartMsgs)
                    {

                        try
                        {
                            // Index 1 is the message type, after the length byte. START_MACRO
                            // requests are held back so all macros are created and filled before
                            // any of them starts; for example, [create, add, add, start] sends
                            // three frames, then the start.
                            if (ba[1] == EVKIT_MSG_START_MACRO_REQ)
                            {
                                startMacroMessageList.Add(ba);
                                continue;
                            }

                            // Frames are sent whole, including their own length byte, exactly as
                            // stored in streamStartMsgs.
                            int msgSIze = ba.Count;
                            byte[] msg = ba.ToArray();

                            // A six-byte GPIO configure frame has the same layout as the one
                            // configure_pin builds; checkMessageType decides whether it can be
                            // skipped.
                            if (msg.Length == (3 + 2 + 1))
                            {
                                //if we are enabling the gpio from this point it is safe to check and skip.
                                if (msg[1] == EVKIT_MSG_GPIO_CONFIG_REQ)
                                {
                                    if (ConnectionInterface.checkMessageType(msg))
                                    {
                                        continue;
                                    }
                                }
                            }

                            // msgSuccess is reset before each frame, so a success from the
                            // previous frame cannot carry over to this one.
                            msgSuccess = false;
                            ConnectionInterface.write(msg, msgSIze);

                            //changed to fixed length
                            //response will be EVKIT_MSG_CREATE_MACRO_RESP.type.status.macro id
                            //response will be EVKIT_MSG_ADD_MACRO_ACTION_RESP.type.status
                            //response will be EVKIT_MSG_START_MACRO_RESP.type.status.macro id
                            byte[] resp = new byte[4];

                            // Each reply is read to its announced length. Type and status sit at
                            // indexes 0 and 1, and for a create-macro reply the macro's stream id
                            // is at index 2.
                            resp = ReadProtocolResponse(false, 1024, false);

                            byte messageType = resp[0];
                            byte status = resp[1];

                            // A failed status is logged and leaves msgSuccess false, which ends
                            // this attempt below rather than returning.
                            if (status != EVKIT_SUCCESS)
                            {
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: FATAL: Invalid status: type: {0}, status: {1}", messageType.ToString(), status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            }
                            else if (msg[1] == EVKIT_MSG_CREATE_MACRO_REQ && messageType == EVKIT_MSG_CREATE_MACRO_RESP)
                            {
                                byte streamId = resp[2];
                                // Stream id 0 is rejected; nonzero ids are collected in the order
                                // the macros are created.
                                if (streamId != 0) //stream Id for macro
                                {
                                    ConnectionInterface.streamIndList.Add(streamId);
                                    msgSuccess = true;
                                }
                                else
                                {
                                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: FATAL: Invalid stream id: type: {0}, status: {1}, stream ind: {2}", messageType.ToString(), status.ToString(), streamId.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                }
                            }
                            else if (msg[1] == EVKIT_MSG_ADD_MACRO_ACTION_REQ && messageType == EVKIT_MSG_ADD_MACRO_ACTION_RESP)
                            {
                                msgSuccess = true;
                            }
                            else if (msg[1] == EVKIT_MSG_GPIO_CONFIG_REQ && messageType == EVKIT_MSG_GPIO_CONFIG_RESP)
                            {
                                msgSuccess = true;
                            }
                            else if (msg[1] == EVKIT_MSG_CONFIGURE_REQ && messageType == EVKIT_MSG_CONFIGURE_RESP)
                            {
                                msgSuccess = true;
                            }
                            else
                            {
                                // A reply whose type does not pair with the request returns false
                                // at once, without the second attempt.
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: FATAL: Invalid response: type: {0}, status: {1}", messageType.ToString(), status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                return false;
                            }

                            if (!msgSuccess)
                            {
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: Unable to enable macro: last response: type: {0}, status: {1}", messageType.ToString(), status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                // Held-back start requests are dropped, so none of them is sent
                                // after a failed frame.
                                startMacroMessageList.Clear();
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception here, such as a stored frame shorter than two bytes,
                            // ends the whole method with false.
                            LogHelper.Instance.PrintToAppErrorLog("Protocol::EnableMacro", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            return false;
                        }
                    }

                    //Deferred start of MACRO():
                    foreach (var startMacroMessage in startMacroMessageList)
                    {
                        try
                        {
                            int msgSIze = startMacroMessage.Count;
                            byte[] msg = startMacroMessage.ToArray();
                            ConnectionInterface.write(msg, msgSIze);
                            // With several start requests, each reply is read and discarded
                            // unchecked, and each start counts as a success. Only a single start
                            // request has its reply type verified.
                            if (startMacroMessageList.Count > 1)
                            {
                                ReadProtocolResponse(false, 1024, false);
                                ConnectionInterface.useProtocolForData = true; /* Only needed for multi macro, starting PUSH functions */
                                msgSuccess = true;
                                continue;
                            }

                            byte[] resp = new byte[4];

                            resp = ReadProtocolResponse(false, 1024, false);

                            byte messageType = resp[0];
                            byte status = resp[1];

                            // A single start request must receive a start-macro reply; anything
                            // else returns false without the second attempt.
                            if (msg[1] == EVKIT_MSG_START_MACRO_REQ && messageType == EVKIT_MSG_START_MACRO_RESP)
                            {
                                msgSuccess = true;
                                ConnectionInterface.useProtocolForData = true;
                            }
                            else
                            {
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: FATAL: Invalid response: type: {0}, status: {1}", messageType.ToString(), status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                return false;
                            }

                            if (!msgSuccess)
                            {
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: Unable to enable macro: last response: type: {0}, status: {1}", messageType.ToString(), status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.PrintToAppErrorLog("Protocol::EnableMacro", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            return false;
                        }
                    }


                    // After a failed attempt, the indicators are cleared and protocol data
                    // handling is turned off before deciding whether to retry or give up.
                    if (!msgSuccess)
                    {
                        ConnectionInterface.streamIndList.Clear();

                        ConnectionInterface.useProtocolForData = false; // order of op must be reveresed, could cause timeout issue.

                        if (i == 0)
                        {
                            // First failure: disable everything, which also drains and flushes the
                            // connection, then the for loop runs the second attempt.
                            DisableAllStreams();
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::EnableMacro: FATAL: Unable to enable macro"), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            return false;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Reached only after an attempt succeeds and breaks out of the loop.
                return true;
            }
        }

        #endregion-----------------------MACRO OPERATION RELATED FUNCTIONS ---------------------------------

        #region READ REGISTER FUNCTION ------------------------------------------

        /// <summary>
        /// Reads the register.
        /// </summary>
        /// <param name="sad">The bus identifier</param>
        /// <param name="target">The target (e.g. bus protocol) mask</param>
        /// <param name="addr">The address mask</param>
        /// <param name="length">The length</param>
        /// <returns></returns>
        public static byte[] ReadReg(byte sad, byte target, byte[] addr, int length = 1)
        {
            // Multi-byte-address read for majors 2 and 3; other majors send nothing and return an
            // empty array. Failures of any kind are logged and also give an empty array, never
            // null, so callers test Length rather than null.
            byte[] resp = new byte[1];

            ConnectionInterface.ConsoleOut(string.Format("Protocol::ReadReg: sad: {0}, addr: {1}", sad.ToString(), string.Join(":", addr)));

            List<byte> val = new List<byte>();
            byte[] status = new byte[4];

            try
            {
                if (major_v == 2)
                {
                    List<byte> cmdList = new List<byte>();

                    // Major-2 frame: length addr.Length + 5, type, target, sad, the address bytes,
                    // then the byte count. For addr {0x10, 0x11} and length 4 that is seven bytes:
                    // 07 03 target sad 10 11 04.
                    byte msgLength = (byte)(addr.Length + 5);
                    cmdList.Add(msgLength);
                    cmdList.Add(EVKIT_MSG_READ_REQ_2);
                    cmdList.Add(target);
                    cmdList.Add(sad);

                    cmdList.AddRange(addr); //adds all the address command to the list

                    // The count is cast to a byte, so a major-2 frame can ask for at most 255
                    // bytes.
                    cmdList.Add((byte)length);
                    byte[] readReq = cmdList.ToArray();

                    ConnectionInterface.write(readReq, msgLength);
                    resp = new byte[1024];

                    // A zero-length reply is logged and the result stays empty.
                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_READ_RESP_2);

                        byte messageType = resp[0];
                        byte status1 = resp[1];

                        if (messageType == EVKIT_MSG_READ_RESP_2 && status1 == EVKIT_SUCCESS)
                        {
                            // Data starts at index 2, after type and status; exactly length bytes
                            // are copied, whatever length the reply itself announced.
                            int offset = 2;
                            for (int i = 0; i < length; i++)
                            {
                                val.Add(resp[offset]);
                                offset++;
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: got invalid response : messageType: {0}, status: {1}", messageType, status1), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
                else if (major_v == 3)
                {
                    // The major-3 frame adds an address count after sad: length 6 + addr.Length,
                    // type, target, sad, count, addresses, then the byte count. Convert.ToByte
                    // throws OverflowException for more than 249 address bytes, which the catch
                    // turns into an empty result.
                    byte msgLength = Convert.ToByte(6 + addr.Length);
                    List<byte> cmdList = new List<byte> { msgLength, EVKIT_MSG_READ_REQ_3, target, sad, (byte)addr.Length };
                    cmdList.AddRange(addr);
                    cmdList.Add((byte)length);
                    byte[] readReq = cmdList.ToArray();

                    // Counts above 127 replace the last byte with the two-byte packed form from
                    // PackLengthField and grow the frame by one; 200, for example, becomes C8 01.
                    if (length > 127)
                    {
                        int lenParam = PackLengthField(length);
                        byte[] lenBuf = BitConverter.GetBytes((ushort)lenParam);
                        msgLength += 1;
                        cmdList = cmdList.Take(cmdList.Count - 1).ToList();
                        cmdList.Add(lenBuf[0]);
                        cmdList.Add(lenBuf[1]);
                        readReq = cmdList.ToArray();
                    }

                    ConnectionInterface.write(readReq, msgLength);
                    resp = new byte[1024];

                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        // UnpackLengthField may read a second length byte from the connection, so
                        // it has to run right after readByte and before the body is read.
                        respLength = UnpackLengthField(respLength);
                        ConnectionInterface.read(ref resp, respLength - 1);

                        byte messageType = resp[0];
                        byte status1 = resp[1];

                        if (messageType == EVKIT_MSG_READ_RESP_3 && status1 == EVKIT_SUCCESS)
                        {
                            int offset = 2;
                            for (int i = 0; i < length; i++)
                            {
                                val.Add(resp[offset]);
                                offset++;
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: got invalid response : messageType: {0}, status: {1}", messageType, status1), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::ReadReg", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }

            ConnectionInterface.ConsoleOut(string.Format("Read resp: {0}", string.Join(",", val)));
            return val.ToArray();
        }

        /// <summary>
        /// Reads the register.
        /// </summary>
        /// <param name="sad">The bus identifier</param>
        /// <param name="target">The target (e.g. bus protocol) mask</param>
        /// <param name="addr">The address mask</param>
        /// <param name="length">The length</param>
        /// <returns></returns>
        public static byte[] ReadReg(byte sad, byte target, byte addr, int length = 1)
        {
            // Single-address read for majors 1 to 3; any other major sends nothing. Failures are
            // logged, except a mismatched major-1 reply, which is dropped without a log. All of
            // them return an empty array.
            byte[] resp = new byte[1];

            ConnectionInterface.ConsoleOut(string.Format("Protocol::ReadReg: sad: {0}, addr: {1}", sad.ToString(), addr.ToString()));

            List<byte> val = new List<byte>();
            try
            {
                if (major_v == 1)
                {
                    // Major-1 frame: five bytes, namely length 5, type, sad, address and count.
                    // This version has no target byte.
                    byte[] readReq = new byte[] { 0x05, EVKIT_MSG_READ_REQ, sad, addr, (byte)length };
                    ConnectionInterface.write(readReq, readReq.Length);
                    resp = new byte[1024];

                    int msgLength = ConnectionInterface.readByte();
                    if (msgLength > 0)
                    {
                        ConnectionInterface.read(ref resp, msgLength - 1, false, EVKIT_MSG_READ_RESP);

                        byte messageType = resp[0];
                        byte ind = resp[1];
                        byte addr1 = resp[2];
                        byte status = resp[3];

                        // Major-1 replies are type, indicator, echoed address, status, then data.
                        // The echoed address must equal the requested one, and data starts at
                        // index 4.
                        if (messageType == EVKIT_MSG_READ_RESP && addr1 == addr && status == EVKIT_SUCCESS)
                        {
                            int offset = 4;
                            for (int i = 0; i < length; i++)
                            {
                                val.Add(resp[offset]);
                                offset++;
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
                else if (major_v == 2)
                {
                    // Major-2 frame: length 6, type, target, sad, address, count; data comes back
                    // from index 2.
                    byte[] readReq = new byte[] { 0x06, EVKIT_MSG_READ_REQ_2, target, sad, addr, (byte)length };
                    ConnectionInterface.write(readReq, readReq.Length);
                    resp = new byte[1024];

                    int msgLength = ConnectionInterface.readByte();
                    if (msgLength > 0)
                    {
                        ConnectionInterface.read(ref resp, msgLength - 1, false, EVKIT_MSG_READ_RESP_2);

                        byte messageType = resp[0];
                        byte status = resp[1];

                        if (messageType == EVKIT_MSG_READ_RESP_2 && status == EVKIT_SUCCESS)
                        {
                            int offset = 2;
                            for (int i = 0; i < length; i++)
                            {
                                val.Add(resp[offset]);
                                offset++;
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: got invalid response : messageType: {0}, status: {1}", messageType, status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
                else if (major_v == 3)
                {
                    // Major-3 frame: length 7, with an address count of 1 before the address. A
                    // count above 127 is sent in packed two-byte form, and the frame grows to 8
                    // bytes; a count of 200 makes the tail C8 01.
                    byte msgLength = 7;
                    byte[] readReq = new byte[] { msgLength, EVKIT_MSG_READ_REQ_3, target, sad, 1, addr, (byte)length };

                    if (length > 127)
                    {
                        int lenParam = PackLengthField(length);
                        byte[] lenBuf = BitConverter.GetBytes((ushort)lenParam);
                        msgLength += 1;
                        readReq = new byte[] { msgLength, EVKIT_MSG_READ_REQ_3, target, sad, 1, addr, lenBuf[0], lenBuf[1] };
                    }

                    ConnectionInterface.write(readReq, msgLength);
                    resp = new byte[1024];

                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        // Reads the second length byte when the first has bit 7 set, so respLength
                        // is the full unpacked length.
                        respLength = UnpackLengthField(respLength);
                        ConnectionInterface.read(ref resp, respLength - 1);

                        byte messageType = resp[0];
                        byte status = resp[1];

                        if (messageType == EVKIT_MSG_READ_RESP_3 && status == EVKIT_SUCCESS)
                        {
                            int offset = 2;
                            for (int i = 0; i < length; i++)
                            {
                                val.Add(resp[offset]);
                                offset++;
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: got invalid response : messageType: {0}, status: {1}", messageType, status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadReg: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::ReadReg", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }

            ConnectionInterface.ConsoleOut(string.Format("Read resp: {0}", string.Join(",", val)));
            return val.ToArray();
        }
        #endregion  -----------------------READ REGISTER FUNCTION --------------------------------------

        #region WRITE REGISTER FUNCTIONS -----------------------------------------------

        /// <summary>
        /// Writes the register.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>

        public static bool WriteReg(byte sad, byte target, byte addr, byte value)
        {
            // Writes one byte to one register. Returns false when not connected or when the reply
            // is wrong. Streaming is paused for the duration when
            // disableStreamDuringRegisterReadWrite is set, and restored in the finally block even
            // after an exception.
            bool success = true;

            ConnectionInterface.ConsoleOut(string.Format("Protocol::WriteReg: sad: {0}, target: {1}, addr: {2}, value: {3}", sad.ToString(), target.ToString(), addr.ToString(), value.ToString()));

            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("Protocol::WriteReg: Not connected");
                return false;
            }

            // streamDisabled records whether this call itself turned streaming off, so the finally
            // block only turns back on what was on before.
            bool streamDisabled = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            try
            {
                if(streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = false;
                }
                if (major_v == 1)
                {
                    // Major-1 frame: length 5, type, sad, address, value. The reply must carry the
                    // write-reply type, echo the address at index 2 and report success at index 3.
                    byte[] readReq = new byte[] { 0x05, EVKIT_MSG_WRITE_REQ, sad, addr, value };
                    ConnectionInterface.write(readReq, readReq.Length);
                    //Changes EVKIT_MSG_WRITE_RESP.addr1.status
                    byte[] resp = new byte[4];
                    resp = ReadProtocolResponse(false, 1024, false);

                    if (resp[0] != EVKIT_MSG_WRITE_RESP || resp[2] != addr || resp[3] != EVKIT_SUCCESS)
                    {
                        byte[] rResp = new byte[4];
                        // Only the first four reply bytes go into the log message.
                        Array.Copy(resp, rResp, rResp.Length);
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::WriteReg: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        success = false;
                    }
                }
                else if (major_v == 2 || major_v == 3)
                {
                    // Majors 2 and 3 share one frame: length 6, type, target, sad, address, value.
                    // The reply needs the write-reply type and a success status.
                    byte[] writeReq = new byte[] { 0x06, EVKIT_MSG_WRITE_REQ_2, target, sad, addr, value };
                    ConnectionInterface.write(writeReq, writeReq.Length);
                    //response will be EVKIT_MSG_WRITE_RESP_2.status
                    byte[] resp = new byte[1024];

                    int msgLength = ConnectionInterface.readByte();
                    if (msgLength > 0)
                    {
                        ConnectionInterface.read(ref resp, msgLength - 1, false, EVKIT_MSG_WRITE_RESP_2);                        

                        if (resp[0] != EVKIT_MSG_WRITE_RESP_2 || resp[1] != EVKIT_SUCCESS)
                        {
                            byte[] rResp = new byte[msgLength];
                            Array.Copy(resp, rResp, msgLength);
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::WriteReg: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            success = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::WriteReg", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }
            finally
            {
                if(streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }
            
            return success;
        }

        /// <summary>
        /// Sends a prepared byte sequence to sad on target as a major-2 or major-3 write, with no
        /// separate address byte; the callers put address, data and check bytes inside value. Uses
        /// the same connection check and streaming pause as WriteReg, and other majors send
        /// nothing.
        /// </summary>
        public static bool WriteRegCRC(byte sad, byte target, byte[] value)
        {
            bool success = true;

            ConnectionInterface.ConsoleOut(string.Format("Protocol::WriteRegCRC: sad: {0}, target: {1}, value: {2}", sad.ToString(), target.ToString(), value.ToString()));

            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("Protocol::WriteRegCRC: Not connected");
                return false;
            }

            bool streamDisabled = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            try
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = false;
                }
                
                if (major_v == 2 || major_v == 3)
                {
                    // Frame length is 4 + value.Length, so five value bytes give 9. Convert.ToByte
                    // throws for value arrays longer than 251, and the catch returns false.
                    byte msgLength = Convert.ToByte(4 + value.Length);
                    List<byte> cmdList = new List<byte>();
                    cmdList.Add(msgLength);
                    cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
                    cmdList.Add(target);
                    cmdList.Add(sad);
                    cmdList.AddRange(value);
                    byte[] writeReq = cmdList.ToArray();

                    ConnectionInterface.write(writeReq, writeReq.Length);
                    //response will be EVKIT_MSG_WRITE_RESP_2.status
                    byte[] resp = new byte[1024];

                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                        if (resp[0] != EVKIT_MSG_WRITE_RESP_2 || resp[1] != EVKIT_SUCCESS)
                        {
                            byte[] rResp = new byte[respLength];
                            Array.Copy(resp, rResp, respLength);
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::WriteRegCRC: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            success = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::WriteRegCRC", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }
            finally
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Writes the register.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="value">The value.</param>
        /// <param name="registerIsBigEndian">if set to <c>true</c> [register is big endian].</param>
        /// <returns>Success</returns>
        public static bool WriteReg(byte sad, byte target, byte addr, byte[] value, bool registerIsBigEndian = false)
        {
            // Multi-byte register write for majors 2 and 3, with the same connection guard and
            // streaming pause as the single-byte form.
            bool success = true;

            ConnectionInterface.ConsoleOut(string.Format("Protocol::WriteReg: sad: {0}, target: {1}, addr: {2}, value: {3}", sad.ToString(), target.ToString(), addr.ToString(), string.Join(",", value)));

            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("Protocol::WriteReg: Not connected");
                return false;
            }

            bool streamDisabled = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            try
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = false;
                }
               
                if (major_v == 2 || major_v == 3)
                {
                    //for now, only support 32bit write register
                    if (value.Length == 4 & registerIsBigEndian)
                    {
                        // Only four-byte values are reversed for big-endian registers.
                        // Array.Reverse works on the caller's own array, which stays reversed
                        // after the call. For {01 02 03 04} the frame carries 04 03 02 01.
                        Array.Reverse(value);
                    }

                    // Length is 5 + value.Length, covering the length byte, type, target, sad and
                    // address plus the data; four data bytes give 9.
                    byte msgLength = Convert.ToByte(5 + value.Length);
                    List<byte> cmdList = new List<byte>();
                    cmdList.Add(msgLength);
                    cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
                    cmdList.Add(target);
                    cmdList.Add(sad);
                    cmdList.Add(addr);
                    cmdList.AddRange(value);
                    byte[] writeReq = cmdList.ToArray();

                    ConnectionInterface.write(writeReq, writeReq.Length);
                    //response will be EVKIT_MSG_WRITE_RESP_2.status
                    byte[] resp = new byte[1024];

                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                        if (resp[0] != EVKIT_MSG_WRITE_RESP_2 || resp[1] != EVKIT_SUCCESS)
                        {
                            byte[] rResp = new byte[respLength];
                            Array.Copy(resp, rResp, respLength);
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::WriteReg: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            success = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::WriteReg", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }
            finally
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }

            return success;
        }
        #endregion

        #region WRITE REGISTER PACKING REQUEST FUNCTIONS --------------------------------------------

        /// <summary>
        /// Packs the write request4.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="address">The address.</param>
        /// <param name="target">The target.</param>
        /// <param name="values">The values.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest4(byte sad, byte address, byte target, byte[] values, EvKit.CRC crcData = null)
        {

            // Each value byte is followed by its own CRC8, computed over that byte alone with the
            // same arguments the other CRC8 helpers here use. {A, B} becomes A crc(A) B crc(B),
            // sent as one multi-byte register write.
            List<byte> dataPayload1 = new List<byte>();
            foreach (byte val in values)
            {
                dataPayload1.Add(val);
                dataPayload1.Add((byte)ConnectionInterface.CalculateCrc8(new byte[] { val }, 0x131, 0, "msb", crcData));
            }

            byte[] dataPayload = dataPayload1.ToArray();

            // Passes false for big-endian, so WriteReg never reverses the interleaved payload.
            bool status = WriteReg(sad, target, address, dataPayload, false);
            return status;

        }
        /// <summary>
        /// Packing and Un-packing for BUS1 protocol 5
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="address">The address.</param>
        /// <param name="target">The target.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static bool PackWriteRequest5(byte sad, byte[] address, byte target, byte[] values)
        {
            // The address bytes and values are simply concatenated, with no check bytes. Address
            // {01 02} with value {AA} gives a three-byte body and a frame length of 7.
            byte[] cmdData = address.Concat(values).ToArray();

            bool success = true;

            if (!ConnectionInterface.IsConnected())
            {
                Console.Out.WriteLine("Protocol::PackWriteRequest5: Not connected");
                return false;
            }

            bool streamDisabled = ConnectionInterface.disableStreamDuringRegisterReadWrite && ConnectionInterface.DataContext.Streaming;

            try
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = false;
                }

                if (major_v == 2 || major_v == 3)
                {
                    // Same frame as WriteRegCRC: length, type, target, sad, body. Convert.ToByte
                    // throws for bodies over 251 bytes, and the catch returns false.
                    byte msgLength = Convert.ToByte(4 + cmdData.Length);
                    List<byte> cmdList = new List<byte>();
                    cmdList.Add(msgLength);
                    cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
                    cmdList.Add(target);
                    cmdList.Add(sad);
                    cmdList.AddRange(cmdData);
                    byte[] writeReq = cmdList.ToArray();

                    ConnectionInterface.write(writeReq, writeReq.Length);
                    //response will be EVKIT_MSG_WRITE_RESP_2.status
                    byte[] resp = new byte[1024];

                    int respLength = ConnectionInterface.readByte();
                    if (respLength > 0)
                    {
                        ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                        if (resp[0] != EVKIT_MSG_WRITE_RESP_2 || resp[1] != EVKIT_SUCCESS)
                        {
                            byte[] rResp = new byte[respLength];
                            Array.Copy(resp, rResp, respLength);
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest5: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            success = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::PackWriteRequest5", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }
            finally
            {
                if (streamDisabled)
                {
                    ConnectionInterface.DataContext.Streaming = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Packs the write request6 _12.
        /// Protocol: write_register_command
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="target">The target.</param>
        /// <param name="values">The values.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest6_12(byte sad, byte addr, byte target, byte[] values, EvKit.CRC crcData = null)
        {
            // The control byte is sad shifted left one place, leaving bit 0 clear for a write.
            // Only its CRC8 goes into each frame, not the control byte itself; for sad 0x30 the
            // CRC is taken over 0x60.
            byte[] controlBit = new byte[] { (byte)(sad << 1) };
            int calcBitCrc = ConnectionInterface.CalculateCrc8(controlBit, 0x131, 0, "msb", crcData);

            bool success = false;

            // One frame per value: crc(control), address, crc(address), value, crc(value), sent
            // through WriteRegCRC. The address then steps by one and wraps from 0xFF to 0x00.
            foreach (byte val in values)
            {
                int calcAddrCrc = ConnectionInterface.CalculateCrc8(new byte[] { addr }, 0x131, 0, "msb", crcData);
                byte[] headerData = new byte[] { (byte)calcBitCrc, addr, (byte)calcAddrCrc };

                int calcValCrc = ConnectionInterface.CalculateCrc8(new byte[] { val }, 0x131, 0, "msb", crcData);
                byte[] txData = new byte[] { val, (byte)calcValCrc };

                if (debugMode) Console.WriteLine("TXDATA " + string.Join(":", txData));

                byte[] cmdData = headerData.Concat(txData).ToArray();

                if (debugMode) Console.WriteLine("WriteDataCrc6 " + string.Join(":", cmdData));

                success = WriteRegCRC(sad, target, cmdData);

                addr += 1;
            }
            // Only the last write's result is returned; an empty values array returns false
            // without writing anything.
            return success;
        }

        /// <summary>
        /// Packs the write request7_3.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="value">The values.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest7_3(string deviceId, byte sad, byte target, byte addr, byte[] value, EvKit.CRC crcData = null)
        {
            // Bit 7 of the address is set before writing, so 0x10 is sent as 0x90, then 0x91 for
            // the next byte. Each value goes out as a two-byte register write {value, crc}, where
            // the CRC covers the modified address and the value.
            addr |= 0x80;
            bool status = false;
            foreach (byte val in value)
            {
                byte[] toCalcCrcData = new byte[] { addr, val };
                int calcCrc = ConnectionInterface.CalculateCrc8(toCalcCrcData, 0x131, 0, "msb", crcData);
                byte[] dataPayload = new byte[] { val, (byte)calcCrc };

                // When register writes are being reported, each byte raises a notification with
                // the value, its CRC and the address actually sent.
                if (ConnectionInterface.DataContext.OutputRegisterWrites)
                {                   
                    ConnectionInterface.DataContext.SendNotificationEvent(new EvKit.Notification
                    {
                        Type = "Register write",
                        Value = string.Format("0x{0} 0x{1}", dataPayload[0].ToString("X2"), dataPayload[1].ToString("X2")),
                        Description = string.Format("{0}: address: 0x{1}", deviceId, addr.ToString("X2")),
                    });
                }

                status = WriteReg(sad, target, addr, dataPayload);
                // Stepping the address is byte arithmetic, so after 0xFF it wraps to 0x00 and bit
                // 7 is no longer set for later bytes. The returned status is that of the last
                // write.
                addr += 0x01;
            }
            return status;
        }

        /// <summary>
        /// UART frame packing helper for writes
        /// </summary>
        /// <param name="partID"></param>
        /// <param name="addr"></param>
        /// <param name="sad"></param>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequestUart(byte partID, byte addr, byte sad, byte target, byte[] value, EvKit.CRC crcData = null)
        {
            // Frame: header 0x55, control byte, a count of 1, address, value bytes, then a CRC16
            // over everything after the header. The CRC bytes are appended in the order
            // CalculateCrc16 returns them, and the whole frame goes out through writeRequestUART
            // with identifier 0.
            List<byte> rwData = new List<byte>();

            byte header = 0x55;
            int NRW = 1;
            /*Bit 31 W/R flag is set to 0 remove the MSB*/
            int control = partID & ~(1 << 7);

            // The control byte is partID with bit 7 cleared, which marks a write: 0x83 becomes
            // 0x03.
            rwData.Add(header);
            rwData.Add((byte)control);
            rwData.Add((byte)NRW);
            rwData.Add(addr);
            rwData.AddRange(value);

            // Prep for CRC
            byte[] tmpArr = new byte[rwData.Count - 1];
            // The header byte is dropped from the copy before the CRC is computed, so the CRC
            // starts at the control byte.
            byte[] sendArr = rwData.ToArray();
            Array.Copy(sendArr, 1, tmpArr, 0, rwData.Count - 1);

            byte[] crc16 = ConnectionInterface.CalculateCrc16(tmpArr, 0x8005, 0, crcData, true);
            rwData.AddRange(crc16);

            byte[] msg = rwData.ToArray();
            return writeRequestUART(target, sad, 0, addr, msg);

        }

        /// <summary>
        /// SPI DMA3 protocol helper function that converts Solnoto register address and data value into byte sequence 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="identifier"></param>
        /// <param name="register"></param>
        /// <param name="values"></param>
        /// <param name="deviceId"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest9(byte target, byte identifier, byte register, byte[] values, string deviceId, EvKit.CRC crcData = null)
        {
            // Builds the bit-packed write frame from the SPI part count and the device's part id,
            // then wraps it in a WRITE_REQ_2 frame addressed by identifier. There is no try block,
            // so a register other than 0, 1, 2, 3 or 8 makes packBit30UartFrame's dictionary
            // lookup throw KeyNotFoundException to the caller.
            int partCount = ConnectionInterface.getPartCount("spi");
            byte partId = ConnectionInterface.GetPartIdSPI(deviceId);

            bool success = true;

            // packBit30UartFrame gets the write message type, so its command nibble comes from
            // REG_TO_WRITE_CMD and part_id batch headers follow the command word.
            byte[] message = packBit30UartFrame(identifier, register, values, EVKIT_MSG_WRITE_REQ_2, partCount, partId);

            List<byte> cmdList = new List<byte>();
            // Length is the packed frame plus four. That frame is sixteen 0xFF bytes, the
            // four-byte command word and part_id copies of the four-byte batch header, so part id
            // 2 gives 28 + 4 = 32.
            byte msgLength = (byte)(message.Length + 4);
            cmdList.Add(msgLength);
            cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(message);

            byte[] toWrite = cmdList.ToArray();

            ConnectionInterface.write(toWrite, toWrite.Length);

            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {

                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                if (res[0] != EVKIT_MSG_WRITE_RESP_2 || res[1] != EVKIT_SUCCESS)
                {
                    success = false;
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest9: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }

            return success;

        }
        /// <summary>
        /// Packs the write request10.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="cs">The cs.</param>
        /// <param name="partId">The part identifier.</param>
        /// <param name="address">The address.</param>
        /// <param name="values">The values.</param>
        /// <param name="endian">The endian.</param>
        /// <param name="crcData">The CRC data.</param>
        /// <returns></returns>
        public static bool PackWriteRequest10(byte target, byte cs, byte partId, byte[] address, byte[] values, EvKit.SensorInfrastructure.Values.Enums.Endian endian, EvKit.CRC crcData = null)
        {
            // Builds three 16-bit words (0x4000 | partId, the address, the value) and converts
            // them to bytes in the requested byte order. It optionally appends a CRC16, pads with
            // zero words, and sends the result as a WRITE_REQ_2 frame to chip select cs. A missing
            // or zero-length reply returns false.
            bool success = true;
            List<byte> cmdList = new List<byte>();

            ushort[] frame = makeWriteFrameProtocol10(partId, address, values);


            List<byte> frameBytes = ConversionHelper.ConvertUShortToByteArray(frame, endian).ToList();
            // The CRC16 over the frame bytes uses the crcData settings with 0 as the second and
            // third arguments. It is reversed for big-endian so it follows the same byte order as
            // the words.
            if (crcData != null)
            {
                byte[] crc16Array = ConnectionInterface.CalculateCrc16(frameBytes.ToArray(), 0, 0, crcData, true);
                if (endian == EvKit.SensorInfrastructure.Values.Enums.Endian.BIG_ENDIAN)
                {
                    Array.Reverse(crc16Array);
                }
                frameBytes.AddRange(crc16Array);
            }
            // One zero word is added for each part after the first: part id 3 adds four zero
            // bytes, and part id 0 or 1 adds none.
            for (int i = 0; i < (partId - 1); i++)
            {
                frameBytes.Add(0x00);
                frameBytes.Add(0x00);
            }

            byte[] message = frameBytes.ToArray();

            // Frame length is the message plus four, for the length, type, target and cs bytes.
            int msgLength = message.Length + 4;
            cmdList.Add((byte)msgLength);
            cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
            cmdList.Add(target);
            cmdList.Add(cs);
            cmdList.AddRange(message);
            byte[] toWrite = cmdList.ToArray(); 

            ConnectionInterface.write(toWrite, toWrite.Length);

            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                if (res[0] != EVKIT_MSG_WRITE_RESP_2 || res[1] != EVKIT_SUCCESS)
                {
                    success = false;
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest11: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
            else
            {
                success = false;
            }

            return success;

        }
        /// <summary>
        /// XDK Packing and Un-packing for BUS 1 protocol 11
        ///  <ident><reg><len><data><crc8>
        /// </summary>
        /// <param name="target"></param>
        /// <param name="identifier"></param>
        /// <param name="register"></param>
        /// <param name="values"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest11(byte target, byte identifier, byte register, byte[] values, EvKit.CRC crcData = null)
        {
            // Payload: 0x40, register, value count, values, then a CRC8 over register, count and
            // values only, leaving the leading 0x40 out. Register 0x20 with two values gives a
            // six-byte payload and a frame length of 10.
            bool success = true;
            List<byte> dataPayload = new List<byte>();

            dataPayload.Add(0x40);
            dataPayload.Add(register);
            dataPayload.Add((byte)values.Length);
            dataPayload.AddRange(values);

            List<byte> toCalcCrc = new List<byte>();
            toCalcCrc.Add(register);
            toCalcCrc.Add((byte)values.Length);
            toCalcCrc.AddRange(values);

            int tmpCalc = ConnectionInterface.CalculateCrc8(toCalcCrc.ToArray(), 0x131, 0, "msb", crcData);  //calculates the crc on the payload 
            dataPayload.Add((byte)tmpCalc);

            byte[] raw = dataPayload.ToArray();

            byte msgLength = (byte)(raw.Length + 4);

            List<byte> cmdList = new List<byte>();
            cmdList.Add(msgLength);
            cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(raw);
            byte[] toWrite = cmdList.ToArray();

            ConnectionInterface.write(toWrite, toWrite.Length);

            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                if (res[0] != EVKIT_MSG_WRITE_RESP_2 || res[1] != EVKIT_SUCCESS)
                {
                    success = false;
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest11: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Packs the write request13.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="target">The target.</param>
        /// <param name="values">The values.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest13(byte sad, byte addr, byte target, byte[] values, EvKit.CRC crcData = null)
        {
            // values must hold at least one byte, since values[0] is read without a length check.
            // The first value's check byte covers the control byte (sad shifted left one), the
            // address and the value, using 0x107 as the second CRC argument instead of the 0x131
            // the other CRC8 helpers pass.
            List<byte> wData = new List<byte>();
            wData.Add(addr);
            wData.Add(values[0]);

            byte busLine = (byte)(sad << 1);

            int tmpCalc = ConnectionInterface.CalculateCrc8(new byte[] { busLine, addr, values[0] }, 0x107, 0x00, "msb", crcData);
            wData.Add(Convert.ToByte(tmpCalc));

            // Every further value gets a check byte over itself alone, so {A, B, C} becomes addr A
            // crc B crc C crc, seven bytes sent through WriteRegCRC.
            if (values.Length > 1)
            {
                for (int i = 1; i < values.Length; i++)
                {
                    wData.Add(values[i]);
                    wData.Add((byte)ConnectionInterface.CalculateCrc8(new byte[] { values[i] }, 0x107, 0, "msb", crcData));
                }
            }
            byte[] msg = wData.ToArray();

            bool success = WriteRegCRC(sad, target, msg);
            return success;
        }

        /// <summary>
        /// Packs the write request14.
        /// </summary>
        /// <param name="partID"></param>
        /// <param name="addr"></param>
        /// <param name="sad"></param>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static bool PackWriteRequest14(byte partID, byte addr, byte sad, byte target, byte[] value, EvKit.CRC crcData = null)
        {
            // Delegates unchanged to PackWriteRequestUart, so protocol-14 writes use exactly the
            // same frame and CRC.
            return PackWriteRequestUart(partID, addr, sad, target, value, crcData);
        }

        /// <summary>
        /// Branoria protocol 15 Version 2 I2C wr write frame packing and unpacking helper
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="sad"></param>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>

        public static bool PackWriteRequest15(byte addr, byte sad, byte target, byte[] value, EvKit.CRC crcData = null)
        {
            // Only value[0] is written. The frame is length 7, type, target, sad, bus line, the
            // value, and an XNOR check over bus line and value. There is no try block, so
            // Convert.ToByte below throws OverflowException to the caller for any addr of 128 or
            // more.
            bool success = true;
            //Discard LSB and Append WR bit
            byte busLine = Convert.ToByte(addr << 1 | 0x01);

            List<byte> cmdList = new List<byte>();
            List<byte> data = new List<byte>();
            data.Add(value[0]);
            data.Add((byte)ConnectionInterface.xnorErrorDetection(busLine, value[0]));


            cmdList.Add((byte)(5 + data.Count));
            cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
            cmdList.Add(target);
            cmdList.Add(sad);
            cmdList.Add(busLine);
            cmdList.AddRange(data.ToArray());

            byte[] msg = cmdList.ToArray();

            ConnectionInterface.write(msg, msg.Length);
            //response will be EVKIT_MSG_WRITE_RESP_2.status
            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                if (res[0] != EVKIT_MSG_WRITE_RESP_2 || res[1] != EVKIT_SUCCESS)
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest15: Invalid response:message Id {0} status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    success = false;
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackWriteRequest15: Invalid message Length {0}", rLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }

            return success;
        }

        #endregion 

        #region READ REGISTER PACKING REQUEST FUNCTIONS ----------------------------------------

        /// <summary>
        /// Packs the read request7_3.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target bus.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="resp">The resp.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest7_3(byte sad, byte target, byte addr, byte protocol, byte[] resp, int length, EvKit.CRC crcData = null)
        {
            // Reads length registers one at a time. For each address it sends the command {addr,
            // 0xFF, crc} through a ReadReg with a count of 0, then polls with a three-byte ReadReg
            // until data arrives. Any CRC mismatch returns null for the whole read rather than a
            // partial result.
            byte[] returnNull = null;
            byte[] retVal = new byte[length];

            List<byte> resVal = new List<byte>();

            for (int i = 0; i < length; i++)
            {
                byte[] toCalcCrcData = new byte[] { addr, 0xff };
                int calcCrc = ConnectionInterface.CalculateCrc8(toCalcCrcData, 0x131, 0x00, "msb", crcData);
                byte[] msg = new byte[] { addr, 0xff, (byte)calcCrc };

                int j = 0;

                // Up to five tries, 500 ms apart, to send the command frame; a ReadReg with a
                // count of 0 returns no data bytes.
                for (j = 0; j < 5; j++)
                {

                    ReadReg(sad, target, msg, 0);
                    if (resp.Count() >= 1)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }

                // Polls up to five times, 500 ms apart, for the three-byte reply: echoed address,
                // data, CRC. If all five tries come back empty, indexing resp[2] below throws out
                // of the method.
                for (j = 0; j < 5; j++)
                {
                    resp = ReadReg(sad, target, new byte[0], 3);  //response is 1 to length
                    if (resp.Count() >= 1)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }

                byte crc = resp[2];

                byte[] toCalc = new byte[] { resp[0], resp[1] };

                byte tmpCalc = 0;

                // For the SPI configuration protocol (3), the CRC covers both bytes as received.
                // For other protocols, bit 7 of the echoed address is cleared first, so an echo of
                // 0x90 is checked as 0x10.
                if (protocol == CFG_SPI_PROTOCOL)
                {
                    tmpCalc = (byte)ConnectionInterface.CalculateCrc8(toCalc, 0x131, 0, "msb", crcData);
                }
                else
                {
                    //clear the read bit
                    byte hb_1stBtye = (byte)(toCalc[0] & ~0x80);

                    byte[] tmpCalcData = new byte[] { hb_1stBtye, toCalc[1] };
                    tmpCalc = (byte)ConnectionInterface.CalculateCrc8(tmpCalcData, 0x131, 0, "msb", crcData);
                }

                if (tmpCalc != crc)
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest7_3: CRC mismatch; received=0x{0:x2}, expected=0x{1:x2}", tmpCalc, crc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    return returnNull;
                }

                // Only the data byte is kept, and the next register address is one higher.
                resVal.Add(resp[1]);
                addr += 0x01;

            }

            retVal = resVal.ToArray();
            return retVal;
        }

        /// <summary>
        /// Packs the read request4.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="address">The address.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest4(byte sad, byte target, byte address, int length, EvKit.CRC crcData = null)
        {
            // Reads length bytes with a single-address ReadReg and checks that the second byte is
            // the CRC8 of the first. The whole array is returned, check byte included, and only
            // the first pair is checked. An empty read returns null, and a one-byte read throws on
            // data[1].
            byte[] returnNull = null;

            List<byte> resVal = new List<byte>();

            byte[] data = ReadReg(sad, target, address, length);  //response is 1 to length

            if (data == null || data.Length == 0)
            {
                return returnNull;
            }

            int tmpCalc = ConnectionInterface.CalculateCrc8(new byte[] { data[0] }, 0x131, 0, "msb", crcData);

            int crc = data[1];

            if (tmpCalc != crc)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest4: CRC mismatch; received=0x{0:x2}, expected=0x{1:x2}", tmpCalc, crc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return returnNull;
            }

            return data;
        }

        /// <summary>
        /// Packs the read request5.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="address">The address.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static byte[] PackReadRequest5(byte sad, byte target, byte[] address, int length)
        {
            // Thin wrapper over the multi-address ReadReg that turns its empty-array failure into
            // null.
            byte[] returnNull = null;
            byte[] data = ReadReg(sad, target, address, length);  //response is 1 to length

            if (data == null || data.Length == 0)
            {
                return returnNull;
            }

            return data;
        }

        /// <summary>
        /// Packs the read request6_12.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="target">The target.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="resp">The resp.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest6_12(byte sad, byte addr, byte target, byte protocol, byte[] resp, int length, EvKit.CRC crcData = null)
        {
            // Runs a write-then-read pair through read2_req. The write carries crc(control),
            // address, crc(address), with the control byte being sad shifted left one; the read
            // uses the same control byte with bit 0 set. For sad 0x30 those bytes are 0x60 and
            // 0x61.
            byte[] returnNull = null;

            byte frameBitWrite = (byte)(sad << 1);
            int calcFrameBitWrite = ConnectionInterface.CalculateCrc8(new byte[] { frameBitWrite }, 0x131, 0x00, "msb", crcData);

            int calcFrameAddrWrite = ConnectionInterface.CalculateCrc8(new byte[] { addr }, 0x131, 0x00, "msb", crcData);
            byte[] dataWrite = new byte[] { (byte)calcFrameBitWrite, addr, (byte)calcFrameAddrWrite };

            byte frameBitRead = (byte)(sad << 1 | 0x01);

            byte[] header = new byte[] { };
            // Only protocol 6 sends a CRC of the read control byte ahead of the read; protocol 12
            // sends no transmit bytes in the read transaction.
            if (protocol == BUS_1_PROTOCOL6)
            {
                int calcFrameBitRead = ConnectionInterface.CalculateCrc8(new byte[] { frameBitRead }, 0x131, 0x00, "msb", crcData);
                header = new byte[] { (byte)calcFrameBitRead };
            }

            // Twice the requested count is asked for, but only the first data byte and its CRC are
            // checked and returned.
            int actLength = length * 2;  // two bytes per sample because of CRC data

            List<I2CRWXact> i2CRWXacts = new List<I2CRWXact>();
            // Write transaction
            i2CRWXacts.Add(new I2CRWXact() { sadRw = frameBitWrite, txData = dataWrite, readSize = 0 });
            // Read transaction
            i2CRWXacts.Add(new I2CRWXact() { sadRw = frameBitRead, txData = header, readSize = actLength });

            // read2_req returns null on a failed or empty reply, and otherwise just the received
            // bytes without type or status.
            byte[] rxAll = Protocol.read2_req(target, i2CRWXacts);

            if (rxAll == null)
            {
                return returnNull;
            }

            if (debugMode) Console.WriteLine("RX DATA " + string.Join(":", rxAll));

            byte[] rxPayload = new byte[] { };

            // rxAll[1] must equal the CRC8 of rxAll[0]; a mismatch returns null, and a match
            // returns the single byte rxAll[0].
            byte bRxData = rxAll[1];
            int actCrc = ConnectionInterface.CalculateCrc8(new byte[] { rxAll[0] }, 0x131, 0x00, "msb", crcData);

            if (debugMode) Console.WriteLine("actualCrC " + actCrc.ToString());
            if (debugMode) Console.WriteLine("recvCrc " + bRxData.ToString());

            if (bRxData != (byte)actCrc)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest6_12: CRC mismatch; data received=0x{0:x2}, expected=1x{0:x2}", bRxData, actCrc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return returnNull;
            }
            else
            {
                rxPayload = rxPayload.Concat(new byte[] { rxAll[0] }).ToArray();
                if (debugMode) Console.WriteLine("rxPayload " + string.Join(":", rxPayload));
            }

            return rxPayload;
        }

        /// <summary>
        /// SPI DMA3 protocol helpers that converts bit30 frame responses into sample values.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="identifier"></param>
        /// <param name="register"></param>
        /// <param name="length"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest9(byte target, byte identifier, byte register, int length, string deviceId)
        {
            // Reads one register through the SPI read-write message. It builds the bit-packed
            // request with 0x7F as the value field, sends it with its own length byte after the
            // identifier, and extracts a seven-bit result from the last four reply bytes. A
            // register other than 0, 1, 2, 3 or 0x0F makes the command lookup throw.
            byte[] returnNull = null;
            int partCount = ConnectionInterface.getPartCount("spi");

            byte partId = ConnectionInterface.GetPartIdSPI(deviceId);

            // The message type passed here selects the read table, so the command nibble comes
            // from REG_TO_READ_CMD, and partCount batch headers follow the command word.
            byte[] message = packBit30UartFrame(identifier, register, new byte[] { 0x7f }, EVKIT_MSG_SPI_RW_REQ, partCount, partId);

            List<byte> cmdList = new List<byte>();
            // Frame: length message + 5, type, target, identifier, message length, message. With a
            // part count of 2, the packed message is 28 bytes and the frame 33.
            byte msgLength = (byte)(message.Length + 5);
            cmdList.Add(msgLength);
            cmdList.Add(EVKIT_MSG_SPI_RW_REQ);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.Add((byte)message.Length);
            cmdList.AddRange(message);


            byte[] toWrite = cmdList.ToArray();

            ConnectionInterface.write(toWrite, toWrite.Length);
            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_SPI_RW_RESP);

                // Only the SPI read-write reply type with a success status is decoded; anything
                // else is logged and returns null.
                if (res[0] == EVKIT_MSG_SPI_RW_RESP && res[1] == EVKIT_SUCCESS)
                {
                    byte[] data = new byte[4];
                    // The reply body sits at indexes 0 to rLength - 2, so copying four bytes from
                    // rLength - 5 takes its last four bytes.
                    Array.Copy(res, rLength - 5, data, 0, 4);

                    int bit_21_to_24_Corrected = (ConnectionInterface.REFLECT_BIT_ORDER_TABLE[data[1]] & 0x1E) >> 1;

                    byte responsePart = 0;

                    CMD_TO_READ_REG.TryGetValue(bit_21_to_24_Corrected, out responsePart);

                    /*Bit 4-11 Per part_id input bit reflected to remove string bit frame on second byte*/
                    int bit_4_to_11_Corrected = (ConnectionInterface.REFLECT_BIT_ORDER_TABLE[data[2]] >> 4) | ((ConnectionInterface.REFLECT_BIT_ORDER_TABLE[data[3]] & 0x07) << 4);
                    // The result combines the table value for the third byte shifted down by four
                    // with the low three bits of the table value for the fourth byte moved up to
                    // bits 4 to 6, so it never exceeds 127.
                    byte[] dataResult = new byte[] { (byte)bit_4_to_11_Corrected };

                    return dataResult;
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest9: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    return returnNull;
                }
            }
            return returnNull;
        }

        /// <summary>
        /// Packs the read request10.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="partId">The part identifier.</param>
        /// <param name="partCount">The part count.</param>
        /// <param name="address">The address.</param>
        /// <param name="endian">The endian.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData">The CRC data.</param>
        /// <returns></returns>
        public static byte[] PackReadRequest10(byte target, byte identifier, byte partId, byte partCount, byte[] address, EvKit.SensorInfrastructure.Values.Enums.Endian endian, int length, EvKit.CRC crcData = null)
        {
            // Sends a protocol-10 read frame and returns length bytes from index 2 of the reply.
            // With crcData, the request asks for twice as many bytes, and the received CRC (length
            // bytes from index 4) must match a CRC16 over the first four frame bytes and the first
            // two data bytes; otherwise the result is null.
            byte[] returnNull = null;

            List<byte> cmdList = new List<byte>();

            int actLength = length;
            if (crcData != null)
            {
                actLength = length * 2;  // two bytes per sample because of CRC data
            }

            // The frame words are 0x4000 | partId, 0x8000 | address and partCount zero words. Part
            // id 1 with two parts gives four words, eight bytes, and a request frame of 13 bytes
            // including the trailing count.
            ushort[] frame = makeReadFrameProtocol10(partId, partCount, address);
            byte[] bentis = ConversionHelper.ConvertUShortToByteArray(frame, endian);

            int msgLength = bentis.Length + 5;
            cmdList.Add((byte)msgLength);
            cmdList.Add(EVKIT_MSG_READ_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(bentis);
            cmdList.Add((byte)actLength);

            byte[] toWrite = cmdList.ToArray();

            ConnectionInterface.write(toWrite, toWrite.Length);
            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_READ_RESP_2);

                if (res[0] == EVKIT_MSG_READ_RESP_2 && res[1] == EVKIT_SUCCESS)
                {
                    byte[] result = new byte[length];
                    Array.Copy(res, 2, result, 0, length);

                    if (crcData != null)
                    {
                        // When the reply is too short to hold a CRC, this is only logged, and the
                        // data is still returned without a check.
                        if ((rLength - 5) > 0)
                        {
                            byte[] recCrc = new byte[length];
                            // For length 2 the reply body after type and status is d0 d1 c0 c1, so
                            // data is copied from index 2 and the received CRC from index 4. The
                            // check needs a length of at least 2 because result[1] is used.
                            Array.Copy(res, 4, recCrc, 0, length);

                            List<byte> crcDat = new List<byte>();
                            for (int i = 0; i < 4; i++)
                            {
                                crcDat.Add(bentis[i]);
                            }

                            crcDat.Add(result[0]);
                            crcDat.Add(result[1]);

                            byte[] crc16 = ConnectionInterface.CalculateCrc16(crcDat.ToArray(), 0, 0, crcData, true);

                            if (endian == EvKit.SensorInfrastructure.Values.Enums.Endian.BIG_ENDIAN)
                            {
                                Array.Reverse(crc16);
                            }

                            if (!ConversionHelper.byteArrayCompare(recCrc, crc16))
                            {
                                LogHelper.Instance.PrintToAppErrorLog("Protocol::PackReadRequest10: CRC mismatch; data received=" + string.Join(",", crc16) + ", expected=" + string.Join(",", recCrc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                return returnNull;
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest10: msgLenght {0} needed for CRC calucation does not match", rLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        }
                    }
                    return result;
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest10: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    return returnNull;
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest10: Error in msgLenght {0}", rLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return returnNull;
            }
        }

        /// <summary>
        /// Packs the read request11 for XDK use  <reg><len><crc8>
        /// </summary>
        /// <param name="target">The target.XDK=8/0x13</param>
        /// <param name="identifier">The identifier.device sad.71=I2C ADDR</param>
        /// <param name="register">The register.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest11(byte target, byte identifier, byte register, int length, EvKit.CRC crcData = null)
        {
            // Sends 0x41, register, count as the body of a READ_REQ_2 frame (length 8 with the
            // trailing count byte) and expects the register's data followed by a CRC8. Only the
            // first data byte is returned.
            byte[] returnNull = null;

            List<byte> dataEffective = new List<byte>();
            dataEffective.Add(0x41);
            dataEffective.Add(register);
            dataEffective.Add((byte)length);

            byte[] effective = dataEffective.ToArray();

            List<byte> cmdList = new List<byte>();
            byte msgLength = (byte)(effective.Length + 5);
            cmdList.Add(msgLength);
            cmdList.Add(EVKIT_MSG_READ_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(effective);
            cmdList.Add((byte)length);

            byte[] toWrite = cmdList.ToArray();

            ConnectionInterface.write(toWrite, toWrite.Length);
            byte[] res = new byte[1024];

            int rLength = ConnectionInterface.readByte();
            if (rLength > 0)
            {
                ConnectionInterface.read(ref res, rLength - 1, false, EVKIT_MSG_READ_RESP_2);

                if (res[0] == EVKIT_MSG_READ_RESP_2 && res[1] == EVKIT_SUCCESS)
                {
                    if ((rLength - 3) > 0)
                    {
                        // The body after type and status has rLength - 3 bytes: first the data,
                        // then the CRC. The CRC is checked against a CRC8 over register, body
                        // length minus one, and the data byte, so a two-byte body checks register,
                        // 1, data.
                        byte[] dataRead = new byte[rLength - 3];
                        Array.Copy(res, 2, dataRead, 0, rLength - 3);

                        List<byte> dataEffective1 = new List<byte>();
                        dataEffective1.Add(register);

                        dataEffective1.Add((byte)(dataRead.Length - 1));
                        dataEffective1.Add(dataRead[0]);

                        byte[] dataForCrc = dataEffective1.ToArray();
                        int crcCalc = ConnectionInterface.CalculateCrc8(dataForCrc, 0x131, 0, "msb", crcData);
                        if ((byte)crcCalc != dataRead[1])
                        {
                            LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest11: CRC mismatch; data received=0x{0:x2}, expected=1x{0:x2}", dataRead[1], crcCalc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                            return returnNull;
                        }
                        else
                        {
                            return new byte[] { dataRead[0] };
                        }

                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest11: Message Length too short {0}", rLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        return returnNull;
                    }

                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest11: Message Type {0} Status {1}", res[0], res[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    return returnNull;
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest11: msgLenght is {0}", rLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return returnNull;
            }
        }

        /// <summary>
        /// Packs the read request13 - BUS Line part of the write from start, 00000010, address(xxxxxxxx), ChecBUS_LINE_WRITE_ADDR
        /// Stop - 00000010, ..., ..., Reads ..., ..., ..., <<repeat>>, Stop - 00000011 ReadADDR, Read<<repeat>>
        /// </summary>
        /// <param name="sad">The bus line.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="target">The target.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest13(byte sad, byte addr, byte target, int length, EvKit.CRC crcData = null)
        {
            // The write transaction carries just the address, with no check byte, and the read
            // asks for twice the requested count. The data byte is accepted only when rxAll[1]
            // equals a CRC8 over the write control byte, address, read control byte and data byte,
            // using the same 0x107 argument as PackWriteRequest13.
            byte[] returnNull = null;

            byte frameBitWrite = (byte)(sad << 1);

            byte[] dataWrite = new byte[] {addr};

            byte frameBitRead = (byte)(sad << 1 | 0x01);

            List<I2CRWXact> i2CRWXacts = new List<I2CRWXact>();
            // Write transaction
            i2CRWXacts.Add(new I2CRWXact() { sadRw = frameBitWrite, txData = dataWrite, readSize = 0 });
            // Read transaction
            i2CRWXacts.Add(new I2CRWXact() { sadRw = frameBitRead, txData = new byte[] { }, readSize = length*2 });

            byte[] rxAll = Protocol.read2_req(target, i2CRWXacts);
            
            if (rxAll == null)
            {
                LogHelper.Instance.PrintToAppErrorLog("rxData is null", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return returnNull;
            }

            // The first received byte is data and the second its check byte; any further bytes
            // from the doubled read size are ignored.
            byte bRxData = rxAll[0];
            byte bRxCrc = rxAll[1];
            int actCrc = ConnectionInterface.CalculateCrc8(new byte[] { frameBitWrite, addr, frameBitRead, bRxData }, 0x107, 0x00, "msb", crcData);

            if (bRxCrc != (byte)(actCrc))
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest13: CRC mismatch; data received=0x{0:x2}, expected=1x{0:x2}", bRxData, actCrc), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return returnNull;
            }
            else
            {
                if (debugMode) Console.WriteLine("RX DATA " + string.Join(":", rxAll));

                return new byte[] { bRxData };
            }
        }

        /// <summary>
        /// Packs the read request14.
        /// </summary>
        /// <param name="partID">The part identifier.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="target">The target.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest14(byte partID, byte addr, byte target, byte sad, int length, EvKit.CRC crcData = null)
        {
            // Request frame: 0x55, partID with bit 7 set, count, address, then a CRC16 over the
            // bytes after the header; partID 0x03 is sent as 0x83. Only one data byte is returned,
            // whatever count was asked for.
            byte[] returnNull = null;

            byte header = 0x55;
            /*Bit 31 /W is set to 1 make it to 0 Read access*/
            partID |= (1 << 7);

            List<byte> rwData = new List<byte>();

            rwData.Add(header);
            rwData.Add(partID);
            rwData.Add((byte)(length));
            rwData.Add(addr);


            // Calc CRC
            byte[] tmpArr = new byte[rwData.Count - 1];
            byte[] sendArr = rwData.ToArray();
            Array.Copy(sendArr, 1, tmpArr, 0, rwData.Count - 1);

            byte[] crc16 = ConnectionInterface.CalculateCrc16(tmpArr, 0x8005, 0, crcData, true);
            rwData.AddRange(crc16);

            byte[] toWrite = rwData.ToArray();

            // readRequestUART14 returns the entire reply body after type and status, or null when
            // the reply failed or was too short.
            byte[] resp = readRequestUART14(target, sad, 0, length, toWrite);

            if (resp != null)
            {
                byte[] rAccData = new byte[1];
                Array.Copy(resp, 6, rAccData, 0, 1); //might not always be 6, should clean up to a more programatic method

                byte[] rRxCrc16 = new byte[2];
                Array.Copy(resp, resp.Length - 2, rRxCrc16, 0, 2);

                // The received CRC, taken from the last two body bytes, is compared with a CRC16
                // over the single data byte alone.
                byte[] rTxCrc16 = ConnectionInterface.CalculateCrc16(rAccData, 0x8005, 0, crcData, true);
                if (!ConversionHelper.byteArrayCompare(rTxCrc16, rRxCrc16))
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest14: UART CRC mismatch; data received {0}, expected {1}", string.Join(":", rRxCrc16), string.Join(":", rTxCrc16)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    return returnNull;
                }
                return rAccData;
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::PackReadRequest14: FATAL: No data received for CRC check!", EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
            }

            return returnNull;
        }

        /// <summary>
        /// UART frame packing helper for reads
        /// </summary>
        /// <param name="partID"></param>
        /// <param name="addr"></param>
        /// <param name="target"></param>
        /// <param name="sad"></param>
        /// <param name="length"></param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequestUart(byte partID, byte addr, byte target, byte sad, int length, EvKit.CRC crcData = null)
        {
            // Same request frame as PackReadRequest14, but the reply is read through
            // readRequestUART asking for length + 2 bytes: length data bytes followed by a
            // two-byte CRC16 over those data bytes. For length 2 the body is d0 d1 c0 c1, and d0
            // d1 is returned.
            byte[] returnNull = null;

            byte header = 0x55;
            /*Bit 31 /W is set to 1 make it to 0 Read access*/
            partID |= (1 << 7);

            List<byte> rwData = new List<byte>();

            rwData.Add(header);
            rwData.Add(partID);
            rwData.Add((byte)(length));
            rwData.Add(addr);


            byte[] tmpArr = new byte[rwData.Count - 1];
            byte[] sendArr = rwData.ToArray();
            Array.Copy(sendArr, 1, tmpArr, 0, rwData.Count - 1);

            byte[] crc16 = ConnectionInterface.CalculateCrc16(tmpArr, 0x8005, 0, crcData, true);
            rwData.AddRange(crc16);

            byte[] toWrite = rwData.ToArray();

            byte[] resp = readRequestUART(target, sad, 0, length + 2, toWrite);

            // readRequestUART returns either null or exactly length + 2 bytes here, so this test
            // mainly catches the null case.
            if (resp == null || resp.Length < (length + 1))
            {
                if (resp != null)
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequestUart: FATAL: Not enough data received for CRC check: data received {0}", string.Join(":", resp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog("Protocol::PackReadRequestUart: FATAL: No data received for CRC check!", EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                }
                return returnNull;
            }

            byte[] rRxCrc16 = new byte[2];
            Array.Copy(resp, (length), rRxCrc16, 0, 2);
            byte[] accData = new byte[length];
            Array.Copy(resp, 0, accData, 0, length);

            byte[] rTxCrc16 = ConnectionInterface.CalculateCrc16(accData, 0x8005, 0, crcData, true);
            if (!ConversionHelper.byteArrayCompare(rTxCrc16, rRxCrc16))
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequestUart: UART CRC mismatch; data received {0}, expected {1}", string.Join(":", rRxCrc16), string.Join(":", rTxCrc16)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return returnNull;
            }

            byte[] rAccData = new byte[length];
            Array.Copy(resp, 0, rAccData, 0, length);
            return rAccData;

        }

        /// <summary>
        /// Packs the read request15.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="length">The length.</param>
        /// <param name="crcData"></param>
        /// <returns></returns>
        public static byte[] PackReadRequest15(byte target, byte sad, byte addr, int length, EvKit.CRC crcData = null)
        {
            // The bus line is the address shifted left one with bit 0 clear: 0x20 gives 0x40,
            // where the write form gives 0x41. Convert.ToByte throws for addresses of 128 or more.
            // The count is raised by one to include the XNOR check byte, and resp[2] is returned
            // only after resp[3] matches xnorErrorDetection(busLine, resp[2]).
            byte busLine = Convert.ToByte(addr << 1 & ~0x01);

            length = length + 1;

            // Fixed six-byte frame: length, type, target, sad, bus line, count.
            byte msgLength = 6;
            List<byte> cmdList = new List<byte> { msgLength, EVKIT_MSG_READ_REQ_2, target, sad, busLine, (byte)length };
            byte[] readReq = cmdList.ToArray();

            ConnectionInterface.write(readReq, readReq.Length);
            byte[] resp = new byte[1024];

            int respLength = ConnectionInterface.readByte();
            if (respLength > 0)
            {
                ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_READ_RESP_2);

                if (resp[0] == EVKIT_MSG_READ_RESP_2 && resp[1] == EVKIT_SUCCESS)
                {
                    int crcRx = resp[3];
                    int ndBusLine = ConnectionInterface.xnorErrorDetection(busLine, resp[2]);

                    if (ndBusLine != crcRx)
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest15: CRC mismatch; data received {0}, calculated {1}", crcRx, ndBusLine), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                        return null;
                    }
                    else
                    {
                        return new byte[] { resp[2] };
                    }
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest15: Message Type {0} Status {1}", resp[0], resp[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PackReadRequest15: msgLenght is {0}", respLength), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
            return null;
        }
        /// <summary>
        /// Packs the read request lorsara.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static byte[] PackReadRequestLorsara(byte sad, byte target, byte addr, int length)
        {
            // Up to five reads, 500 ms apart, stopping at the first result with at least one byte.
            // After five attempts, the fifth result is returned as it came back.
            byte[] data = null;

            for (int i = 0; i < 5; i++)
            {
                data = LorsaraProtocol.ReadReg(sad, target, addr, length);
                if (data.Count() >= 1)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            return data;
        }

        /// <summary>
        /// Packs the read request lin.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="target">The target.</param>
        /// <param name="addr">The addr.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static byte[] PackReadRequestLin(byte sad, byte target, byte addr, int length)
        {
            // Same retry pattern through EVK_LIN_API.ReadRequest, which fills data through its ref
            // parameter. The fifth attempt's data is returned as it came back.
            byte[] data = null;
            for (int i = 0; i < 5; i++)
            {
                EVK_LIN_API.ReadRequest(target, addr, (byte)length, ref data);
                if (data.Count() >= 1)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            return data;
        }
        #endregion

        #region WRITE REGISTER PACKING REQUEST FUNCTIONS ---------------------------------------------

        /// <summary>
        /// Packs the write request lin.
        /// </summary>
        /// <param name="sad">The sad.</param>
        /// <param name="address">The address.</param>
        /// <param name="target">The target.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static bool PackWriteRequestLin(byte sad, byte address, byte target, byte[] values)
        {
            // values is copied into a new array before the LIN write, so the LIN call never holds
            // the caller's array.
            List<byte> dataPayload1 = new List<byte>();
            foreach (byte val in values)
            {
                dataPayload1.Add(val);
            }

            byte[] dataPayload = dataPayload1.ToArray();

            bool status = EVK_LIN_API.WriteRequest(target, address, dataPayload);
            return status;
        }
        #endregion

        #region WRITE REGISTER PACKING REQUEST INTERNAL HELPERS ---------------------------------------------
        /// <summary>
        /// Packs the bit30 UART frame.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="register">The register.</param>
        /// <param name="values">The values.</param>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="partCount">The part count.</param>
        /// <param name="part_id">The part identifier.</param>
        /// <returns></returns>
        private static byte[] packBit30UartFrame(byte identifier, byte register, byte[] values, byte messageType, int partCount, byte part_id)
        {
            // Builds a 32-bit command word and surrounds it with fill bytes. The word gets 0x55 at
            // bits 22 to 29, a four-bit command looked up from the register at 17 to 20, seven
            // bits from the part id at 10 to 16 and seven bits from values[0] at 3 to 9. The final
            // shift by two and OR with 0x1F move these up two places and set bits 0 to 4.
            byte[] firstByte = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                firstByte[i] = (0xff);
            }

            byte[] batchHeader = { 0x55, 0x7f, 0xff, 0xff };

            int commandBytes = 0;
            commandBytes &= ~(1 << 29);
            commandBytes |= (0x55 << 22);

            if ((messageType == EVKIT_MSG_SPI_RW_REQ) || (messageType == EVKIT_MSG_SPI_RW_RESP))
            {
                commandBytes |= ((ConnectionInterface.REFLECT_BIT_ORDER_TABLE[REG_TO_READ_CMD[register]] & 0xF0) >> 4) << 17;
            }
            else if (messageType == EVKIT_MSG_WRITE_REQ_2)
            {
                commandBytes |= ((ConnectionInterface.REFLECT_BIT_ORDER_TABLE[REG_TO_WRITE_CMD[register]] & 0xF0) >> 4) << 17;
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::packBit30UartFrame: Invalid message type {0}", messageType), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                return null;
            }

            commandBytes |= ((ConnectionInterface.REFLECT_BIT_ORDER_TABLE[part_id] & 0xFE) >> 1) << 10;
            commandBytes |= ((ConnectionInterface.REFLECT_BIT_ORDER_TABLE[values[0]] & 0xFE) >> 1) << 3;
            commandBytes = (commandBytes << 2) | 0x1F;

            // BitConverter gives host byte order; the reversal makes the word go out most
            // significant byte first on a little-endian host.
            byte[] confFirstByte = BitConverter.GetBytes((uint)commandBytes);
            Array.Reverse(confFirstByte); //this line could have been avoided by changing writing little endian order to memory location but this is riskier

            List<byte> output = new List<byte>();

            // An SPI read request is sixteen 0xFF bytes, the command word, then one batch header
            // per part (20 + 4 * partCount bytes). An SPI reply template puts one batch header
            // before the command word. Any type other than these and a write has already returned
            // null above.
            if (messageType == EVKIT_MSG_SPI_RW_REQ)
            {
                /*Preparing trailling bytes with default values*/
                List<byte> trailingBytes = new List<byte>();

                for (int i = 0; i < partCount; i++)
                {
                    trailingBytes.AddRange(batchHeader.ToList());
                }

                output.AddRange(firstByte);
                output.AddRange(confFirstByte);
                output.AddRange(trailingBytes);


            }
            else if (messageType == EVKIT_MSG_SPI_RW_RESP)
            {
                output.AddRange(firstByte);
                output.AddRange(batchHeader);
                output.AddRange(confFirstByte);
            }
            else if (messageType == EVKIT_MSG_WRITE_REQ_2)
            {
                List<byte> wrData = new List<byte>();

                // The write form uses part_id, not partCount, to decide how many batch headers
                // follow the command word.
                for (int ii = 0; ii < part_id; ii++)
                {
                    wrData.AddRange(batchHeader.ToList());
                }

                output.AddRange(firstByte);
                output.AddRange(confFirstByte);
                output.AddRange(wrData);
            }

            byte[] outBytes = output.ToArray();

            return outBytes;

        }

        /// <summary>
        /// Builds the read frame for protocol 10.
        /// </summary>
        /// <param name="partId">The part identifier.</param>
        /// <param name="partCount">The part count.</param>
        /// <param name="address">The address.</param>
        /// <returns>Frame</returns>
        private static ushort[] makeReadFrameProtocol10(byte partId, byte partCount, byte[] address)
        {
            // Read frame: 0x4000 | partId, the address word with bit 15 set, then one zero word
            // per part. partId 2 with an address word of 0x0012 gives 0x4002, 0x8012, followed by
            // the zeros.
            List<ushort> outputData = new List<ushort>();

            ushort part = (ushort)(0x4000 | partId);
            outputData.Add(part);
            ushort addr = ConversionHelper.ByteArrayToUShort(address, "makeReadFrameProtocol10");
            ushort addrCmd = (ushort)(0x8000 | addr);
            outputData.Add(addrCmd);

            for (int i = 0; i < partCount; i++)
            {
                outputData.Add(0x00);
            }

            return outputData.ToArray();
        }

        /// <summary>
        /// Makes the write frame protocol10.
        /// </summary>
        /// <param name="partId">The part identifier.</param>
        /// <param name="address">The address.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        private static ushort[] makeWriteFrameProtocol10(byte partId, byte[] address, byte[] values)
        {
            // The write frame is exactly three words: 0x4000 | partId, the converted address word
            // and the converted value word. Unlike the read frame, it leaves bit 15 of the address
            // as given.
            List<ushort> outputData = new List<ushort>();

            ushort part = (ushort)(0x4000 | partId);
            outputData.Add(part);
            ushort addr = ConversionHelper.ByteArrayToUShort(address, "makeWriteFrameProtocol10");
            outputData.Add(addr);
            ushort val = ConversionHelper.ByteArrayToUShort(values, "makeWriteFrameProtocol10");
            outputData.Add(val);

            return outputData.ToArray();
        }

        /// <summary>
        /// Reads the protocol response.
        /// </summary>
        /// <param name="readMax">if set to <c>true</c> [read maximum].</param>
        /// <param name="maxBytesToRead">The maximum bytes to read.</param>
        /// <param name="waitForVersionResponse">if set to <c>true</c> [wait for version response].</param>
        /// <returns></returns>
        public static byte[] ReadProtocolResponse(bool readMax = false, int maxBytesToRead = 1024, bool waitForVersionResponse = false)
        {
            // Reads one reply, length byte first, then the rest. Without readMax, it returns
            // exactly length - 1 bytes starting at the message type, so a length byte of 4 gives
            // three bytes. With readMax, it reads up to maxBytesToRead bytes and returns the first
            // max(5, length - 1). An empty length without readMax is logged and returns the
            // four-zero default, so callers see message type 0.
            byte[] resp = new byte[4];
            byte[] tmp = new byte[maxBytesToRead];
            int msgLength = ConnectionInterface.readByte(readMax);
            int leftSide = msgLength - 1;

            if (leftSide > 0 || readMax) //Note there are cases when a version response is received on the EvkitStream.
            {
                if (readMax)
                {
                    int numberOfBytesToRetrieve = 5;
                    if (leftSide > numberOfBytesToRetrieve)
                    {
                        numberOfBytesToRetrieve = leftSide;
                    }

                    // The readMax read fills up to maxBytesToRead bytes regardless of the
                    // announced length before the cut, so a length byte of 3 still yields five
                    // bytes.
                    ConnectionInterface.read(ref tmp, maxBytesToRead, readMax);
                    resp = tmp.Take(numberOfBytesToRetrieve).ToArray();
                }
                else
                {
                    // The normal path reads exactly the announced remainder, and the returned
                    // array is exactly that long.
                    ConnectionInterface.read(ref tmp, leftSide);
                    resp = tmp.Take(leftSide).ToArray();
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::ReadProtocolMessage: empty protocol message length was returned", EvKit.SensorInfrastructure.Interfaces.LogMsgType.INFO);
            }
            return resp;
        }
        #endregion

        #region Read write functions-----------------------------------------------------------------------------------
        /// <summary>
        /// Writes a write2 request to the adapter.
        /// </summary>
        /// <param name="target">Adapter bus</param>
        /// <param name="addr">Data to write</param>
        /// <param name="flags">Request flags</param> 
        /// <returns></returns>
        public static byte[] write2_req(byte target, byte[] addr, byte flags)
        {
            // Sends a WRITE2 frame (length 4 + addr.Length, type, target, flags, data) and returns
            // the whole 1024-byte reply buffer, starting at the message type, even when the reply
            // was wrong or empty. Only an exception leads to the empty array at the end of the
            // method.
            ConnectionInterface.ConsoleOut(string.Format("Protocol::write2_req: addr: {0}", string.Join(":", addr)));

            List<byte> val = new List<byte>();
            try
            {
                // Convert.ToByte throws for more than 251 data bytes; the catch logs it, and the
                // method falls through to the empty result.
                byte msgLength = Convert.ToByte(4 + addr.Length);
                List<byte> cmdList = new List<byte>();
                cmdList.Add(msgLength);
                cmdList.Add(EVKIT_MSG_WRITE2_REQ);
                cmdList.Add(target);
                cmdList.Add(flags);
                cmdList.AddRange(addr);
                byte[] writeReq = cmdList.ToArray();

                if (debugMode) Console.WriteLine("request write2_req " + string.Join(":", writeReq));

                ConnectionInterface.write(writeReq, writeReq.Length);
                //response will be EVKIT_MSG_WRITE2_RESP.status
                byte[] resp = new byte[1024];

                int msgLength2 = ConnectionInterface.readByte();
                if (msgLength2 > 0)
                {
                    ConnectionInterface.read(ref resp, msgLength2 - 1, false, EVKIT_MSG_WRITE2_RESP);

                    if (debugMode) Console.WriteLine("response write2_req " + string.Join(":", resp));

                    if (resp[0] != EVKIT_MSG_WRITE2_RESP || resp[1] != EVKIT_SUCCESS)
                    {
                        byte[] rResp = new byte[msgLength];
                        Array.Copy(resp, rResp, msgLength);
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::write2_req: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);

                    }
                }
                return resp;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::write2_req", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }

            ConnectionInterface.ConsoleOut(string.Format("Read resp: {0}", string.Join(",", val)));
            return val.ToArray();
        }

        /// <summary>
        /// Read write a tuple of I2C transactions.
        /// </summary>
        /// <param name="target">Adapter I2C bus</param>
        /// <param name="i2CRWXacts">I2C read write transaction info - (Bus line,tx data,read size)</param>
        /// <returns></returns>
        public static byte[] read2_req(byte target, List<I2CRWXact> i2CRWXacts)
        {
            // Packs a list of I2C transactions into one frame: type, target, transaction count,
            // then per transaction its control byte, a zero byte, the transmit length, the
            // transmit bytes and, for reads only, the read size. The total length is inserted at
            // the front last, counting itself.
            List<byte> val = new List<byte>();
            try
            {
                List<byte> cmdList = new List<byte>();
                cmdList.Add(EVKIT_MSG_I2C_RW_REQ);
                cmdList.Add(target);
                cmdList.Add((byte)i2CRWXacts.Count);

                foreach (I2CRWXact i2CRWXact in i2CRWXacts)
                {
                    cmdList.Add(i2CRWXact.sadRw);
                    cmdList.Add((byte)0);
                    // The transmit length and read size are each cast to a byte, so values above
                    // 255 wrap.
                    cmdList.Add((byte)i2CRWXact.txData.Length);
                    foreach (byte txbyte in i2CRWXact.txData)
                        cmdList.Add(txbyte);
                    // Only read transactions, marked by bit 0 of the control byte, carry a
                    // read-size byte; a write transaction's entry ends after its transmit bytes.
                    if ((i2CRWXact.sadRw & 0x01) == 0x01)
                        cmdList.Add((byte)i2CRWXact.readSize);
                }
                // For a one-byte address write followed by a two-byte read, the body is 3 + 4 + 4
                // = 11 bytes, so 12 is inserted.
                cmdList.Insert(0, (byte)(cmdList.Count + 1));

                byte[] writeReq = cmdList.ToArray();

                if (debugMode) Console.WriteLine("request EVKIT_MSG_I2C_RW_REQ " + string.Join(":", writeReq));

                ConnectionInterface.write(writeReq, writeReq.Length);
                //response will be EVKIT_MSG_I2C_RW_RESP.status
                byte[] resp = new byte[1024];

                int respLength = ConnectionInterface.readByte();
                if (respLength > 0)
                {
                    ConnectionInterface.read(ref resp, respLength - 1);

                    if (debugMode) Console.WriteLine("response EVKIT_MSG_I2C_RW_REQ " + string.Join(":", resp));

                    if (resp[0] != EVKIT_MSG_I2C_RW_RESP || resp[1] != EVKIT_SUCCESS)
                    {
                        byte[] rResp = new byte[respLength];
                        Array.Copy(resp, rResp, respLength);
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::read2_req: Invalid response: {0}", BitConverter.ToString(rResp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        return null;
                    }
                    // Reply body: type, status, received byte count, then the bytes; exactly that
                    // count is copied from index 3. Any failure, including a zero-length reply,
                    // returns null.
                    int actLength = resp[2];
                    byte[] rxAll = new byte[actLength];
                    Array.Copy(resp, 3, rxAll, 0, actLength);
                    return rxAll;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::read2_req", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }

            return null;
        }

        /// <summary>
        /// Reads the request UART.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="length">The length.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static byte[] readRequestUART(byte target, byte sad, byte identifier, int length, byte[] values)
        {
            // Frame: length values.Length + 5, READ_REQ_2, target, identifier, values, then the
            // requested count as a byte. On success, exactly length bytes are copied from index 2
            // of the reply; any failure returns null.
            byte[] resp = new byte[1]; // Intialize the byte array to 1 for now. 

            List<byte> cmdList = new List<byte>();

            int msgLength = (values.Length + 5);
            cmdList.Add((byte)(msgLength));
            cmdList.Add(EVKIT_MSG_READ_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(values);
            // The count is a single byte, so requests above 255 bytes wrap.
            cmdList.Add((byte)(length));

            byte[] readReq = cmdList.ToArray();

            ConnectionInterface.write(readReq, readReq.Length);
            resp = new byte[1024]; // Initialize the return array from length value. 

            int respLength = ConnectionInterface.readByte();
            byte[] result = null;
            if (respLength > 0)
            {
                ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_READ_RESP_2);

                byte messageType = resp[0];
                byte status = resp[1];

                if (messageType == EVKIT_MSG_READ_RESP_2 && status == EVKIT_SUCCESS)
                {
                    result = new byte[length];
                    Array.Copy(resp, 2, result, 0, length);
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::readRequestUART: Message Type {0} Status {1}", messageType, status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::readRequestUART: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
            }
            return result;
        }

        /// <summary>
        /// Reads the request UART14.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="length">The length.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static byte[] readRequestUART14(byte target, byte sad, byte identifier, int length, byte[] values)
        {
            // Same frame as readRequestUART, except the trailing count asks for the request bytes
            // plus length plus 2; a six-byte request with length 1 gives 9. A successful reply
            // whose length byte is below 11 returns null. Otherwise the whole body after type and
            // status, respLength - 3 bytes, is returned.
            byte[] resp = new byte[1]; // Intialize the byte array to 1 for now. 

            List<byte> cmdList = new List<byte>();

            int msgLength = (values.Length + 5);
            cmdList.Add((byte)(msgLength));
            cmdList.Add(EVKIT_MSG_READ_REQ_2);
            cmdList.Add(target);
            cmdList.Add(identifier);
            cmdList.AddRange(values);
            cmdList.Add((byte)(values.Length + (length + 2)));

            byte[] readReq = cmdList.ToArray();

            ConnectionInterface.write(readReq, readReq.Length);
            resp = new byte[1024]; // Initialize the return array from length value. 

            int respLength = ConnectionInterface.readByte();
            byte[] result = null;
            if (respLength > 0)
            {
                ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_READ_RESP_2);

                byte messageType = resp[0];
                byte status = resp[1];

                if (messageType == EVKIT_MSG_READ_RESP_2 && status == EVKIT_SUCCESS)
                {
                    if (respLength < 11)
                    {
                        byte[] tmp = new byte[respLength];
                        Array.Copy(resp, tmp, respLength);
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::readRequestUART14: FATAL: Not enough data received for CRC check: data received {0}", string.Join(":", tmp)), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                        return null;
                    }
                    result = new byte[respLength - 3];
                    Array.Copy(resp, 2, result, 0, respLength - 3);
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::readRequestUART14: Message Type {0} Status {1}", messageType, status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::readRequestUART14: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
            }
            return result;

        }

        /// <summary>
        /// Writes the request UART.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="sad">The sad.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="address">The address.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static bool writeRequestUART(byte target, byte sad, byte identifier, byte address, byte[] values)
        {
            // Wraps values in a WRITE_REQ_2 frame (length values.Length + 4, type, target,
            // identifier, values). values must already be the complete inner frame, as
            // PackWriteRequestUart builds it. Reports false on an exception or on a reply with the
            // wrong type or status.
            bool success = true;
            byte[] resp = new byte[1]; // Intialize the byte array to 1 for now. 

            List<byte> cmdList = new List<byte>();

            int msgLength = values.Length + 4;

            try
            {

                cmdList.Add((byte)msgLength);
                cmdList.Add(EVKIT_MSG_WRITE_REQ_2);
                cmdList.Add(target);
                cmdList.Add(identifier);
                cmdList.AddRange(values);

                byte[] readReq = cmdList.ToArray();

                ConnectionInterface.write(readReq, readReq.Length);
                resp = new byte[1024]; // Initialize the return array from length value. 

                int respLength = ConnectionInterface.readByte();
                if (respLength > 0)
                {
                    ConnectionInterface.read(ref resp, respLength - 1, false, EVKIT_MSG_WRITE_RESP_2);

                    byte messageType = resp[0];
                    byte status = resp[1];

                    if (debugMode) Console.WriteLine("response " + string.Join(":", resp));

                    if (resp[0] != EVKIT_MSG_WRITE_RESP_2 || resp[1] != EVKIT_SUCCESS)
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::writeRequestUART: Message Type {0} Status {1}", messageType, status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        success = false;
                    }
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::writeRequestUART: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::writeRequestUART: Exception {0}", ex), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                success = false;
            }


            return success;
        }
        #endregion

        #region GPIO Protocol-------------------------------------------------------------------------------------------    

        /// <summary>
        /// GPIO control
        /// </summary>
        /// <param name="gpioPin"></param>
        /// <param name="pullup"></param>

        public static void writeGPIOPins(int gpioPin, int pullup)
        {
            // Drives a pin as an output with its input disconnected, under connAccessLock. The
            // pullup argument is used as an output drive-mode key: 0 drives low, 1 drives high, 2
            // selects no drive, and any other value throws KeyNotFoundException out of
            // configure_pin.
            lock (ConnectionInterface.connAccessLock)
            {
                configure_pin((byte)gpioPin, EVKIT_GPIO_PIN_OUTPUT, (byte)pullup, false);
            }
        }

        /// <summary>
        /// Configure GPIO to value
        /// </summary>
        /// <param name="gpio_pin"></param>
        /// <param name="direction"></param>
        /// <param name="drivemode"></param>
        /// <param name="connect_input"></param>

        private static void configure_pin(byte gpio_pin, byte direction, byte drivemode, bool connect_input = true)
        {
            // Translates the caller's drive or pull code into the device value, sends a six-byte
            // GPIO configure frame (length, type, pin, direction, connected flag, mode), and only
            // logs a bad reply. For inputs, pullup_dict maps 0 to the connected value 0x01, 1 to
            // pull-down and 2 to pull-up. For outputs, _drivemode_dict maps 0 to drive low, 1 to
            // drive high and 2 to no drive.
            byte pinConnected = 0x00;
            byte[] resp_data = { };
            if (connect_input)
                pinConnected = EVKIT_GPIO_PIN_CONNECTED;
            else
                pinConnected = EVKIT_GPIO_PIN_DISCONNECTED;

            // Direction picks the table; any direction other than input (0) or output (1) throws
            // before anything is sent.
            if (direction == EVKIT_GPIO_PIN_INPUT)
                drivemode = pullup_dict[drivemode];
            else if (direction == EVKIT_GPIO_PIN_OUTPUT)
                drivemode = _drivemode_dict[drivemode];
            else
                throw new Exception("Invalid pin direction");

            byte[] ba = new byte[1024];
            byte[] req = new byte[] { 6, EVKIT_MSG_GPIO_CONFIG_REQ, gpio_pin, direction, pinConnected, drivemode };

            if (debugMode) Console.WriteLine("request configure_pin " + string.Join(":", req));

            ConnectionInterface.write(req, req.Length);
            int msgLength = ConnectionInterface.readByte();
            // A zero length leaves ba all zeros, which then fails the type check and is logged
            // like any other bad reply.
            if (msgLength > 0)
            {
                ConnectionInterface.read(ref ba, msgLength - 1, false, EVKIT_MSG_GPIO_CONFIG_RESP);
            }

            if (debugMode) Console.WriteLine("resp configure_pin " + string.Join(":", ba));

            if (ba[0] != EVKIT_MSG_GPIO_CONFIG_RESP || ba[1] != EVKIT_SUCCESS)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::configure_pin: Error response message id {0} status {1}", ba[0], ba[1]), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Read GPIO lines
        /// </summary>
        /// <param name="pins"></param>
        /// <param name="pull"></param>
        /// <param name="ByPassReadBuffer"></param>
        /// <returns></returns>
        public static int ReadGPIOLines(byte pins, byte pull = 0 /*EVKIT_GPIO_PIN_NODRIVE*/, bool ByPassReadBuffer = false)
        {
            // Sends a three-byte GPIO state request for the pins byte and returns reply index 3 on
            // success. Every failure, exceptions included, returns 0, which cannot be told apart
            // from a reading with all lines low.
            lock (ConnectionInterface.connAccessLock)
            {
                try
                {
                    int readbuffersize = 1024;

                    byte[] req = new byte[] { 3, EVKIT_MSG_GPIO_STATE_REQ, pins };
                    if (debugMode) Console.WriteLine("EVKIT_MSG_GPIO_STATE_REQ " + string.Join(":", req));
                    ConnectionInterface.write(req, req.Length);
                    int msgLength = ConnectionInterface.readByte();
                    if (msgLength > 0)
                    {
                        byte[] ba = new byte[readbuffersize];
                        ConnectionInterface.read(ref ba, msgLength - 1, false, EVKIT_MSG_GPIO_STATE_RESP);
                        if (debugMode) Console.WriteLine("EVKIT_MSG_GPIO_STATE_RESP " + string.Join(":", ba));
                        if (ba[0] == EVKIT_MSG_GPIO_STATE_RESP && ba[1] == EVKIT_SUCCESS)
                        {

                            return ba[3];
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::ReadGPIOLines: Fatal Error : msgLength returned 0", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR), EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(String.Format("Protocol::ReadGPIOLines --> messaging error: {0}", ex.ToString()));
                }
            }

            return 0;
        }
        #endregion

        #region ADC Protocol---------------------------------------------------------------------------------
        /// <summary>
        /// GPIO control for ADC
        /// </summary>
        /// <param name="partName"></param>
        /// <returns></returns>
        public static Int64 gpio_config_for_adc(dynamic partName)
        {
            //Assumption: ADC global info about the part channel is stored in DataContext

            try
            {
                // Under connAccessLock, configures each pin in the part's Gpio_Conf entry (row 0
                // pins, row 1 drive modes, matched by index), then reads the ADC on the part's
                // Target bus at the channel from its Gpio1 member. Any exception, such as a
                // missing part entry, returns -1, the same value AdapterReadADC gives for a failed
                // read.
                lock (ConnectionInterface.connAccessLock)
                {
                    for (int i = 0; i < ConnectionInterface.DataContext.Gpio_Conf[partName][0].Length; i++)
                    {
                        byte gpio_target = ConnectionInterface.DataContext.Gpio_Conf[partName][0][i];
                        byte gpio_drive = ConnectionInterface.DataContext.Gpio_Conf[partName][1][i];
                        configure_pin_as_input(gpio_target, gpio_drive);

                    }

                    byte channel = get_physical_pin_for_sensor(partName, 1);

                    Int64 adcReading = AdapterReadADC(partName.Target, channel);

                    if (debugMode) Console.WriteLine("ADC reading " + adcReading.ToString());

                    return adcReading;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Adapter ADC protocol initiation
        /// </summary>
        /// <param name="target"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        private static Int64 AdapterReadADC(byte target, byte channel)
        {
            // Sends {4, ADC read type, target, channel} and converts the reply payload to a count:
            // four bytes as UInt32, two as UInt16, both in host byte order. A wrong type or status
            // returns -1 at once, and a zero length or a payload of any other size also leaves -1.
            Int64 adc_counts = -1;

            int readbuffersize = 1024;
            byte[] request_packet = { };
            byte[] response_packet = { };
            request_packet = new byte[] { 4, EVKIT_MSG_ADC_READ2_REQ, target, channel };
            if (debugMode) Console.WriteLine("adapter_read_adc request " + string.Join(":", request_packet));
            ConnectionInterface.write(request_packet, request_packet.Length);

            int msgLength = ConnectionInterface.readByte();
            byte[] ba = new byte[readbuffersize];
            if (msgLength > 0)
            {
                ConnectionInterface.read(ref ba, msgLength - 1);

                if (debugMode) Console.WriteLine("adapter_read_adc resp " + string.Join(":", ba));
                byte messageType = ba[0];
                byte status = ba[1];

                if (messageType != EVKIT_MSG_ADC_READ2_RESP || status != EVKIT_SUCCESS)
                {
                    if (messageType != EVKIT_MSG_ADC_READ2_RESP)
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::Adapter read ADC: Fatal: Invalid response type: {0}", messageType.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::Adapter read ADC: Fatal: Invalid response status: {0}", status.ToString()), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    }
                    return -1L;
                }
                // Only the msgLength - 1 bytes actually read are passed on, type and status
                // included.
                response_packet = receive_message(messageType, ba.Take(msgLength - 1).ToArray());

                if (debugMode) Console.WriteLine("adc_counts " + string.Join(":", response_packet));

                if (response_packet.Length == 4)
                {
                    adc_counts = BitConverter.ToUInt32(response_packet, 0);
                }
                else if (response_packet.Length == 2)
                {
                    adc_counts = BitConverter.ToUInt16(response_packet, 0);
                }
            }
            return adc_counts;
        }
        #endregion

        #region ADC and GPIO Protocol related functions -------------------------------------------------------
        /// <summary>
        /// Configure GPIO as Input or Output
        /// </summary>
        /// <param name="gpio_pin"></param>
        /// <param name="drivemode"></param>
        /// <param name="connect_input"></param>
        private static void configure_pin_as_input(byte gpio_pin, byte drivemode, bool connect_input = false)
        {
            // Passes the output direction, so drivemode goes through the output table (0 low, 1
            // high, 2 no drive), and the pin's input stays disconnected unless connect_input is
            // true.
            configure_pin(gpio_pin, EVKIT_GPIO_PIN_OUTPUT, drivemode, connect_input);
        }

        /// <summary>
        /// Get Physical Pin for a particular sensor
        /// </summary>
        /// <param name="sensor_driver"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        private static byte get_physical_pin_for_sensor(dynamic sensor_driver, byte pin = 1)
        {
            byte result = 0;
            try
            {
                // Reads the Gpio1 member of the dynamic driver. A KeyNotFoundException from that
                // lookup is logged and 0 returned, while other exceptions propagate to the caller.
                result = sensor_driver.Gpio1;
            }
            catch (KeyNotFoundException ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("get_physical_pin_for_sensor ", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }

            return result;
        }

        /// <summary>
        /// Receive ADC Data Response
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private static byte[] receive_message(byte messageType, byte[] message)
        {
            // message includes type and status at indexes 0 and 1. A six-byte message yields the
            // four bytes from index 2, and any other length yields two bytes from index 2. A
            // message shorter than four bytes makes Array.Copy throw, which is logged, and the
            // empty array comes back, which AdapterReadADC turns into -1.
            byte[] response_list = { };

            try
            {
                // EVKIT_MSG_ADC_READ_RESP  (messageType and message length)
                if (message.Length == 6)//4 = 2 for data length 2 for CRC
                {
                    response_list = new byte[4];
                    Array.Copy(message, 2, response_list, 0, 4);
                }
                else
                {
                    response_list = new byte[2];
                    Array.Copy(message, 2, response_list, 0, 2);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol: receive_message in EVKIT_MSG_ADC_READ_RESP {0} all message {1}", messageType, string.Join(":", message)), ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
            return response_list;
        }

        /// <summary>
        /// Sends one eight-byte PWM configure frame under connAccessLock: length 8, type, an
        /// options byte, the pin, the frequency as two bytes and the duty cycle as two bytes, each
        /// in host byte order. Polarity strings not in EVKIT_PWM_POLLARITY_DICT leave polarity 0,
        /// and a bad or empty reply is only logged.
        /// </summary>
        public static void PWMConfigRequest(bool enable, int pin, string polarity, int frequency, double dutyCycle, string name)
        {
            lock (ConnectionInterface.connAccessLock)
            {

                Dictionary<string, int> pwmToChannelNo = new Dictionary<string, int>() {
                {"PWM1", 1},
                {"PWM2", 2},
                {"PWM3", 3},
            };
                byte[] outputData = new byte[1024];
                byte pwmPolarity = 0x00;
                EVKIT_PWM_POLLARITY_DICT.TryGetValue(polarity, out pwmPolarity);
                int channel = 0;
                pwmToChannelNo.TryGetValue(name, out channel);

                // The frequency is cast to ushort, so only values up to 65535 keep their meaning;
                // 70000 would wrap to 4464.
                byte[] frequencyByteArray = BitConverter.GetBytes((ushort)frequency);

                // A duty cycle between 0 and 1 is scaled by 65534 and rounded: 0.5 gives 32767 and
                // 1.0 gives 65534.
                ushort dc = (ushort)Math.Round(dutyCycle * ((Math.Pow(2, 16)) - 2));

                byte[] dc_byteArray = BitConverter.GetBytes(dc);

                //set the enable flag high
                int allOptions = (enable ? 1 : 0) | (pwmPolarity << 1);

                // setup request byte array
                byte[] request = new byte[] {
                        8, EVKIT_MSG_PWM_CONFIG_REQ,
                        (byte)allOptions, (byte)pin
                    };

                // The four header bytes (length 8, type, options, pin) are followed by frequency,
                // then duty cycle. Options has enable in bit 0 and polarity from bit 1, so enabled
                // with sense-high gives 0x03 and enabled with sense-low gives 0x05.
                byte[] first = request.Concat(frequencyByteArray).ToArray();
                byte[] req = first.Concat(dc_byteArray).ToArray();

                ConnectionInterface.write(req, req.Length);
                int msgLength = ConnectionInterface.readByte();
                if (msgLength > 0)
                {
                    ConnectionInterface.read(ref outputData, msgLength - 1, false, EVKIT_MSG_PWM_CONFIG_RESP);
                    byte messageType = outputData[0];
                    byte status = outputData[1];
                    if (messageType != EVKIT_MSG_PWM_CONFIG_RESP || status != EVKIT_SUCCESS)
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PWMConfigRequest Invalid response status {0}", status), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                    }
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("Protocol::PWMConfigRequest Message Length is 0"), EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }
        }

        /// <summary>
        /// Splits a 0-to-1 ratio into a count (ratio * 1021 - 1, truncated, never below 0) and
        /// writes it to the channel's dimming registers by read-modify-write: the low two bits go
        /// to the low register and the rest to the high register. Ratio 0.5 gives 509, so 1 goes
        /// low and 127 high; ratio 1.0 gives 1020, so 0 and 255. A channel outside 1 to 3 uses
        /// register 0.
        /// </summary>
        private static void setDimPWMRatio(int channel, double ratio)
        {
            int offsetCount = (int)((ratio * 1021) - 1);
            int regular_reg = 0;
            int linked_reg = 0;
            int regularReg_ret = 0;
            int linkedReg_ret = 0;

            Dictionary<int, int> chRegular = new Dictionary<int, int>()
        {
            {1, BD18398RUV_DPWM1L},
            {2, BD18398RUV_DPWM2L},
            {3, BD18398RUV_DPWM3L},
        };

            Dictionary<int, int> chHigh = new Dictionary<int, int>()
        {
            {1, BD18398RUV_DPWM1H},
            {2, BD18398RUV_DPWM2H},
            {3, BD18398RUV_DPWM3H},
        };

            if (offsetCount < 0)
            {
                offsetCount = 0;
            }

            chRegular.TryGetValue(channel, out regular_reg);
            chHigh.TryGetValue(channel, out linked_reg);
            var regularValue = offsetCount & 0x0003;
            var linkedValue = offsetCount >> 2;
            var regularReg = ConnectionInterface.readRegister("BD18398RUV", (byte)(regular_reg), 1);
            // Bits above the low two are kept from the current register value, and the byte cast
            // on write keeps the low eight bits.
            regularReg_ret = regularReg[0] & 0xfffc;
            regularReg_ret |= regularValue;
            ConnectionInterface.writeRegister("BD18398RUV", (byte)(regular_reg), (byte)regularReg_ret);

            var linkedReg = ConnectionInterface.readRegister("BD18398RUV", (byte)(linked_reg), 1);
            linkedReg_ret = linkedReg[0] & 0xff00;
            linkedReg_ret |= linkedValue;
            ConnectionInterface.writeRegister("BD18398RUV", (byte)(linked_reg), (byte)linkedReg_ret);
        }
        /// <summary>
        /// When enable is true, ORs the channel's bit (0x10, 0x20 or 0x40 for channels 1 to 3) into
        /// register 0x14 by read-modify-write; with enable false, nothing is written. An unknown
        /// channel ORs in 0, so the register is rewritten unchanged.
        /// </summary>
        private static void setDimPWMEnable(int channel, bool enable)
        {
            Dictionary<int, int> chToZpulse = new Dictionary<int, int>()
             {
                 {1, 0x10},
                 {2, 0x20},
                 {3, 0x40},
             };
            byte zpulseOff = 0x14;
            int zpulseCh = 0;
            chToZpulse.TryGetValue(channel, out zpulseCh);
            if (enable)
            {
                var zpulseOn_reg = ConnectionInterface.readRegister("BD18398RUV", zpulseOff, 1);
                var zpulseOn_ret = (byte)(zpulseOn_reg[0] | zpulseCh);
                ConnectionInterface.writeRegister("BD18398RUV", zpulseOff, zpulseOn_ret);
            }

            Dictionary<int, byte> chToRegular = new Dictionary<int, byte>()
            {
                {1, BD18398RUV_CHEN_CHON1},
                {2, BD18398RUV_CHEN_CHON2},
                {3, BD18398RUV_CHEN_CHON3},
            };
            byte regular = 0;
            chToRegular.TryGetValue(channel, out regular);

            if (enable)
            {
                var regularOn_reg = ConnectionInterface.readRegister("BD18398RUV", zpulseOff, 1);
                var regularOn_ret = (byte)(regularOn_reg[0] | zpulseCh);
                ConnectionInterface.writeRegister("BD18398RUV", zpulseOff, regularOn_ret);
            }
        }

        #endregion
        /// <summary>
        /// Pack the length field for protocol version 3
        /// </summary>
        /// <param name="msgLength"></param>
        /// <returns></returns>
        private static int PackLengthField(int msgLength)
        {
            // For major 3 and counts above 127, spreads the count over two bytes: the low seven
            // bits with bit 7 set go in the first byte, and count >> 7 in the second. 200 (0xC8)
            // packs to 0x1C8, sent as C8 01; 300 (0x12C) packs to 0x2AC, sent as AC 02. Smaller
            // counts and other majors pass through unchanged.
            int length = msgLength;
            if (major_v == 3)
            {
                //If the payload length is greater than the max payload length 127
                //the length field is extended to two bytes
                //The packed length will always have the bit 15 cleared
                if (msgLength > 127)
                {
                    byte[] lenPair = BitConverter.GetBytes((ushort)msgLength); // in native little-endian
                    length = (ushort)(lenPair[0] & 0x7F | 0x80);
                    length |= (((lenPair[0] & 0x80) >> 7) << 8);
                    length |= lenPair[1] << 9;
                }
            }

            return length;
        }

        /// <summary>
        /// Unpack the length field
        /// </summary>
        /// <param name="msgLength"></param>
        /// <returns></returns>
        private static int UnpackLengthField(int msgLength)
        {
            // Reverse of PackLengthField for major 3. When the first length byte has bit 7 set,
            // the next byte is read from the connection, and the length becomes the low seven bits
            // plus that byte times 128: C8 01 gives 72 + 128 = 200, and AC 02 gives 44 + 256 =
            // 300. It consumes a byte, so it must be called once, straight after readByte.
            int length = msgLength;
            if (major_v == 3)
            {
                //Received packed length will always have a zero on bit 15
                if ((msgLength & 0x80) > 0)
                {
                    int hi = ConnectionInterface.readByte();
                    length = length & 0x7F;
                    length = length | (hi << 7);
                }
            }
            return length;
        }

        #region Internals

        /// <summary>
        /// Returns every version field to its unqueried value, so major_v 0 sends EnableStream,
        /// DisableStream, ReadReg and WriteRegCRC into their no-version branches until the next
        /// version query. The menu refresh runs synchronously on the UI thread, and any exception
        /// from it is logged rather than thrown.
        /// </summary>
        public static void ClearProtocolVersionInfo()
        {
            major_v = 0x0;
            minor_v = 0x0;
            patch = 0x0;
            relinfo = 0x0;
            board_id = -1;

            // Refresh sensor stream menu (none in CLI, whose UI thread waits in App.OnStartup)
            try
            {
                if (!((App)System.Windows.Application.Current).options.CLI)
                {
                    ConnectionInterface.myMainWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            ConnectionInterface.DataContext.RefreshSensorStreamMenu();
                        }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Protocol::ClearProtocolVersionInfo", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
        }

        #endregion
    }
}
