/*
 * Plain holder for a serial port's name, device ID, description and caption strings.
 */
using System.Numerics;

namespace Connection
{
    public class SerialComPortInfo
    {

        public string PortName { get; set; }

        public string DeviceID { get; set; }
        public string Description { get; set; }
        public string Caption { get; set; }
        
    }
}
