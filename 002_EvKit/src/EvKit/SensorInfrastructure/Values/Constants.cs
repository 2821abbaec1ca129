using PropertyTools.DataAnnotations;
using System.Windows.Threading;

namespace EvKit.SensorInfrastructure.Values
{
    public class Constants
    {
        // avoid spelling mistakes, and find occurances in code
        public const string KModeR  = "R";
        /// <summary>
        /// Modes and sizes are kept as text, such as "8" and "16", not as numbers.
        /// </summary>
        public const string KModeRW = "R/W";
        public const string KSize8  = "8";
        public const string KSize16 = "16";

        public const string KEndianBig    = "be";
        public const string KEndianLittle = "le";
        /// <summary>
        /// Little endian has two distinct strings, the short "le" and the long "little-endian".
        /// </summary>
        public const string KLittleEndian = "little-endian";

        public const string KStyleHex   = "hex";
        public const string KStyleBin   = "bin";
        public const string KStyleUint  = "uint";
        public const string KStyleField = "field";
        public const string KStyleInt   = "int";
        public const string KStyleFloat = "float";

        public const string KXmlVersion      = "version";
        public const string KXmlStructureVersion  = "structure_version";
        public const string KXmlNodeSensor   = "sensor";
        public const string KXmlNodeRegisters= "registers";
        public const string KXmlNodeRegister = "register";
        public const string KXmlNodeFields   = "fields";
        public const string KXmlNodeField    = "field";
        public const string KXmlNodeEnums    = "enums";
        public const string KXmlNodeItem     = "item";

        /// <summary>
        /// KXmlSad and KXmlAddress are different attribute names even though both carry a register
        /// address.
        /// </summary>
        public const string KXmlSad = "sad"; // register address
        public const string KXmlName = "name"; // register name
        public const string KXmlAddress = "address"; // register address
        public const string KXmlStyle = "style"; // hex bin uint int field
        public const string KXmlAddressSize = "address_size"; // identifies the size of the register eg 8 for 8-bits
        public const string KXmlType = "type";
        public const string KXmlMode = "mode"; //identifies as readable or writable
        public const string KXmlPor = "por"; // power on reset value
        public const string KXmlDoc = "doc"; // documentation tooltip
        public const string KXmlSize = "size"; // the number of bits of the value this applies to. 8-bits, 16-bits or 32-bits
        public const string KXmlMask = "mask"; // a bit mask to apply to the register value. Indicated which of the bits are important
        public const string KXmlIndex = "index";//the enum value index 
        public const string KXmlValue = "value"; // the value of the fiedl
        public const string KXmlStartPos = "start_pos"; // the first bit position of the field
        public const string KXmlInfo = "info"; //  details of the field
        public const string KXmlBypass = "bypass";
        public const string KXmlOrder = "order"; // endianess
        public const string KXmlBitPos = "bit_pos";
        /// <summary>
        /// This is the same text as KXmlBitPos, so either constant reads the same attribute.
        /// </summary>
        public const string KXmlfieldBitPos = "bit_pos";
        public const string KXmlValueType = "value_type"; // bin hex etc within a fiedl

        /// <summary>
        /// SetHandler.convertHexToIntLastRegister returns this for blank or unparseable input.
        /// </summary>
        public const int KUnknownValue = -1; // -1 is reserved for unknow value for a register e.g. "register not in al active modes"
    }
}
