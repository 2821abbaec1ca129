/*
 * Holds one bit field of a sensor register and converts it both ways between raw register bytes
 * and an editable value: a checkbox bool, a dropdown index, an 8-bit byte, a wider integer or a
 * float. SolveControlType picks the control kind from ItemData, Style and Size, and that kind then
 * steers every decode and encode switch below. The Set and setValue32 methods decode read bytes
 * into the matching property and finish with setLoadedValue, which snapshots the loaded state.
 * Property setters call checkIfEdited against that snapshot to drive IsChanged and
 * FieldDataChanged, while the get methods shift the edited value to BitStartPosition and pack
 * bytes for writing. Fields whose bits are scattered over registers are described by an FBitPos
 * string of the form "register@label:label:..." and go through the special-bit helpers.
 */
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Logger;
using static EvKit.SensorInfrastructure.Values.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using static System.Math;

namespace EvKit.SensorInfrastructure.Models
{
    /// <summary>
    /// Name, FBitPos and NotifyPropertyChanged are used here but not declared in this class, so
    /// they come from Base.
    /// </summary>
    public class FieldData : Base
    {

        public FieldData()
        {
            // -1 means no dropdown item is chosen. _readValue is still null here, so checkIfEdited
            // returns at once and IsChanged is not touched.
            SelectedIndex = -1;
        }

        #region Fields
        /// <summary>
        /// Last byte returned by get8Byte's dropdown paths. The no-selection path ORs it into the
        /// next result, so bits set by earlier calls on this instance stay set.
        /// </summary>
        byte previousReadValue8 = new byte();
        private bool _isChanged;
        private byte _currentValue;
        /// <summary>
        /// Public, so a direct write skips checkIfEdited and the change notification that the
        /// Value16 setter performs.
        /// </summary>
        public int _value16;
        private float _floatValue;
        private bool _modeRW;
        private int _bitStartPosition;
        /// <summary>
        /// Signed mask for the 8- and 16-bit paths, where it is cast to byte and only its low 8
        /// bits count; the 32-bit paths use uMask instead.
        /// </summary>
        private int _mask;
        private int _size;
        private SensorControlType _fieldControlType;
        private RegisterValueType _style;
        private ObservableCollection<ItemData> _itemData;
        private bool _isSelected; // For checkbox
        private int _selectedIndex; // For combobox
        /// <summary>
        /// Only stored and announced in this class; nothing here reads it.
        /// </summary>
        private Tuple<int, int, int> _fieldInfo;
        /// <summary>
        /// Snapshot of (IsSelected, SelectedIndex, CurrentValue, Value16, ValueFloat) taken after
        /// the last load. It stays null until the first load, and checkIfEdited compares against
        /// it.
        /// </summary>
        private Tuple<bool, int, byte, int, float> _readValue;
        private uint _umask;
        #endregion

        /// <summary>
        /// This method will solve what SensorControlType will be set to the Field Data.
        /// </summary>
        /// <returns>True for solved control type; otherwise, false.</returns>
        public bool SolveControlType()
        {

            // An exception here is logged and the method still reaches the final return true. Only
            // the two unknown-size branches return false.
            try
            {
                // A non-empty ItemData makes the field a dropdown whatever its Style or Size.
                if (ItemData.Any())
                {
                    FieldControlType = SensorControlType.DROPDOWN_LIST;
                }
                else
                {
                    if (Style == RegisterValueType.FLOAT)
                    {
                        // Float sizes map as follows: 2 to 8 give TEXTBOX8FLOAT, 16 gives
                        // TEXTBOX16FLOAT, 32 gives TEXTBOX32F and 1 gives CHECKBOX. Any other
                        // size, such as 12 or 0, falls to UNKNOWN_TYPE.
                        if (Size > 1 && Size <= 8)
                            FieldControlType = SensorControlType.TEXTBOX8FLOAT;
                        else if (Size == 16)
                            FieldControlType = SensorControlType.TEXTBOX16FLOAT;
                        else if (Size == 32)
                            FieldControlType = SensorControlType.TEXTBOX32F;
                        else if (Size == 1)
                            FieldControlType = SensorControlType.CHECKBOX;
                        else
                        {
                            FieldControlType = SensorControlType.UNKNOWN_TYPE;
                            LogHelper.Instance.PrintToAppErrorLog($"FieldData::SolveControlType > UNKNOWN Field! Name: {(!string.IsNullOrWhiteSpace(Name) ? Name : "<no name>")} Size: {Size}", Interfaces.LogMsgType.INFO);
                            return false;
                        }

                    }
                    else
                    {
                        // Integer sizes map as follows: 2 to 8 give TEXTBOX, anything above 8 (32
                        // included) gives TEXTBOX16 and 1 gives CHECKBOX. Zero or a negative size
                        // is unknown.
                        if (Size > 1 && Size <= 8)
                            FieldControlType = SensorControlType.TEXTBOX;
                        else if (Size > 8)
                            FieldControlType = SensorControlType.TEXTBOX16;
                        else if (Size == 1)
                            FieldControlType = SensorControlType.CHECKBOX;
                        else
                        {
                            FieldControlType = SensorControlType.UNKNOWN_TYPE;
                            LogHelper.Instance.PrintToAppErrorLog($"FieldData::SolveControlType > UNKNOWN Field! Name: {(!string.IsNullOrWhiteSpace(Name) ? Name : "<no name>")} Size: {Size}", Interfaces.LogMsgType.INFO);
                            return false;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::SolveControlType", ex, Interfaces.LogMsgType.ERROR);
            }

            return true;
        }

        /// <summary>
        /// Set the value of a 24 bit field from a byte array (least significant byte first).
        /// </summary>
        /// <param name="value"></param>
        public void SetValueBig(byte[] value)
        {
            // Needs at least three bytes, with the first byte least significant; for example
            // {0x34, 0x12, 0x01} gives 0x011234 = 70196. The setter compares against the old
            // snapshot before setLoadedValue refreshes it.
            Value16 = value[2] << 16 | value[1] << 8 | value[0];
            setLoadedValue();

        }

        /// <summary>
        /// This method is for the FBitPos input.
        /// It will loop each position found in every register side by side.
        /// Example FBitPos: 15@7:6:5:4:3:2:1:0:15:14:x:x:11:10:9:8
        /// </summary>
        /// <param name="value">Array of byte</param>
        public void SetSpecialValue(byte[] value)
        {
            // Reverses the caller's array in place. For {0x34, 0x12} with FBitPos
            // "15@7:6:5:4:3:2:1:0:15:14:13:12:11:10:9:8", the reversed bytes read as "00110100
            // 00010010", so labels 7..0 take 0x34, labels 15..8 take 0x12, and Value16 becomes
            // 0x1234.
            Array.Reverse(value);
            int bindec = reverseSpecialbitpos(value);
            setNameRange();

            Value16 = bindec;
            setLoadedValue();
        }

        /// <summary>
        /// Set the name with a range based on its size
        /// </summary>
        private void setNameRange()
        {
            string vname = this.Name;
            // Largest unsigned value the field can hold; for example Size 4 gives 15 and a name
            // like "Gain(0 ≤ x ≤ 15)".
            double max = (Math.Pow(2, this.Size) - 1);
            if (this.Name != null)
            {
                // Text from the last "(" onward is replaced, so repeated calls keep a single range
                // suffix instead of stacking them.
                if (vname.Contains("("))
                {
                    string half_name = vname.Substring(0, vname.LastIndexOf('('));
                    this.Name = string.Format("{0}({1})", half_name, "0 ≤ x ≤ " + max.ToString());
                }
                else
                    this.Name = string.Format("{0}({1})", this.Name, "0 ≤ x ≤ " + max.ToString());
            }
        }

        /// <summary>
        /// Set the value to 16 bit value.
        /// Please make sure to set BitStartPosition and bit size.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue16(byte[] value)
        {
            int bindec = 0;
            // Called outside the try block, so an array shorter than two bytes throws to the
            // caller. Bits are ordered with value[1] as the high byte.
            string binary = ConvertToBinary(value);
            // Wider fields get Value16 here whatever their control type, so the TEXTBOX16 cases
            // below have nothing left to do.
            if (Size > 8)
            {
                bindec = ConversionHelper.StringBinaryInteger16ex(binary, Size, BitStartPosition);
                Value16 = bindec;
                setNameRange();
            }
            try
            {
                switch (FieldControlType)
                {
                    case SensorControlType.TEXTBOX:
                    case SensorControlType.TEXTBOX8FLOAT:
                        // The extracted field value is truncated to a byte, so an 8-bit textbox
                        // keeps only its low 8 bits.
                        int bin8 = ConversionHelper.StringBinaryInteger16(binary, Size, BitStartPosition);
                        CurrentValue = (byte)bin8;
                        setNameRange();
                        break;
                    // Returns before setLoadedValue, so an EMPTY field keeps its old snapshot.
                    case SensorControlType.EMPTY:
                        return;
                    case SensorControlType.UNKNOWN_TYPE:
                        break;

                    case SensorControlType.CHECKBOX:
                        int inte = ConversionHelper.binaryTouInt(binary);
                        int bin2 = Convert.ToInt16(binary, 2);
                        int value2 = ConversionHelper.GetValue((byte)bin2, (byte)Mask, BitStartPosition);
                        // The checkbox is ticked when the bit read at BitStartPosition from the
                        // whole 16-bit value is non-zero.
                        byte val3 = ConversionHelper.GetValue16(inte, BitStartPosition);
                        IsSelected = val3 > 0;
                        break;

                    case SensorControlType.TEXTBOX16:
                    case SensorControlType.TEXTBOX16FLOAT:
                        break;
                    // Dropdown need list of values in ItemData collection
                    case SensorControlType.DROPDOWN_LIST:
                        int val = ConversionHelper.StringBinaryInteger16(binary, Size, BitStartPosition);
                        // Matches the item whose Value string equals the decimal text of the
                        // field, taking the first if several match. With no match, FirstOrDefault
                        // yields null and IndexOf gives -1 (provided the collection holds no null
                        // entry).
                        SelectedIndex = ItemData.IndexOf(ItemData.Where(i => i.Value.Equals(val.ToString())).FirstOrDefault());
                        break;
                    default:
                        LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue > UNKNOWN FieldControlType!!", Interfaces.LogMsgType.INFO);
                        break;
                }


                // Refreshes the snapshot so that later edits compare against what was just read.
                setLoadedValue();

            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue", ex, Interfaces.LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Set the value to 8 bit value.
        /// Please make sure to set BitStartPosition, Mask and bit size.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(byte value)
        {
            // Built outside the try block; within the switch only the TEXTBOX7 case reads it.
            string binary = ConversionHelper.ConvertToBinary(value);

            try
            {
                switch (FieldControlType)
                {
                    // Handled values
                    case SensorControlType.RADIO_BUTTON:
                        // Radio buttons leave every value alone, but the snapshot below is still
                        // refreshed.
                        break;
                    case SensorControlType.CHECKBOX:
                        // The value is reduced by the low byte of Mask and BitStartPosition
                        // through ConversionHelper.GetValue; any non-zero result ticks the box.
                        int val = ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        IsSelected = val > 0;
                        break;
                    // Dropdown need list of values in ItemData collection
                    case SensorControlType.DROPDOWN_LIST:
                        string valueBinary = ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition).ToString();
                        // Compared as decimal text, the same way SetValue16 does; a missing match
                        // gives -1.
                        SelectedIndex = ItemData.IndexOf(ItemData.Where(i => i.Value.Equals(valueBinary)).FirstOrDefault());
                        break;
                    case SensorControlType.TEXTBOX:
                    case SensorControlType.TEXTBOX8FLOAT:
                        setNameRange();
                        CurrentValue = (byte)ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        break;
                    case SensorControlType.TEXTBOX3:
                        setNameRange();
                        CurrentValue = (byte)ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        break;
                    case SensorControlType.TEXTBOX5:
                        setNameRange();
                        CurrentValue = (byte)ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        break;
                    case SensorControlType.TEXTBOX7:
                        setNameRange();
                        int bin = ConversionHelper.StringBinaryInteger(binary, Size, BitStartPosition);
                        CurrentValue = (byte)ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        break;
                    case SensorControlType.TEXTBOX16:
                    case SensorControlType.TEXTBOX16FLOAT:
                        setNameRange();
                        // The result is cast to byte, so a wide field loaded through this 8-bit
                        // path gets at most 255.
                        Value16 = (byte)ConversionHelper.GetValue(value, (byte)Mask, BitStartPosition);
                        break;
                    case SensorControlType.EMPTY:
                        return;
                    case SensorControlType.UNKNOWN_TYPE:
                        break;

                    default:
                        LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue > UNKNOWN FieldControlType!!", Interfaces.LogMsgType.INFO);
                        break;
                }

                // EMPTY returns above, so it is the only case that skips this snapshot refresh.
                setLoadedValue();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue", ex, Interfaces.LogMsgType.ERROR);
            }
        }

        public byte[] getValueBit16()
        {
            //Get value16 as byte[2]
            //Convert Value16 to binary using bitshift.
            //Then result to byte[2]
            int bitShift = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, (short)Value16, BitStartPosition);
            // The cast to short keeps the low 16 bits, and BitConverter writes them in machine
            // order; on a little-endian host 0x0150 becomes {0x50, 0x01}.
            Byte[] bytes = BitConverter.GetBytes((short)bitShift);
            return bytes;
        }

        public byte[] getValueBit16Float()
        {
            //Get ValueFloat as byte[2]
            //Convert ValueFloat to binary using bitshift.
            //Then result to byte[2]
            int bitShift = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, (short)ValueFloat, BitStartPosition);
            // The float is truncated toward zero before shifting, so 3.7 is encoded as 3.
            Byte[] bytes = BitConverter.GetBytes((short)bitShift);
            return bytes;
        }

        public byte[] getValueBit32()
        {
            //Convert Value16 to binary using bitshift.
            //Then result to byte[4]
            int bitShift = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, Value16, BitStartPosition);
            Byte[] bytes = BitConverter.GetBytes((uint)bitShift);
            // Reversing yields most-significant-byte-first order on a little-endian host.
            Array.Reverse(bytes);
            return bytes;
        }

        public byte[] getValueBit32Float()
        {
            // IEEE single-precision bytes; after the reversal on a little-endian host, 1.0f gives
            // {0x3F, 0x80, 0x00, 0x00}.
            Byte[] bytes = BitConverter.GetBytes(ValueFloat);
            Array.Reverse(bytes);
            return bytes;
        }
        public byte[] get32Bytes(byte ev, byte[] value)
        {
            string binary = ConvertToBinary32(value);

            // Textbox fields encode the supplied ev, shifted to BitStartPosition. The result holds
            // only this field's bits, and nothing from value is merged in.
            if (FieldControlType == SensorControlType.TEXTBOX || FieldControlType == SensorControlType.TEXTBOX8FLOAT)
            {
                int bins = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ev, BitStartPosition);
                Byte[] bytes = ConvertToByteArray32((uint)bins);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.CHECKBOX)
            {
                uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
                Byte[] bytes = ConvertToByteArray32(value1);
                return bytes;
            }
            else return value;

        }

        public byte[] get32BytesFloat(byte ev, byte[] value)
        {
            string binary = ConvertFloatBinary(value);

            if (FieldControlType == SensorControlType.TEXTBOX32F)
            {
                // Encodes ev, not ValueFloat, as a shifted integer in four reversed bytes.
                int bins = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ev, BitStartPosition);
                Byte[] bytes = ConvertToByteArray32((uint)bins);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.CHECKBOX)
            {
                uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
                // The shifted bit is converted numerically, not bit-for-bit; bit 3 gives 8.0f and
                // then the bytes {0x41, 0x00, 0x00, 0x00} after reversal on a little-endian host.
                float bitsAsFloat = (float)value1;
                Byte[] bytes = BitConverter.GetBytes(bitsAsFloat);
                Array.Reverse(bytes);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                if (SelectedIndex < 0)
                    return value;

                // The item's Value must parse as a ushort, otherwise ushort.Parse throws to the
                // caller. The float bytes are returned in BitConverter order, without the reversal
                // the checkbox branch applies.
                int value1 = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ushort.Parse(ItemData[SelectedIndex].Value), BitStartPosition);
                float value3 = value1;
                Byte[] bytes = BitConverter.GetBytes(value3);
                return bytes;
            }
            else return value;

        }
        public int get32BytesFloatsmall(byte ev, byte[] value)
        {
            // Ignores ev and value; it returns 1 or 0 shifted to BitStartPosition as an int.
            uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
            return (int)value1;
        }
        public void setValue32(byte[] value)
        {
            int bindec = ConversionHelper.bitpos(uMask);
            int BitStartPositionx = BitStartPosition;
            int Sizex = Size;
            // The bytes are joined in array order, so value[0] supplies the most significant bits
            // of the string.
            string binary = ConvertToBinary32(value);
            try
            {
                switch (FieldControlType)
                {
                    case SensorControlType.TEXTBOX:
                    case SensorControlType.TEXTBOX8FLOAT:
                        int bin8 = ConversionHelper.StringBinaryInteger32(binary, Sizex, BitStartPositionx);
                        CurrentValue = (byte)bin8;
                        break;
                    case SensorControlType.TEXTBOX32F:
                        // ToSingle reads the first four bytes in machine order, unlike the string
                        // above, which reads first byte first.
                        ValueFloat = BitConverter.ToSingle(value, 0);
                        break;
                    case SensorControlType.TEXTBOX16:
                    case SensorControlType.TEXTBOX16FLOAT:
                        int bin = ConversionHelper.StringBinaryInteger32(binary, Sizex, BitStartPositionx);
                        Value16 = bin;
                        break;
                    case SensorControlType.EMPTY:
                        return;
                    case SensorControlType.UNKNOWN_TYPE:
                        break;
                    case SensorControlType.CHECKBOX:
                        int bin1 = ConversionHelper.StringBinaryInteger32(binary, Sizex, BitStartPositionx);
                        uint inte0 = (uint)ConversionHelper.binaryTouInt(binary);
                        // The checkbox reads its bit from the whole word through uMask rather than
                        // Mask.
                        byte val3 = ConversionHelper.GetValue32(inte0, uMask, BitStartPosition);
                        IsSelected = val3 > 0;
                        break;
                    case SensorControlType.DROPDOWN_LIST:
                        // Dropdowns use the 16-bit extractor on this 32-character string and then
                        // the same decimal-text match as the other loaders.
                        int val = ConversionHelper.StringBinaryInteger16(binary, Size, BitStartPosition);
                        SelectedIndex = ItemData.IndexOf(ItemData.Where(i => i.Value.Equals(val.ToString())).FirstOrDefault());
                        break;
                    default:
                        LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue > UNKNOWN FieldControlType!!", Interfaces.LogMsgType.INFO);
                        break;
                }

                setLoadedValue();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue", ex, Interfaces.LogMsgType.ERROR);
            }
        }

        public void setValue32Float(byte[] value)
        {
            // Last byte first, so a little-endian {0x00, 0x00, 0x80, 0x3F} reads as the bit
            // pattern of 1.0f with the sign bit first.
            string binary = ConvertFloatBinary(value);

            try
            {
                switch (FieldControlType)
                {
                    case SensorControlType.TEXTBOX32F:
                        ValueFloat = BitConverter.ToSingle(value, 0);
                        break;
                    case SensorControlType.EMPTY:
                        return;
                    case SensorControlType.UNKNOWN_TYPE:
                        break;
                    case SensorControlType.CHECKBOX:
                        uint inte0 = (uint)ConversionHelper.binaryTouInt(binary);
                        byte val3 = ConversionHelper.GetValue32(inte0, uMask, BitStartPosition);
                        IsSelected = val3 > 0;
                        // A float checkbox keeps both the tick state and the raw float.
                        ValueFloat = BitConverter.ToSingle(value, 0);
                        break;
                    case SensorControlType.DROPDOWN_LIST:
                        int val = ConversionHelper.StringBinaryInteger16(binary, Size, BitStartPosition);
                        SelectedIndex = ItemData.IndexOf(ItemData.Where(i => i.Value.Equals(val.ToString())).FirstOrDefault());
                        break;
                    default:
                        LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue > UNKNOWN FieldControlType!!", Interfaces.LogMsgType.INFO);
                        break;
                }

                setLoadedValue();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::SetValue", ex, Interfaces.LogMsgType.ERROR);
            }
        }

        public uint uMask {
            get
            {
                return _umask;
            }
            set
            {
                _umask = value;
                NotifyPropertyChanged("uMask");
            }
        }

        

        private byte[] ConvertToByteArray(ushort value)
        {
            // Machine byte order, with no reversal.
            byte[] bytes = BitConverter.GetBytes(value);
            return bytes;
        }

        private byte[] ConvertToByteArray32(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // Reversed so that a little-endian host emits the most significant byte first.
            Array.Reverse(bytes);
            return bytes;
        }

        public byte[] get16Byte(byte ev, byte[] value)
        {
            string binary = ConvertToBinary(value);

            // Branch order matters. Any field of two or more bits that is not a dropdown encodes
            // ev, so the CHECKBOX branch is reached only when Size is below 2. A dropdown of any
            // size goes to its own branch.
            if (this.Size >= 2 && FieldControlType != SensorControlType.DROPDOWN_LIST)
            {
                int bins = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ev, BitStartPosition);
                // The cast to ushort keeps the low 16 bits of the shifted value.
                Byte[] bytes = ConvertToByteArray((ushort)bins);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.CHECKBOX)
            {
                uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
                Byte[] bytes = ConvertToByteArray((ushort)value1);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                if (SelectedIndex < 0)
                    return value;

                // Requires the selected item's Value to parse as a ushort; the shifted result is
                // truncated to 16 bits.
                int value1 = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ushort.Parse(ItemData[SelectedIndex].Value), BitStartPosition);
                Byte[] bytes = ConvertToByteArray((ushort)value1);
                return bytes;
            }
            else return value;
        }

        private byte[] ConvertToByteArray8(int val)
        {
            // Keeps only the low 8 bits of val.
            byte[] bytesm = { (byte)val };
            return bytesm;
        }
        private byte handlespecialbyte(byte[] data)
        {
            int bitcount = 0;
            List<string> vals = new List<string>();
            string[] FBitPoss = FBitPos.Split('@');
            int start_register = 0;
            // The register number before '@'; text that does not parse leaves 0. FBitPos must
            // contain '@', or indexing FBitPoss[1] throws.
            int.TryParse(FBitPoss[0], out start_register);
            string[] parsevalues = FBitPoss[1].Split(':');
            string[] parsevalues2 = new string[parsevalues.Length];
            int[] parseval3 = new int[parsevalues.Length];
            int datavalue = 0;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                parsevalues2[i] = "0";
                parseval3[i] = 0;
            }
            int register_number_read = start_register;
            // Two bytes are read as a signed 16-bit value in machine order, and three bytes as
            // little-endian 24 bits; any other length leaves datavalue at 0.
            if (data.Length == 2)
                datavalue = BitConverter.ToInt16(data, 0);
            else if (data.Length == 3)
                datavalue = data[2] << 16 | data[1] << 8 | data[0];
            int counter = 0;
            int bit_value = 0;
            int register_location = start_register;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                // ConvertToInt returns -100 only for blank entries, so vals keeps every non-blank
                // entry, "x" included; subtracting the "x" count then gives the number of real
                // bits.
                int xval = FieldData.ConvertToInt(parsevalues[i]);
                if (xval != -100)
                {
                    vals.Add(parsevalues[i].ToString());
                }
            }
            bitcount = vals.Count - CountOccurenceOfValue(vals, "x");

            int max = (int)Math.Pow(2, bitcount) - 1;
            // The same labelling rule as in handlespecialbitpos applies: bit n of datavalue goes to
            // the entry labelled n, and entries that are not numbers, such as "x", are skipped.
            for (int i = 0; i < parsevalues.Length; i++)
            {
                if (!int.TryParse(parsevalues[i], out counter))
                    continue;
                bit_value = (datavalue >> counter) & 1;
                parseval3[i] = bit_value;
                parsevalues2[i] = bit_value.ToString();
            }
            // One character per FBitPos entry in entry order, with "x" entries contributing "0".
            string jointBit = String.Join("", parsevalues2);
            int totalRegister = (int)Math.Ceiling(Size / 8.0);
            if (Size <= 16)
            {
                // Worked example with FBitPos "0@7:6:5:4:3:2:1:0:15:14:13:12:11:10:9:8" and data
                // 0x1234: the first half gives 0x34 and the second half gives 0x12. An odd length
                // drops the last character from both halves.
                int intjointBits = Convert.ToInt32(jointBit, 2);
                string bits1 = jointBit.Substring(0, jointBit.Length / 2);
                string bit2 = jointBit.Substring(jointBit.Length / 2, jointBit.Length / 2);
                byte val1 = (byte)Convert.ToInt32(bits1, 2);
                byte val2 = (byte)Convert.ToInt32(bit2, 2);
                byte[] basexs = { val1, val2 };

                // The start register picks the byte, so its absolute value must be 0 or 1 here,
                // otherwise indexing throws.
                return basexs[Abs(register_number_read)];
            }
            else if (Size> 16)
            {
                string fullbits = "";
                string msb = "";
                string mib = "";
                
                // totalRegister comes from Size; 17 to 24 give 3. With 24 entries the groups are
                // characters 0-7, 8-15 and 16-23.
                for (int i = 0; i < parsevalues.Length / totalRegister; i++)
                {
                    fullbits += jointBit.ElementAt(i).ToString();
                }
                
                for (int i = parsevalues.Length / totalRegister; i < (parsevalues.Length / totalRegister) + 8; i++)
                {
                    msb += jointBit.ElementAt(i).ToString();
                }
                for (int i = (parsevalues.Length / totalRegister) + 8; i < parsevalues.Length; i++)
                {
                    mib += jointBit.ElementAt(i).ToString();
                }
                byte lsb = (byte)Convert.ToInt32(fullbits, 2);
                byte msbf = (byte)Convert.ToInt32(msb, 2);
                byte mibf = (byte)Convert.ToInt32(mib, 2);
                byte[] baseabs = { lsb, msbf, mibf };
                // The absolute start register must be 0, 1 or 2.
                return baseabs[Abs(register_number_read)];
            }


            return 0;
        }

        public byte[] getSpecialByte(int val, byte ev)
        {

            byte[] basex;
            if (Size > 16)
            {
                basex = new byte[3];
                // Keeps the low three bytes of Value16 in machine order; for smaller fields the
                // supplied val is used as two bytes instead.
                byte[] data = BitConverter.GetBytes(Value16);
                basex[0] = data[0];
                basex[1] = data[1];
                basex[2] = data[2];
            }
            else
            {
                basex = BitConverter.GetBytes((ushort)val);
            }


            // The incoming ev is discarded and replaced by the byte chosen for this field's start
            // register.
            ev = handlespecialbyte(basex);

            if (this.Size >= 2 && FieldControlType != SensorControlType.DROPDOWN_LIST)
            {
                Byte[] bytes = { ev };
                return bytes;
            }
            else if (FieldControlType == SensorControlType.CHECKBOX)
            {
                uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
                Byte[] bytes = ConvertToByteArray8((int)value1);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                if (SelectedIndex < 0)
                    return basex;

                int value1 = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ushort.Parse(ItemData[SelectedIndex].Value), BitStartPosition);
                // The shifted item value is truncated to one byte.
                Byte[] bytes = ConvertToByteArray8((ushort)value1);
                return bytes;
            }
            else return basex;
        }
        public byte[] get8Byte(byte ev, byte[] value, byte readValue, byte[] previousByteArray8)
        {
            string binary = ConvertToBinary(value);
            byte[] basex = { readValue, 0 };
            if (this.Size >= 2 && FieldControlType != SensorControlType.DROPDOWN_LIST)
            {
                int bins = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ev, BitStartPosition);
                // Returns one byte holding the low 8 bits of ev shifted to BitStartPosition.
                Byte[] bytes = ConvertToByteArray8(bins);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.CHECKBOX)
            {
                uint value1 = (uint)ConversionHelper.MakeBinaryShift(ShiftType.LEFT, IsSelected ? 1 : 0, BitStartPosition);
                byte total = ConversionHelper.SetBitPattern(ev, (byte)value1, (byte)Mask);
                // The byte returned holds only this field's shifted bit.
                Byte[] bytes = ConvertToByteArray8((int)value1);
                return bytes;
            }
            else if (FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                if (SelectedIndex < 0)
                {
                    int bins = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, readValue, BitStartPosition);
                    Byte[] bytes = ConvertToByteArray8(bins);
                    // Example: readValue 0x02 at BitStartPosition 0 gives bins 0x02; with
                    // previousByteArray8[0] 0x01 and a remembered 0x08 the result is 0x0B.
                    // previousByteArray8 must hold at least one byte.
                    bytes[0] = (byte)(bins | readValue |previousByteArray8[0]| previousReadValue8);
                    previousReadValue8 = bytes[0];
                    return bytes;
                }

                int value1 = ConversionHelper.MakeBinaryShift(ShiftType.LEFT, ushort.Parse(ItemData[SelectedIndex].Value), BitStartPosition);
                Byte[] bytes2 = ConvertToByteArray8((ushort)value1);
                // Remembered so that a later call with no selection ORs these bits in.
                previousReadValue8 = bytes2[0];
                return bytes2;
            }
            else return value;
        }

        public byte[] getValueBitArray()
        {
            byte[] bytes;
            // Fields of up to 8 bits send CurrentValue and fields of 9 to 16 bits send Value16,
            // each as two bytes in machine order. Wider fields send four reversed bytes.
            if (Size <= 16)
            {
                if (Size <= 8)
                    bytes = BitConverter.GetBytes((ushort)CurrentValue);
                else
                    bytes = BitConverter.GetBytes((ushort)Value16);
                
                return bytes;
            }
            else
            {
                byte[] bytes2 = BitConverter.GetBytes((uint)Value16);
                Array.Reverse(bytes2);
                return bytes2;
            }
        }

        #region Converters
        private string ConvertToBinary(byte[] value)
        {
            string binary = "";
            // Convert byte to binary and pad leading 0 for 16 chars of string
            binary = Convert.ToString(value[1], 2).PadLeft(8, '0') + Convert.ToString(value[0], 2).PadLeft(8, '0');
            return binary;
        }
        private string ConvertFloatBinary(byte[] value)
        {
            string binary = "";
            // Convert each byte to binary, last byte first, padded to 8 chars
            for (int i = value.Length - 1; i >= 0; i--)
            {
                // Works for any length, taking 8 characters per byte.
                binary += Convert.ToString(value[i], 2).PadLeft(8, '0');
            }

            return binary;
        }
        private string ConvertToBinary32(byte[] value)
        {
            string binary = "";
            for (int i = 0; i < value.Length; i++)
            {
                // Array order, 8 characters per byte; an empty array gives an empty string.
                binary += Convert.ToString(value[i], 2).PadLeft(8, '0');
            }
            return binary;
        }

        private string ConvertToBinary24(byte[] value)
        {
            string binary = "";
            // Convert byte to binary and pad leading 0 for 24 chars of string
            binary = Convert.ToString(value[2], 2).PadLeft(8, '0') + Convert.ToString(value[1], 2).PadLeft(8, '0') + Convert.ToString(value[0], 2).PadLeft(8, '0');
            return binary;
        }
        #endregion

        #region Properties

        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                // FieldDataChanged fires on every set, even when the value is unchanged.
                _isChanged = value;
                OnFieldDataChanged();
                NotifyPropertyChanged("IsChanged");
            }
        }
        public byte CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                // There is no equality check, so every assignment re-runs the edit comparison and
                // notifies.
                _currentValue = value;
                checkIfEdited();
                NotifyPropertyChanged("CurrentValue");
            }
        }

        public int Value16
        {
            get
            {
                return _value16;
            }
            set
            {
                _value16 = value;
                checkIfEdited();
                NotifyPropertyChanged("Value16");
            }
        }
        public float ValueFloat
        {
            get
            {
                return _floatValue;
            }
            set
            {
                _floatValue = value;
                checkIfEdited();
                NotifyPropertyChanged("ValueFloat");
            }
        }
        public bool ModeRW
        {
            get { return _modeRW; }
            set
            {
                _modeRW = value;
                NotifyPropertyChanged("ModeRW");
            }
        }
        public int BitStartPosition
        {
            get { return _bitStartPosition; }
            set
            {
                _bitStartPosition = value;
                NotifyPropertyChanged("BitStartPosition");
            }
        }
        public int Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                NotifyPropertyChanged("Mask");
            }
        }
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyPropertyChanged("Size");
            }
        }
        public SensorControlType FieldControlType
        {
            get { return _fieldControlType; }
            set
            {
                _fieldControlType = value;
                NotifyPropertyChanged("FieldControlType");
            }
        }
        public RegisterValueType Style
        {
            get { return _style; }
            set
            {
                _style = value;
                NotifyPropertyChanged("Style");
            }
        }

        /// <summary>
        /// This is for dropDownList item data values
        /// </summary>
        public ObservableCollection<ItemData> ItemData
        {
            get
            {
                // Created on first read without a change notification; NoItemData reads the field
                // directly and so does not create it.
                if (_itemData == null)
                    _itemData = new ObservableCollection<ItemData>();

                return _itemData;
            }
            set
            {
                if (_itemData != value)
                {
                    _itemData = value;
                    NotifyPropertyChanged("ItemData");
                }
            }
        }

        public bool NoItemData
        {
            get
            {
                if (_itemData != null && _itemData.Count > 0)
                    return false;
                else
                    return true;
            }
        }

        public int ItemDataCount
        {
            get
            {
                // Reading ItemData here creates the collection if it was still null.
                return ItemData.Any() ? ItemData.Count() : 0;
            }
        }

        /// <summary>
        /// This is for checkbox(bool)
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Equal values are ignored, so setting the current state raises neither the edit
                // check nor the notification.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    checkIfEdited();
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// This is for dropdownlist(int)
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // As with IsSelected, only a real change re-runs the edit check.
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    checkIfEdited();
                    NotifyPropertyChanged("SelectedIndex");
                }
            }
        }
        #endregion

        public Tuple<int, int, int> FieldInfo
        {
            get { return _fieldInfo; }
            set
            {
                _fieldInfo = value;
                NotifyPropertyChanged("FieldInfo");
            }
        }

        #region Events
        public event EventHandler FieldDataChanged;
        protected void OnFieldDataChanged()
        {
            // Copy-free null check; handlers are invoked with empty EventArgs.
            if (FieldDataChanged != null)
            {
                FieldDataChanged(this, new EventArgs());
            }
        }
        #endregion


        #region Helper Methods

        private void setLoadedValue()
        {
            _readValue = null;
            // Captures all five values at once. IsChanged is left as the setters set it while
            // loading.
            _readValue = new Tuple<bool, int, byte, int, float>(IsSelected, SelectedIndex, CurrentValue, Value16, ValueFloat);
        }

        private void checkIfEdited()
        {
            // Before the first load there is nothing to compare against, so edits do not mark the
            // field changed.
            if (_readValue == null)
                return;

            try
            {
                // Only the snapshot slot belonging to the control type is compared. For a TEXTBOX
                // loaded with 5, setting 7 makes IsChanged true and setting 5 again makes it
                // false. EMPTY and UNKNOWN_TYPE leave IsChanged alone.
                switch (FieldControlType)
                {
                    // Handled values
                    case SensorControlType.RADIO_BUTTON:
                        break;
                    case SensorControlType.CHECKBOX:
                        IsChanged = !_readValue.Item1.Equals(_isSelected);
                        break;
                    // Dropdown need list of values in ItemData collection
                    case SensorControlType.DROPDOWN_LIST:
                        IsChanged = !_readValue.Item2.Equals(_selectedIndex);
                        break;
                    case SensorControlType.TEXTBOX:
                    case SensorControlType.TEXTBOX8FLOAT:
                        IsChanged = !_readValue.Item3.Equals(_currentValue);
                        break;
                    case SensorControlType.TEXTBOX3:
                        IsChanged = !_readValue.Item3.Equals(_currentValue);
                        break;
                    case SensorControlType.TEXTBOX5:
                        IsChanged = !_readValue.Item3.Equals(_currentValue);
                        break;
                    case SensorControlType.TEXTBOX7:
                        IsChanged = !_readValue.Item3.Equals(_currentValue);
                        break;
                    case SensorControlType.TEXTBOX16:
                    case SensorControlType.TEXTBOX16FLOAT:
                        IsChanged = !_readValue.Item4.Equals(_value16);
                        break;
                    case SensorControlType.TEXTBOX32F:
                        IsChanged = !_readValue.Item5.Equals(_floatValue);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("FieldData::checkIfEdited", ex, Interfaces.LogMsgType.ERROR);
            }
        }

        //First register to read.
        public int returnfirstRegisterToRead()
        {
            List<string> vals = new List<string>();
            string[] FBitPoss = FBitPos.Split('@');
            int start_register = 0;
            // "15@..." gives 15; a missing or non-numeric prefix gives 0, and a null FBitPos
            // throws.
            int.TryParse(FBitPoss[0], out start_register);
            return start_register;
        }

        //How many registers to read.

        public int returnhowmanyregistertoread()
        {
            int bitcount = 0;
            List<string> vals = new List<string>();
            string[] FBitPoss = FBitPos.Split('@');
            int start_register = 0;
            int.TryParse(FBitPoss[0], out start_register);
            string[] parsevalues = FBitPoss[1].Split(':');
            string[] parsevalues2 = new string[parsevalues.Length];
            int[] parseval3 = new int[parsevalues.Length];

            for (int i = 0; i < parsevalues.Length; i++)
            {
                parsevalues2[i] = "0";
                parseval3[i] = 0;
            }

            int register_location = start_register;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                int xval = FieldData.ConvertToInt(parsevalues[i]);
                if (xval != -100)
                {
                    vals.Add(parsevalues[i].ToString());
                }
            }
            // Counts non-blank entries that are not "x"; for example
            // "15@7:6:5:4:3:2:1:0:15:14:x:x:11:10:9:8" gives 14 bits.
            bitcount = vals.Count - CountOccurenceOfValue(vals, "x");
            // Rounded up to whole bytes, so 14 bits need 2 registers. Unlike handlespecialbyte,
            // this count is based on the bits rather than on Size.
            int totalRegister = (int)Math.Ceiling(((float)bitcount / (float)8));
            return totalRegister;
        }

        public int reverseSpecialbitpos(byte[] data)
        {
            int val = 0;
            string stringreverse = "";

            // Only two- or three-byte inputs give bits. Any other length leaves the string empty,
            // and the first non-"x" entry then throws when indexed.
            if (data.Length == 2)
                stringreverse = ConvertToBinary(data);
            else if (data.Length == 3)
                stringreverse = ConvertToBinary24(data);

            char[] ch = stringreverse.ToCharArray();
            int bindec = 0;
            List<string> vals = new List<string>();
            string[] FBitPoss = FBitPos.Split('@');
            int start_register = 0;
            int.TryParse(FBitPoss[0], out start_register);
            string[] parsevalues = FBitPoss[1].Split(':');

            int register_number_read = start_register;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                int xval = FieldData.ConvertToInt(parsevalues[i]);
                if (xval != -100)
                {
                    vals.Add(parsevalues[i].ToString());
                }
            }
            int bitcount = vals.Count - CountOccurenceOfValue(vals, "x");
            for (int i = 0; i < parsevalues.Length; i++)
            {
                
                // vals is indexed by the same position as parsevalues, so every entry must be
                // non-blank for the positions to line up.
                if (vals.ElementAt(i) != "x")
                {

                    if (ch[i] == '1')
                    {
                        int power = Convert.ToInt16(vals.ElementAt(i));
                        // The character at position i sets the bit named by the entry's label; in
                        // "7:6:...", a '1' in the first position sets bit 7.
                        bindec |= (int)Math.Pow(2, power);
                    }
                }
            }
            return bindec;
        }
        public byte[] handlespecialbitpos(byte[] data, byte[] memorymap)
        {
            int bitcount = 0;
            List<string> vals = new List<string>();
            string[] FBitPoss = FBitPos.Split('@');
            int start_register = 0;
            int.TryParse(FBitPoss[0], out start_register);
            string[] parsevalues = FBitPoss[1].Split(':');
            // Reverses the caller's memorymap in place before reading it.
            Array.Reverse(memorymap);
            string stringreverse = "";
            // Sixteen entries read two bytes of the map and any other count reads three.
            if (parsevalues.Length == 16)
                stringreverse = ConvertToBinary(memorymap);
            else
                stringreverse = ConvertToBinary24(memorymap);

            char[] ch = stringreverse.ToCharArray();
            string[] parsevalues2 = new string[parsevalues.Length];
            int[] parseval3 = new int[parsevalues.Length];
            int parsevalues3 = 0;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                parsevalues2[i] = "0";
                int.TryParse(ch[i].ToString(), out parsevalues3);
                // Each position starts with the memory-map bit, so entries that are not numbers
                // keep what the map already holds.
                parseval3[i] = parsevalues3;
            }

            int datavalue = 0;
            if (data.Length == 3)
            {
                string m = ConvertToBinary24(data);
                // Three bytes are read with data[2] most significant; otherwise two bytes are read
                // as a signed 16-bit value in machine order.
                datavalue = Convert.ToInt32(m,2);
            }
            else
            {
                datavalue = BitConverter.ToInt16(data, 0);
            }
            int counter = 0;
            int bit_value = 0;
            int register_number_read = start_register;
            for (int i = 0; i < parsevalues.Length; i++)
            {
                int xval = FieldData.ConvertToInt(parsevalues[i]);
                if (xval != -100)
                {
                    vals.Add(parsevalues[i].ToString());
                }
            }
            bitcount = vals.Count - CountOccurenceOfValue(vals, "x");

            int max = (int)Math.Pow(2, bitcount) - 1;
            int totalRegister = (int)Math.Ceiling(((float)bitcount / (float)8));
            int register_to_read = register_number_read + totalRegister - 1;
            // Bit n of datavalue goes to the entry labelled n. Entries that are not numbers, such
            // as "x", are skipped and keep the memory-map bit.
            for (int i = 0; i < parsevalues.Length; i++)
            {
                if (!int.TryParse(parsevalues[i], out counter))
                    continue;
                bit_value = (datavalue >> counter) & 1;
                parseval3[i] = bit_value;
                parsevalues2[i] = bit_value.ToString();
            }
            string jointBit = String.Join("", parsevalues2);

            if (Size <= 16)
            {
                // Built from parseval3, so "x" positions keep their memory-map bits. With FBitPos
                // "0@7:6:5:4:3:2:1:0:15:14:x:x:11:10:9:8", a memorymap of {0x00, 0x30} and zero
                // data, the result is 0x0030, returned as {0x00, 0x30} on a little-endian host.
                string s = String.Join("", new List<int>(parseval3).ConvertAll(i => i.ToString()).ToArray());
                int bindec = Convert.ToInt32(s, 2);
                int maximum_byte = Convert.ToInt32(jointBit, 2);
                string ab = jointBit.Substring(0, jointBit.Length / 2);
                string ab1 = jointBit.Substring(jointBit.Length / 2, jointBit.Length / 2);
                byte dd = (byte)Convert.ToInt32(ab, 2);
                byte aa1 = (byte)Convert.ToInt32(ab1, 2);

                byte[] basex = BitConverter.GetBytes((ushort)bindec);

                // Reversed so the high byte comes first on a little-endian host.
                Array.Reverse(basex);
                return basex;
            }
            else if (Size> 16)
            {
                string fullbits = "";
                string msb = "";
                string lsb = "";
                // totalRegister here comes from the bit count; the groups are built from jointBit,
                // where "x" positions read as 0 rather than as memory-map bits.
                for (int i = 0; i < parsevalues.Length / totalRegister; i++)
                {
                    fullbits += jointBit.ElementAt(i).ToString();

                }
                for (int i = parsevalues.Length / totalRegister; i < (parsevalues.Length / totalRegister) + 8; i++)
                {
                    msb += jointBit.ElementAt(i).ToString();
                }
                for (int i = (parsevalues.Length / totalRegister) + 8; i < parsevalues.Length; i++)
                {
                    lsb += jointBit.ElementAt(i).ToString();
                }
                //Takes the first group of bits.
                byte bin = (byte)Convert.ToInt32(fullbits, 2);

                //Takes the next 8 bits.
                byte bin1 = (byte)Convert.ToInt32(msb, 2);

                //Takes the remaining bits.
                byte bin2 = (byte)Convert.ToInt32(lsb, 2);
                byte[] bin3 = { bin, bin1, bin2 };
                return bin3;
            }

            // Reached only if Size is neither at most 16 nor above 16, which an int cannot be, so
            // in practice it is never reached.
            return new byte[1];
        }
        private static int CountOccurenceOfValue(List<string> list, string valueToFind)
        {
            // Exact, case-sensitive matching; "X" is not counted as "x".
            return list.Where(temp => temp.Equals(valueToFind)).Count();
        }

        /// <summary>
        /// −100 marks blank text. Other non-numeric text such as "x" gives 0, as the failed parse
        /// leaves 0. A literal "-100" entry cannot be told apart from blank and is dropped as well.
        /// </summary>
        public static int ConvertToInt(string stringValue)
        {
            int val = -100;
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                if (int.TryParse(stringValue, out val))
                    return val;
            }
            return val;
        }

    }
    #endregion
}
