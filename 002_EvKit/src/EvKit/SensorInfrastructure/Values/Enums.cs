using System.Windows.Threading;
using System.Windows;
using PropertyTools.DataAnnotations;

namespace EvKit.SensorInfrastructure.Values
{
    public class Enums
    {


        /// <summary>
        /// Members are numbered from 0 in order, BIT_8 = 0 to FLOAT_32 = 4, so reordering changes
        /// every cast value.
        /// </summary>
        public enum BitSize { BIT_8, BIT_16, BIT_24, BIT_32, FLOAT_32 }

        /// <summary>
        /// Numbering starts at 1, so default(Endian), which is 0, matches no member.
        /// </summary>
        public enum Endian { BIG_ENDIAN = 1, LITTLE_ENDIAN = 2 }

        public enum LoadSensor { LOAD, CLEAR, SELECT };

        public enum RegisterState { POR_STATE, ACTIVE }

        /// <summary>
        /// Indicates the state of the value such as uninitialised, set and confirmed set
        /// </summary>
        public enum RegisterValueState
        {
            /// <summary>
            /// ERROR is 0, so an unassigned RegisterValueState reads as ERROR.
            /// </summary>
            ERROR, // indicates an error
            POR_VALUE, // the value is at the Power on reset value. the default value
            READ, // the value was read from the sensor
            EDIT, // the value is in edit mode whereby the user has begun inputting another value but the value is not sent to/validated or set by the sensor yet.
            WRITE, // the value is attempted to be written to the sensor
            CHANGED, // the value has been confirmed as being sent to the sensor and has changed status from POR or Read. Or was CHANGED but has not yet been read back (actual value in the sensor struck validated).
            UNCHANGED, // The value has been confirmed as being in the sensor register and has not changed
            FAIL // The attempt to write the value was unsuccessful.
        }

        /// <summary>
        /// UNKNOWN is 0, so an unassigned value type defaults to UNKNOWN.
        /// </summary>
        public enum RegisterValueType { UNKNOWN, BIN, HEX, INT, UINT, FIELD, FLOAT }

        /// <summary>
        /// Identifies the value as a string or int or other.
        /// used for converting and formatting
        /// </summary>
        public enum RegisterValueStyle
        {
            INT,
            FLOAT,
            UNKNOWN
        }

        public enum SensorControlType
        {
            RADIO_BUTTON,
            CHECKBOX,
            DROPDOWN_LIST,
            TEXTBOX,
            TEXTBOX16,
            TEXTBOX5,
            TEXTBOX3,
            TEXTBOXSPECIAL,
            TEXTBOX32F,
            TEXTBOX7,
            TEXTBOX8FLOAT,
            TEXTBOX16FLOAT,
            EMPTY,
            UNKNOWN_TYPE
        }

        public enum SensorViewType
        {
            /// <summary>
            /// The Description text from PropertyTools.DataAnnotations is the display name of each
            /// view type.
            /// </summary>
            [Description("Simple")]
            Simple,

            [Description("Advanced")]
            Advanced
        }

        /// <summary>
        /// Specific SetHandler Error Types for when sensor set is loaded.
        /// </summary>
        public enum SetErrorType
        {
            /// <summary>
            /// SetHandler sets INVALID_PATH for any ArgumentException and NOT_FOUND for every other
            /// failure. It never sets GENERAL or READ.
            /// </summary>
            NOT_FOUND,
            INVALID_PATH,
            GENERAL,
            READ
        }

        /// <summary>
        /// used to indocate the left or right bitshifting of a value
        /// </summary>
        public enum ShiftType
        {
            LEFT,
            RIGHT
        }

        public enum XmlParserState
        {
            /// <summary>
            /// Numbering starts at 1, so 0 is not a named state.
            /// </summary>
            INIT = 1, //used to reset the initialisation
            READ_SET = 2, //Reads the specified Sensor set and updates settings
            IDLE = 3, //NOT BUSY   
            BUSY = 4, //BUSY   
            READY = 5, // READY TO READ OTHER OPERATIONS       
            FILE_NOT_FOUND = 6,  //ERROR FILE NOT FOUND     
            ERROR = 7, // error updating register operations      
            REGISTER_VERSION_MISMATCH = 8 // register version mismatch error
        }

        public enum XmlReaderErrorType
        { 
            NOT_FOUND, 
            GENERAL,
            PARSE
        };//used to indicate the type of error in a thrown exception 

    }
}
