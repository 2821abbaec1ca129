/*
 * Keeps the state of one sensor register for a data-bound view: its address, access mode, power-on
 * reset value, the value in 8, 16, 24 and 32-bit forms, and a collection of FieldData bit fields.
 * SetRegisterValue spreads raw read bytes over the width properties and, for FIELD registers,
 * pushes them into the fields through setFieldValues. Once SetChangedHandlers has subscribed to
 * the fields, each FieldDataChanged rebuilds the register bytes from the fields through
 * getFieldValue and re-evaluates the edit state. ReadRegisterValue hands out the bytes to write,
 * and SetFieldInfo pads imported field lists with EMPTY fields first. Setters raise
 * NotifyPropertyChanged; FieldValues and IsActive do so only on a real change.
 */
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using static EvKit.SensorInfrastructure.Values.Enums;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EvKit.SensorInfrastructure.Models
{
    public class SensorParameter : Base
    {
        /// <summary>
        /// Holds the ReadValue seen by the previous field while getFieldValue assembles an 8-bit
        /// register; that method resets it to 0 before returning.
        /// </summary>
        private byte previousReadValue8;
        private bool _enableWrite;
        private bool _enableWriteButton;
        private bool _isConnected;
        private uint _registerAddress;
        private bool _modeRW;
        private byte _powerOnReset;
        private bool _isPowerOnResetValueAvailable;
        private byte _currentValue;
        private int _value16;
        private byte _editedValue;
        private byte _readValue;
        private byte[] _bit16Value;
        private RegisterValueState _registerValueState;
        private RegisterState _registerState;
        private BitSize _sensorValueSize;
        private RegisterValueType _sensorStyleType;
        private ObservableCollection<FieldData> _fieldValues;
        /// <summary>
        /// State last given to SetRegisterState; checkIfEdited falls back to it whenever no field
        /// reports IsChanged.
        /// </summary>
        private RegisterValueState _storedState;
        private bool _isActive;
        private Endian _endian;
        private Endian _registerAddressEndian;
        private BitSize _registerBitSize;
        private string _bitPos;
        private byte[] _bit24;
        /// <summary>
        /// Set by SetRegisterValue to the whole incoming array, whatever its length, so it is not
        /// limited to two bytes.
        /// </summary>
        private byte[] _readValue16;
        /// <summary>
        /// Set only when SetRegisterValue receives exactly four bytes, so it stays null until such
        /// a read.
        /// </summary>
        private byte[] _readValue32;
        private string _valueType;
        private byte[] _readValue24;
        private byte[] _bit32;
        private byte[] _currentValue32;
        private RegisterValueStyle _mainStyle;
        private int _size;
        private int _registerAddressSize;

        /// <summary>
        /// Constructor
        /// </summary>
        public SensorParameter()
        {
            // A new register starts in the power-on-reset value and register states.
            RegisterValueState = RegisterValueState.POR_VALUE;
            RegisterState = RegisterState.POR_STATE;
            // Set before CurrentValue32 below, because that setter runs checkIfEdited, which
            // copies _storedState into RegisterValueState when no field is changed.
            _storedState = RegisterValueState.POR_VALUE;

            // Preallocated so the 24 and 32-bit paths of setFieldValues and getFieldValue have
            // arrays before the first read; Bit16Value and ReadValue16 stay null until
            // SetRegisterValue runs.
            Bit24 = new byte[3];
            Bit32 = new byte[4];
            CurrentValue32 = new byte[4];
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SensorParameter()
        {
            // Tests the backing field rather than FieldValues, because the getter would create an
            // empty collection just to unsubscribe nothing.
            if (_fieldValues != null)
            {
                // remove registered eventhandlers
                RemoveEventhandlers();
            }
        }

        /// <summary>
        /// Helper to register eventhandlers dynamically at runtime
        /// </summary>
        public void SetChangedHandlers()
        {
            // Subscribes only the fields present now, so it must run after FieldValues is filled
            // (and after SetFieldInfo adds reserved fields). Calling it twice attaches the handler
            // twice to each field.
            foreach (FieldData FD in FieldValues)
            {
                FD.FieldDataChanged += new EventHandler(fv_FieldDataChanged);
            }
        }

        /// <summary>
        /// Runs for every field change: the edit state is evaluated first, then the register bytes
        /// are rebuilt from all fields for the current width.
        /// </summary>
        private void fv_FieldDataChanged(object sender, EventArgs e)
        {
            checkIfEdited();

            if (SensorValueSize == BitSize.BIT_16) Bit16Value = getFieldValue();
            else if (SensorValueSize == BitSize.BIT_24) Bit24 = getFieldValue();
            else if (SensorValueSize == BitSize.BIT_32)
            {
                Bit32 = getFieldValue();
                // Bit32 and CurrentValue32 now point to the same array; the CurrentValue32 setter
                // runs checkIfEdited a second time.
                CurrentValue32 = Bit32;
            }
            else
            {
                // For 8-bit and other widths only the first byte is kept; an empty result yields
                // 0. EditedValue does not change RegisterValueState.
                EditedValue = getFieldValue().FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets the current register value
        /// </summary>
        /// <param name="data"></param>
        public void SetRegisterValue(byte[] data)
        {
            // A null array throws inside the calls below and is only logged, leaving whichever
            // properties were already set.
            try
            {
                // Empty input gives 0 here, because FirstOrDefault returns the byte default.
                ReadValue = data.FirstOrDefault();
                // ReadValue was set just before, so the CurrentValue setter sees the two equal and
                // does not switch to EDIT; it also copies the byte into EditedValue.
                CurrentValue = data.FirstOrDefault();
                // The array is stored by reference, not copied; the setter also runs
                // checkIfEdited.
                CurrentValue32 = data;
                // Length decides which wide property is filled: 3 bytes go to Bit24, 4 bytes to
                // Bit32 and ReadValue32, which then share one array; other lengths leave both
                // untouched.
                if (data.Length == 3)
                {
                    Bit24 = data;
                }
                else if (data.Length == 4)
                {
                    Bit32 = data;
                    ReadValue32 = Bit32;
                }

                // ReadValue16 is set before Bit16Value, so the Bit16Value setter compares against
                // this same array and does not mark the register as edited.
                ReadValue16 = data;
                if (SensorValueSize == BitSize.BIT_16)
                {
                    Bit16Value = data;

                    if (Endian == Endian.BIG_ENDIAN)
                    {
                        // Reverses the caller's array in place, e.g. {0x12, 0x34} becomes {0x34,
                        // 0x12}. ReadValue16, CurrentValue32 and Bit16Value hold this same array,
                        // so all of them see the reversed order.
                        Array.Reverse(data);
                        Bit16Value = data;
                    }                        
                }

                // Compute Fieldvalues if available
                if (SensorStyleType == RegisterValueType.FIELD)
                {
                    // Runs after every width property is set, because setFieldValues reads
                    // Bit16Value, Bit24, Bit32, ReadValue16 and ReadValue32.
                    setFieldValues();
                }
                
                // enable or disable the controll for more security. ModeRW = false will disable the process write button
                EnableWrite = ModeRW;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::SetRegisterValue", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Returns the current register value
        /// </summary>
        /// <returns></returns>
        public byte[] ReadRegisterValue()
        {
            // Non-field styles return the single stored byte; FIELD rebuilds the bytes from the
            // fields; UNKNOWN and any other value fall through to a single zero byte.
            switch (SensorStyleType)
            {
                case RegisterValueType.UNKNOWN:
                    break;

                case RegisterValueType.BIN:
                case RegisterValueType.HEX:
                case RegisterValueType.INT:
                case RegisterValueType.UINT:
                    // Only _currentValue is returned, which SetRegisterValue fills with the first
                    // byte of the last read, even for wider registers.
                    return new byte[] { _currentValue }; // no field
                    
                case RegisterValueType.FIELD:
                    return getFieldValue();
                    
                default:
                    // no valid type
                    LogHelper.Instance.PrintToAppErrorLog("SensorParameter::ReadRegisterValue > DEFAULT!!", LogMsgType.DEBUG);
                    break;
            }

            return new byte[] { 0 };
        }
        
        /// <summary>
        /// Future implement for a better user experience
        /// Sets the Fieldsizes, used in the file import and JSON import
        /// </summary>
        public void SetFieldInfo()
        {
            try
            {
                // With no fields nothing is padded or sized, and only EnableWrite is refreshed.
                if (FieldValues.Any())
                {
                    // Reserved fields are added first so both the full size and FieldValuesCount
                    // below include them.
                    addReservedFields();
                    var fullsize = getFullSize(SensorValueSize);
                    foreach (FieldData FD in FieldValues)
                    {
                        // Each field gets the register width from getFullSize, the total field
                        // count including reserved ones, and its own size.
                        FD.FieldInfo = new Tuple<int, int, int>(fullsize, FieldValuesCount, FD.Size);
                    }
                    // Pushes the current register value into the now complete field list.
                    setFieldValues();
                }
                // enable or disable the controll for more security. ModeRW = false will disable the process write button
                EnableWrite = ModeRW;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::SetFieldInfo", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Store the current register state for better controlling of read even=nt (read the register only when it was changed in GUI to avoid trigger event loop)
        /// </summary>
        /// <param name="state"></param>
        public void SetRegisterState(RegisterValueState state)
        {
            // Both the visible state and the fallback used by checkIfEdited are set, so clearing
            // all field edits returns to this state.
            RegisterValueState = state;
            _storedState = state;
        }
            
        /// <summary>
        /// Compares the incoming value with the current value
        /// </summary>
        /// <param name="newVal">new incoming register value</param>
        /// <returns>true if changed</returns>
        public bool CheckIfValueChanged(byte[] newVal)
        {
            bool changed = false;
            // Works on a copy so the byte swap below does not alter the caller's array.
            byte[] pValue = (byte[])newVal.Clone();
            if (SensorValueSize == BitSize.BIT_8)
            {
                // For 8-bit registers only the first byte counts; an empty array makes First throw
                // InvalidOperationException, which is not caught here.
                changed = !CurrentValue.Equals(pValue.First()) ? true : false;
            }
            else
            {
                // Every width other than BIT_8 is compared as a 16-bit value; for little-endian
                // registers the copy is swapped before the comparison.
                if (Endian == Endian.LITTLE_ENDIAN)
                    ConversionHelper.Swap16(ref pValue);

                // Returns true when the arrays differ; ConversionHelper does the comparison.
                changed = !ConversionHelper.byteArrayCompare(Bit16Value, pValue);
            }

            return changed;
        }

        /// <summary>
        /// Flag if the taget register is writeable
        /// </summary>
        public bool EnableWrite
        {
            get
            {
                return _enableWrite;
            }

            set
            {
                // SetRegisterValue and SetFieldInfo copy ModeRW into this property.
                _enableWrite = value;
                NotifyPropertyChanged("EnableWrite");
            }
        }

        /// <summary>
        /// Flag if the single btn is writeable
        /// </summary>
        public bool EnableWriteButton
        {
            get
            {
                return _enableWriteButton;
            }
            set
            {
                _enableWriteButton = value;
                NotifyPropertyChanged("EnableWriteButton");
            }
        }

        /// <summary>
        /// Connected flag
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// For the same of getting and set at the same time a property for form control
        /// </summary>
        public string WriteBtnColor
        {
            get
            {
                // Derived from _enableWrite alone; EnableWrite raises no notification for
                // WriteBtnColor, so bound controls see a new colour only when they read the
                // property again.
                return _enableWrite ? "#FFB7F1B7" : "#FFF33434";
            }
        }

        /// <summary>
        /// Stores the Register Address
        /// </summary>
        public uint RegisterAddress
        {
            get
            {
                return _registerAddress;
            }
            set
            {
                _registerAddress = value;
                NotifyPropertyChanged("RegisterAddress");
            }
        }

        /// <summary>
        /// Writeable or readonly
        /// </summary>
        public bool ModeRW
        {
            get
            {
                return _modeRW;
            }
            set
            {
                _modeRW = value;
                NotifyPropertyChanged("ModeRW");
            }
        }

        /// <summary>
        /// Stores the power on reset value if available
        /// </summary>
        public byte PowerOnResetValue
        {
            get
            {
                return _powerOnReset;
            }
            set
            {
                _powerOnReset = value;
                // A reset value of 0 counts as not available: 0x00 gives false, 0x05 gives true.
                IsPowerOnResetValueAvailable = _powerOnReset == 0 ? false : true;
                NotifyPropertyChanged("PowerOnResetValue");
            }
        }

        /// <summary>
        /// Type P flag
        /// </summary>
        public bool IsPowerOnResetValueAvailable
        {
            get
            {
                return _isPowerOnResetValueAvailable;
            }
            set
            {
                _isPowerOnResetValueAvailable = value;
                NotifyPropertyChanged("IsPowerOnResetValueAvailable");
            }
        }

        /// <summary>
        /// Stores the current value
        /// </summary>
        public byte CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                _currentValue = value;
                // Every new current byte also becomes EditedValue.
                EditedValue = value;
                // Only writable registers switch to EDIT, for example ReadValue 0x10 and a new
                // value 0x12; equal values leave the state as it was, so this setter never clears
                // an edit.
                if (!_currentValue.Equals(_readValue) && ModeRW) RegisterValueState = RegisterValueState.EDIT;
                NotifyPropertyChanged("CurrentValue");
            }
        }

        /// <summary>
        /// Stores the 16 Bit value
        /// </summary>
        public int Value16
        {
            get
            {
                return _value16;
            }
            set
            {
                _value16 = value;

                // These checks can only set EDIT; they never move the state back.
                if (!_currentValue.Equals(_readValue) && ModeRW) RegisterValueState = RegisterValueState.EDIT;

                if (!_currentValue.Equals(_value16) && ModeRW) RegisterValueState = RegisterValueState.EDIT;

                NotifyPropertyChanged("Value16");
            }
        }

        /// <summary>
        /// Stores an edited value or a field value
        /// </summary>
        public byte EditedValue
        {
            get
            {
                return _editedValue;
            }
            set
            {
                _editedValue = value;
                NotifyPropertyChanged("EditedValue");
            }
        }

        /// <summary>
        /// Stores the read value
        /// </summary>
        public byte ReadValue
        {
            get
            {
                return _readValue;
            }
            set
            {
                _readValue = value;
                NotifyPropertyChanged("ReadValue");
            }
        }

        /// <summary>
        /// Stores the 16 Bit value
        /// </summary>
        public byte[] Bit16Value
        {
            get
            {
                return _bit16Value;
            }
            set
            {
                _bit16Value = value;

                // compareByte treats two null arrays as equal and compares the rest byte by byte;
                // any difference from the last read marks the register as edited, and equality
                // leaves the state unchanged.
                if (!compareByte(_bit16Value, ReadValue16)) RegisterValueState = RegisterValueState.EDIT;

                NotifyPropertyChanged("Bit16Value");
            }
        }

        /// <summary>
        /// Stores the current register value state
        /// </summary>
        public RegisterValueState RegisterValueState
        {
            get
            {
                return _registerValueState;
            }
            set
            {
                _registerValueState = value;
                NotifyPropertyChanged("RegisterValueState");
            }
        }

        /// <summary>
        /// Stores the Register active state
        /// POR or USER
        /// </summary>
        public RegisterState RegisterState
        {
            get
            {
                return _registerState;
            }
            set
            {
                _registerState = value;
                NotifyPropertyChanged("RegisterState");
            }
        }

        /// <summary>
        /// Stores the 8 / 16 Bit Size flag
        /// </summary>
        public BitSize SensorValueSize
        {
            get
            {
                return _sensorValueSize;
            }

            set
            {
                _sensorValueSize = value;
                NotifyPropertyChanged("SensorValueSize");
            }
        }

        /// <summary>
        /// Stores the sensor value type (unsigned int, float, hex, etc.)
        /// </summary>
        public string ValueType
        {
            get
            {
                return _valueType;
            }

            set
            {
                _valueType = value;
                NotifyPropertyChanged("ValueType");
            }
        }

        /// <summary>
        /// Stores the Main Style of the register (Int/Hex/Bin)
        /// </summary>
        public RegisterValueStyle MainStyle
        {
            get
            {
                return _mainStyle;
            }
            set
            {
                _mainStyle = value;
                NotifyPropertyChanged("MainStyle");
            }
        }

        /// <summary>
        /// Stores the Register Value Type
        /// </summary>
        public RegisterValueType SensorStyleType
        {
            get
            {
                return _sensorStyleType;
            }
            set
            {
                _sensorStyleType = value;
                NotifyPropertyChanged("SensorStyleType");
                // A second notification is raised so a binding to SensorStyleTypeString refreshes
                // along with the type.
                NotifyPropertyChanged("SensorStyleTypeString");
            }
        }

        /// <summary>
        /// Stores the FieldData if exists, or initializes a empty observablecollection if not exists
        /// </summary>
        public ObservableCollection<FieldData> FieldValues
        {
            get
            {
                // Created lazily, so the getter never returns null and loops over FieldValues in
                // this class need no null check.
                if (_fieldValues == null)
                {
                    _fieldValues = new ObservableCollection<FieldData>();
                }
                return _fieldValues;
            }
            set
            {
                // Compared by reference: assigning the same collection raises nothing. A newly
                // assigned collection is not subscribed until SetChangedHandlers runs again.
                if (_fieldValues != value)
                {
                    _fieldValues = value;
                    NotifyPropertyChanged("FieldValues");
                }
            }
        }

        /// <summary>
        /// Flag for the CSV export
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Notifies only on an actual change of the flag.
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Property for endianness designation
        /// </summary>
        public Endian Endian
        {
            get
            {
                return _endian;
            }
            set
            {
                _endian = value;
                NotifyPropertyChanged("Endian");
            }
        }

        /// <summary>
        /// Property for register address endianness designation
        /// </summary>
        public Endian RegisterAddressEndian
        {
            get
            {
                return _registerAddressEndian;
            }
            set
            {
                _registerAddressEndian = value;
                NotifyPropertyChanged("RegisterAddressEndian");
            }
        }

        /// <summary>
        /// Property for defining the size of a register address
        /// </summary>
        public BitSize RegisterAddressBitSize
        {
            get
            {
                return _registerBitSize;
            }
            set
            {
                _registerBitSize = value;
                NotifyPropertyChanged("RegisterBitSize");
            }
        }

        /// <summary>
        /// used for CSV export
        /// </summary>
        public string BitPos
        {
            get
            {
                return _bitPos;
            }
            set
            {
                _bitPos = value;
                NotifyPropertyChanged("BitPos");
            }
        }

        /// <summary>
        /// remove registered eventhandlers
        /// </summary>
        private void RemoveEventhandlers()
        {
            // Removing a handler that was never added is a no-op for .NET events, so this also
            // works for fields added after SetChangedHandlers.
            foreach (FieldData FD in FieldValues)
            {
                FD.FieldDataChanged -= fv_FieldDataChanged;
            }
        }

        /// <summary>
        /// Helper for Detail view
        /// </summary>
        public bool NoFieldValues
        {
            // True only when the collection exists and is empty; a backing field that was never
            // created reports false.
            get { return _fieldValues == null || _fieldValues.Count > 0 ? false : true; }
        }

        /// <summary>
        /// Helper for Detail view
        /// </summary>
        public int FieldValuesCount
        {
            // Goes through the FieldValues getter, so it creates the collection if needed and
            // returns 0 for an empty one.
            get { return FieldValues.Any() ? FieldValues.Count() : 0; }
        }

        /// <summary>
        /// Store the register Address Size
        /// </summary>
        public int RegisterAddressSize
        {
            get
            {
                return _registerAddressSize;
            }
            set
            {
                _registerAddressSize = value;
                NotifyPropertyChanged("RegisterAddressSize");
            }
        }

        /// <summary>
        /// Calcs the high value of all bits
        /// </summary>
        private int getFullSize(BitSize SensorValueSize)
        {
            // The parameter hides the property of the same name, so the width passed in is the one
            // used.
            try
            {
                // The baseline width is 8 bits unless the size is BIT_24 or BIT_16; BIT_32 keeps
                // the 8-bit baseline here.
                var posSize = 8;
                if (SensorValueSize == BitSize.BIT_24)
                {
                    posSize = 24;
                }
                else if (SensorValueSize == BitSize.BIT_16)
                {
                    posSize = 16;
                }

                if (FieldValues.Any())
                {
                    int fullsize = 0;
                    foreach(var FD in FieldValues)
                    {
                        fullsize += FD.Size;
                    }

                    // The larger of the baseline and the sum of field sizes wins: fields of 3 and
                    // 4 bits in an 8-bit register give 8, fields totalling 12 bits give 12.
                    return fullsize < posSize ? posSize : fullsize;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::getFullSize", ex, LogMsgType.ERROR);
            }
            // Also the result when there are no fields or an exception was logged.
            return 8;
        }

        /// <summary>
        /// Check if the register is devided by bitposs >> 
        /// example: addr 7h bit 7.6 start position >> DCYCLE_SEL = 11b >>REGISTERSTATE = 12h;
        ///           addr 7h bit 5   start position >> SYNC_VIDEOIN = 0b  >>REGISTERSTATE = 12h;
        ///           addr 7h bit 4   start position >> BURSTLBF_SEL = 0b  >>REGISTERSTATE = 12h;
        ///           addr 7h bit 1   start position >> SYNC_MODE = 10b    >>REGISTERSTATE = 12h;
        /// </summary>
        /// <returns>return true if the register at least  one specialpos exists</returns>
        public bool getSpecialBitposBool()
        {
            foreach(var FV in FieldValues)
            {
                // Null and empty strings both count as having no special bit position; the first
                // field with one ends the search.
                if (FV.FBitPos != null && FV.FBitPos != "") return true;
            }
            return false;
        }

        /// <summary>
        /// Helper to set the registervalue to the Fieldvalue or Editable value
        /// </summary>
        private void setFieldValues()
        {
            try
            {
                // the local style isfloat is true only
                // when device is the datavalue is 32 and if
                // the datavalue is not a float the globalstyle is hex or bin and the ieee == true ( type fs)
                if (MainStyle == RegisterValueStyle.FLOAT)
                {
                    if (SensorValueSize == BitSize.BIT_32)
                    {
                        byte[] val = new byte[4];
                        // The new array is dropped at once; val refers to ReadValue32, which is
                        // null unless the last read had exactly four bytes.
                        val = ReadValue32;
                        
                        try
                        {
                            foreach (FieldData FD in FieldValues)
                            {
                                FD.setValue32Float(val); // >> FieldData please
                                // Values pushed from a read are marked unchanged so checkIfEdited
                                // does not treat them as user edits.
                                FD.IsChanged = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.PrintToAppErrorLog("SensorParameter::setFieldValuesFloat32", ex, LogMsgType.ERROR);
                        }
                    }

                    else if (SensorValueSize == BitSize.BIT_16)
                    {
                        byte[] val = new byte[2];
                        // Passes the Bit16Value array itself, possibly byte-reversed by
                        // SetRegisterValue for big-endian registers.
                        val = Bit16Value;
                        
                        foreach (FieldData FD in FieldValues)
                        {
                            FD.SetValue16(val); // >> FieldData please
                            FD.IsChanged = false;
                        }
                    }
                    else
                    {
                        // Other widths give each field the single current byte.
                        foreach (FieldData FD in FieldValues)
                        {
                            FD.SetValue(_currentValue); // >> FieldData please
                            FD.IsChanged = false;
                        }
                    }
                }
                else if (SensorValueSize == BitSize.BIT_16)
                {
                    byte[] val = new byte[2];
                    
                    // Same as the float 16-bit case: each field receives the shared Bit16Value
                    // array.
                    val = Bit16Value;
                    foreach (FieldData FD in FieldValues)
                    {
                        FD.SetValue16(val); // >> FieldData please
                        FD.IsChanged = false;
                    }
                }
                else if (SensorValueSize == BitSize.BIT_24)
                {
                    byte[] val = new byte[3];
                    
                    // 24-bit fields read from Bit24, which holds either the preallocated zero
                    // array or the last 3-byte read.
                    val = Bit24;
                    foreach (FieldData FD in FieldValues)
                    {
                        FD.SetValueBig(val); // >> FieldData please
                        FD.IsChanged = false;
                    }
                }

                else if (SensorValueSize == BitSize.BIT_32)
                {
                    byte[] val = new byte[4];
                    // Non-float 32-bit fields read Bit32, while the FLOAT branch reads
                    // ReadValue32; after a 4-byte read both point to the same array.
                    val = Bit32;

                    try
                    {
                        foreach (FieldData FD in FieldValues)
                        {
                            FD.setValue32(val); // >> FieldData please
                            FD.IsChanged = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("SensorParameter::setFieldValues", ex, LogMsgType.ERROR);
                    }
                }
                else
                {
                    byte[] val = new byte[4];

                    // The fresh array is replaced by ReadValue16, the whole last read.
                    val = ReadValue16;
                    // Doc comes from Base; a register with that exact text and exactly one field
                    // adopts the field's description.
                    if (Doc.Equals("Description missing."))
                    {
                        if (FieldValues.Count == 1)
                        {
                            Doc = FieldValues.ElementAt(0).Doc;
                        }
                    }

                    foreach (FieldData FD in FieldValues)
                    {
                        // Fields with a special bit position receive a multi-byte value: Bit24
                        // when the field is wider than 16 bits, otherwise ReadValue16.
                        if (FD.FBitPos != null && FD.FBitPos != "")
                        {
                            if (FD.Size > 16)
                            {
                                FD.SetSpecialValue(Bit24);
                                FD.IsChanged = false;
                            }
                            else {
                                FD.SetSpecialValue(ReadValue16);
                                FD.IsChanged = false;
                            }
                        }
                        else {
                            // Ordinary fields get the single current byte.
                            FD.SetValue(_currentValue); // >> FieldData please
                            FD.IsChanged = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::setFieldValues", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Store the register value size (8/16/24)
        /// </summary>
        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                NotifyPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Returns byte[] to read from the sensor
        /// </summary>
        /// <param name="memorymap"></param>
        /// <returns>byte[]</returns>
        public byte[] getSpecialByte(byte[] memorymap)
        {
            // The buffer is sized by the last non-EMPTY field, but each such field below replaces
            // it with its own result, so the last non-EMPTY field's result is returned.
            byte[] readValue = new byte[gethowManyRegisterToRead()];
            // Receives the low three bytes of a field value when the memory map is three bytes
            // long.
            byte[] compressedValue = new byte[3];
               
            // A null memory map returns null rather than an empty array.
            if (memorymap != null)
            {
                try
                {
                    foreach (FieldData FD in FieldValues)
                    {
                        // BitConverter uses machine byte order; on a little-endian machine Value16
                        // 0x1234 gives {0x34, 0x12, 0x00, 0x00}, and the copy below keeps {0x34,
                        // 0x12, 0x00}.
                        byte[] v = BitConverter.GetBytes((uint)FD.Value16);

                        if (FD.FieldControlType != SensorControlType.EMPTY)
                        {
                            if (memorymap.Length == 3)
                            {
                                Array.Copy(v, compressedValue, 3);
                                readValue = FD.handlespecialbitpos(compressedValue, memorymap);
                            }
                            else {

                                // Other memory map lengths get the value as two bytes from a
                                // ushort cast.
                                readValue = FD.handlespecialbitpos(BitConverter.GetBytes((ushort) FD.Value16), memorymap);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SensorParameter::getSpecialByte", ex, LogMsgType.ERROR);
                }

                // If no field is non-EMPTY, or an exception was logged, this is the zero-filled
                // buffer or the last result produced.
                return readValue;
            }
            else
                return null;
        }

        /// <summary>
        /// Helper for specialpos
        /// </summary>
        /// <returns></returns>
        public int getAddressToRead()
        {
            int readaddress = 0;
            // The last non-EMPTY field decides the address; with none, 0 is returned.
            foreach (FieldData FD in FieldValues)
            {
                if (FD.FieldControlType != SensorControlType.EMPTY) readaddress = FD.returnfirstRegisterToRead();
            }
            return readaddress;
        }

        /// <summary>
        /// Helper for specialbits
        /// </summary>
        /// <returns></returns>
        public int gethowManyRegisterToRead()
        {
            int howmany = 0;

            foreach (FieldData FD in FieldValues)
            {
                // As with the address, the last non-EMPTY field decides; with none the count is 0,
                // which makes getSpecialByte start from an empty buffer.
                if (FD.FieldControlType != SensorControlType.EMPTY) howmany = FD.returnhowmanyregistertoread();
            }
            return howmany;
        }

        /// <summary>
        /// Returns a byte array to write into the sensor
        /// </summary>
        /// <returns>byte[]</returns>
        private byte[] getFieldValue()
        {
            try
            {
                var oldByte = _currentValue;
                byte[] returnValueBit24 = new byte[3];
                byte[] newvalue8 = new byte[4];
                byte[] newvalue = new byte[2];

                // Without fields the result is a single zero byte from the end of the method.
                if (FieldValues.Any())
                {
                    byte[] buffer_old_ieee754 = new byte[2];
                    byte[] buffer_new_ieee754 = new byte[2];
                    byte[] returnValue16 = new byte[2];

                    // Only the FLOAT 32-bit case is handled here; FLOAT with any other width falls
                    // through to the width branches below.
                    if (MainStyle == RegisterValueStyle.FLOAT)
                    {
                        if (SensorValueSize == BitSize.BIT_32)
                        {
                            // helper
                            byte[] hex = new byte[4];
                            byte[] newvalue32 = new byte[4];

                            // ieee754
                            int oldEightFloat = 0;      // Fields <= 8
                            byte[] oldThirtyTwoFloat = new byte[4];
                            var oldTwoFloat = 0;        // Fields > 8

                            int newEightFloat = 0;      // helper
                            byte[] newThirtyTwoFloat = new byte[4];
                            byte[] bufferThirtyTwoFloat = new byte[4];
                            var newTwoFloat = 0;

                            // Each non-EMPTY field yields a four-byte pattern that is ORed with
                            // the running buffer and the previous field's pattern, so the register
                            // is built up field by field.
                            foreach (FieldData FD in FieldValues)
                            {
                                if (FD.FieldControlType != SensorControlType.EMPTY)
                                {
                                    if (FD.Size > 8)        // all Fields with size > 8
                                    {
                                        newThirtyTwoFloat = FD.getValueBit32Float();
                                    }
                                    else {                  // all Fields with size <= 8

                                        newThirtyTwoFloat = FD.get32BytesFloat(FD.CurrentValue, CurrentValue32);
                                        oldEightFloat = FD.get32BytesFloatsmall(FD.CurrentValue, CurrentValue32);
                                    }

                                    // All three arrays must have at least four bytes; newvalue32
                                    // only supplies the loop length.
                                    for (int i = 0; i < newvalue32.Length; i++)
                                    {
                                        hex[i] = (Byte)(bufferThirtyTwoFloat[i] | newThirtyTwoFloat[i] | oldThirtyTwoFloat[i]);
                                    }

                                    // Combines the integer results of the small fields seen so
                                    // far; newTwoFloat appears twice, which has no extra effect
                                    // for OR.
                                    newEightFloat = newTwoFloat | oldEightFloat | newTwoFloat;

                                    oldThirtyTwoFloat = newThirtyTwoFloat;
                                    oldTwoFloat = oldEightFloat;

                                    // Only fields of 8 bits or fewer extend the running buffer;
                                    // wider fields take part only as the previous pattern for the
                                    // next field.
                                    if (FD.Size <= 8)
                                    {
                                        bufferThirtyTwoFloat = hex;
                                        newTwoFloat = newEightFloat;
                                    }

                                    // For a field under 8 bits the result is replaced by the four
                                    // bytes of the accumulated integer converted to float.
                                    if (FD.Size < 8)
                                    {
                                        hex = BitConverter.GetBytes((float)newEightFloat);
                                    }
                                    
                                }
                            }
                            // we have to override it because the type is wrong
                            return hex;
                        } // end BIT32 IEEHelper
                    }// end RegisterValueStyle.Float

                    // Builds two bytes by OR-ing each field's pattern with the running result and
                    // the previous pattern. If field A yields {0x30, 0x00} and field B yields
                    // {0x05, 0x00}, the result is {0x35, 0x00}.
                    if (SensorValueSize == BitSize.BIT_16)
                    {
                        // helper
                        newvalue8 = new byte[2];
                        
                        // EMPTY fields, such as the reserved ones from addReservedFields,
                        // contribute nothing.
                        foreach (FieldData FD in FieldValues)
                        {
                            if (FD.FieldControlType != SensorControlType.EMPTY)
                            {
                                if (FD.Size > 8)
                                {
                                    buffer_new_ieee754 = FD.getValueBit16();
                                }
                                else {
                                    buffer_new_ieee754 = FD.get16Byte(FD.CurrentValue, Bit16Value);
                                }

                                for (int i = 0; i < newvalue8.Length; i++)
                                {
                                    // returnValue16 may refer to newvalue8 itself, which still
                                    // works because each index is read before it is written.
                                    newvalue8[i] = (Byte)(returnValue16[i] | buffer_new_ieee754[i] | buffer_old_ieee754[i]);
                                }

                                buffer_old_ieee754 = buffer_new_ieee754;

                                // As in the float path, only fields of 8 bits or fewer extend the
                                // running result.
                                if (FD.Size <= 8)
                                {
                                    returnValue16 = newvalue8;
                                }
                            }   
                        }
                        return newvalue8;                      
                    }

                    if (SensorValueSize == BitSize.BIT_24)
                    {
                        // The first non-EMPTY field alone decides the 24-bit result; if every
                        // field is EMPTY, the method ends with a single zero byte.
                        foreach (FieldData FD in FieldValues)
                        {
                            if (FD.FieldControlType != SensorControlType.EMPTY)
                            {
                                if (SensorValueSize == BitSize.BIT_24)
                                {
                                    // The field must return at least four bytes; bytes 1 to 3 are
                                    // kept, e.g. {0xAA, 0x11, 0x22, 0x33} gives {0x11, 0x22,
                                    // 0x33}.
                                    newvalue8 = FD.getValueBitArray(); // >> FieldData please
                                    returnValueBit24[0] = newvalue8[1];
                                    returnValueBit24[1] = newvalue8[2];
                                    returnValueBit24[2] = newvalue8[3];
                                    return returnValueBit24;
                                }
                            }
                        }
                    }

                    else if (SensorValueSize == BitSize.BIT_32)
                    {
                        // helper
                        byte[] hex = new byte[4];
                        byte[] newvalue32 = new byte[4];

                        // ieee754
                        byte[] newThirtyTwo;
                        byte[] oldThirtyTwo = new byte[4];
                        byte[] bufferThirtyTwo = new byte[4];
                        
                        // Same OR accumulation as the 16-bit path, with four bytes per field.
                        foreach (FieldData FD in FieldValues)
                        {
                            if (FD.FieldControlType != SensorControlType.EMPTY)
                            {
                                if (FD.Size > 8)
                                {
                                    newThirtyTwo = FD.getValueBit32();
                                }
                                else
                                {
                                    newThirtyTwo = FD.get32Bytes(FD.CurrentValue, CurrentValue32);
                                }

                                for (int i = 0; i < newvalue32.Length; i++)
                                {
                                    hex[i] = (Byte)(bufferThirtyTwo[i] | newThirtyTwo[i] | oldThirtyTwo[i]);
                                }

                                oldThirtyTwo = newThirtyTwo;

                                // Wider fields do not extend the running buffer but still become
                                // the previous pattern for the next field.
                                if (FD.Size <= 8)
                                {
                                    bufferThirtyTwo = hex;
                                }
                            }
                        }
                        return hex;
                    }
                    else
                    {
                        // helper
                        byte[] oldValue = new byte[1];
                        byte[] newfieldvalue = new byte[1];
                        byte[] returnvalue = new byte[1];
                        byte pastValue = 0;
                             
                        // An edited register still in power-on state starts from a zero reference,
                        // so no stored bits are preserved, and it becomes active.
                        if (RegisterState == RegisterState.POR_STATE && RegisterValueState == RegisterValueState.EDIT)
                        {
                            // ReferenzValue is zero! 
                            ReadValue = 0;
                            RegisterState = RegisterState.ACTIVE;
                        }

                        // check
                        if (RegisterValueState != RegisterValueState.EDIT) RegisterState = RegisterState.ACTIVE;

                        // Fields are taken in collection order, because each ordinary field
                        // narrows ReadValue for the ones after it.
                        for(int i = 0; i < FieldValues.Count; i++)
                        {
                            var FD = FieldValues[i];
                            #region specialbit positions 
                            // A field with a special bit position replaces the whole result with
                            // its own bytes instead of being ORed in.
                            if (FD.FBitPos != "" && FD.FBitPos != null)
                            {
                                returnvalue = FD.getSpecialByte(FD.Value16, FD.CurrentValue);
                            }
                            #endregion

                            else if (FD.FieldControlType != SensorControlType.EMPTY)
                            {
                                newfieldvalue = FD.get8Byte(FD.CurrentValue, Bit16Value, ReadValue, oldValue);
                                
                                // Keeps the ReadValue bits outside this field's mask: ReadValue
                                // 0b1010_1100 with mask 0b0000_1100 gives 0b1010_0000.
                                pastValue = (byte)((ReadValue) & ~FD.Mask);

                                for (int j = 0; j < returnvalue.Length; j++)
                                {
                                    // Combines the field's new bits, the byte built so far, the
                                    // preserved bits and the ReadValue before the previous field
                                    // narrowed it.
                                    returnvalue[j] = (Byte)(newfieldvalue[j] | oldValue[j] | pastValue | previousReadValue8);
                                }

                                // The order matters: the unnarrowed ReadValue is saved before
                                // ReadValue is reduced to the preserved bits, so each later field
                                // masks an already narrowed value. ReadValue stays narrowed after
                                // the method returns and raises change notifications meanwhile.
                                previousReadValue8 = ReadValue;
                                oldValue[0] = returnvalue[0];
                                ReadValue = pastValue;
                            }
                        }
                        
                        buffer_old_ieee754[0] = 0;
                        // Reset so the next assembly does not OR in a value left from this one.
                        previousReadValue8 = 0;
                        return returnvalue;
                    }
                }
                return new byte[1];
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::getFieldValue", ex, LogMsgType.ERROR);
                // On any exception the stored single byte is returned, whatever the width.
                return new byte[] { _currentValue };
            }
        }

        /// <summary>
        /// Helper to evaluate a register state if edited or not
        /// </summary>
        private void checkIfEdited()
        {
            bool field_changed = false;

            // One changed field is enough for EDIT; with no fields, or none changed, the state
            // returns to the one last set by SetRegisterState.
            foreach (FieldData FD in FieldValues)
            {
                if (FD.IsChanged) field_changed = true;
            }

            RegisterValueState = field_changed ? RegisterValueState.EDIT : _storedState;
        }

        /// <summary>
        /// Helper to compare two bytes
        /// </summary>
        /// <param name="Bit16"></param>
        /// <param name="readValue"></param>
        /// <returns>true if ok</returns>
        private bool compareByte(byte[] Bit16, byte[] readValue)
        {
            // Two null arrays count as equal and one null array as different; otherwise length and
            // then each byte must match, e.g. {0x12, 0x34} and {0x12, 0x35} differ.
            if (Bit16 == null || readValue == null) return Bit16 == readValue;
            if (Bit16.Length != readValue.Length) return false;

            for (int i = 0; i < readValue.Length; i++)
                if (Bit16[i] != readValue[i]) return false;

            return true;
        }

        /// <summary>
        /// Stores the 24 Bit Value 
        /// </summary>
        public byte[] ReadValue24
        {
            get
            {
                return _readValue24;
            }
            set
            {
                _readValue24 = value;
                NotifyPropertyChanged("ReadValue24");
            }
        }

        /// <summary>
        /// Stores the 16 Bit Value 
        /// </summary>
        public byte[] ReadValue16
        {
            get
            {
                return _readValue16;
            }
            set
            {
                _readValue16 = value;
                NotifyPropertyChanged("ReadValue16");
            }
        }

        /// <summary>
        /// Stores the 32 Bit CurrentValue
        /// </summary>
        public byte[] CurrentValue32
        {
            get
            {
                return _currentValue32;
            }
            set
            {
                _currentValue32 = value;
                // Each assignment re-evaluates the edit state, including those from
                // SetRegisterValue, fv_FieldDataChanged and the constructor.
                checkIfEdited();
                NotifyPropertyChanged("CurrentValue32");
            }
        }

        /// <summary>
        /// Stores the read value
        /// </summary>
        public byte[] ReadValue32
        {
            get
            {
                return _readValue32;
            }
            set
            {
                _readValue32 = value;
                NotifyPropertyChanged("ReadValue32");
            }
        }

        /// <summary>
        /// Stores the 24 Bit Value
        /// </summary>
        public byte[] Bit24
        {
            get
            {
                return _bit24;
            }
            set
            {
                _bit24 = value;
                NotifyPropertyChanged("Bit24");
            }
        }

        /// <summary>
        /// Stores the 32 Bit Value
        /// </summary>
        public byte[] Bit32
        {
            get
            {
                return _bit32;
            }
            set
            {
                _bit32 = value;
                NotifyPropertyChanged("Bit32");
            }
        }
        #region privateheplers

        /// <summary>
        /// Feature: adds fields with empty size for better imkport of legacy fieldinformation
        /// </summary>
        private void addReservedFields()
        {
            // Walks the fields from the highest start bit downward, keeping fsize as the upper
            // limit of the bits not yet covered, and inserts an EMPTY field for every gap found.
            try
            {
                Dictionary<int, int> valuesToAdd = new Dictionary<int, int>();
                var fsize = 8;          // hole größe des registers. bsp. 16 bit im beispiel wir die startbitposition ausgelesen
                var lastpos = 8;        // das kleinste bit. hier herrscht signted int >> +111001
                var fullsize = 0;
                // BIT_8 and any other width keep the 8-bit default.
                if (SensorValueSize == BitSize.BIT_16) fsize = 16;
                else if (SensorValueSize == BitSize.BIT_24) fsize = 24;
                else if (SensorValueSize == BitSize.BIT_32) fsize = 32;

                // The full width is kept for the trailing check, because fsize is lowered on each
                // pass.
                lastpos = fsize;
                // The query is evaluated lazily; FieldValues is not changed inside the loop, since
                // the inserts come after it.
                var fv = FieldValues.OrderByDescending(a => a.BitStartPosition);
                int bitpositonsizecount = 0;
                for (int i = 0; i < fv.Count(); i ++)
                {
                    var item = fv.ElementAt(i);
                    fullsize += item.Size;                              // gesamtrückgabe größe = einzellenfeldgrößen addiert
                    var checkvalue = item.BitStartPosition + item.Size; // bsp. 3+2 = 5 (b0011 << 2 + 1 = b1101)
                    
                    // A field whose top equals or exceeds the limit leaves no gap and is counted
                    // in bitpositonsizecount.
                    if (checkvalue < fsize)                             // wenn > 5 -> lücke durch reservierten wert 
                    {
                        // The key is the insert position: each earlier field with a gap takes two
                        // slots (itself and its reserved field), each other earlier field one. For
                        // an 8-bit register with field A at bit 5, size 3, and field B at bit 0,
                        // size 4, A leaves no gap, and B gets key 2 - 1 = 1 and a gap of 5 - 4 = 1
                        // bit.
                        valuesToAdd.Add((i * 2) - bitpositonsizecount, fsize - checkvalue); // + das einzufügende feld
                        fullsize += fsize - checkvalue;               // die lücke wird hier aufgefüllt
                    } else bitpositonsizecount ++;

                    // The current field's start bit becomes the limit for the next lower field.
                    fsize = item.BitStartPosition;  // nun wird es für den nächsten durchlauf selbst aufgefüllt
                }

                if (valuesToAdd.Any())
                {
                    foreach (KeyValuePair<int, int> item in valuesToAdd)
                    {
                        // Reserved fields are inserted in ascending key order, and the keys
                        // already count the earlier inserts, e.g. keys 0 and 2 give reserved,
                        // field, reserved, field.
                        FieldValues.Insert(item.Key,
                                   new FieldData { Size = item.Value, Doc = "No value exists", FieldControlType = SensorControlType.EMPTY });
                    }
                }

                // wenn die gesamtsumme von allen feldern nicht die maximal größe entspricht, also das register nicht gefüllt werden kann (alle felder aufsummiert)
                // also müssen wir hier noch was auffüllen
                // bsp: reg0 > feld1 size 3 >> bitstartposition 5 ; feld2 size 4 >> bitstartposition 0
                // das sind 7 felder >> 8 bit - 7 = 1 >> fehlt ein feld -> wird hier eingefügt
                if (fullsize < lastpos) FieldValues.Add(new FieldData { Size = lastpos - fullsize, Doc = "No value exists", FieldControlType = SensorControlType.EMPTY });

                valuesToAdd.Clear();
                valuesToAdd = null;
            }
            catch (Exception ex)
            {
                // A failure is only logged; fields inserted before it stay in the collection.
                LogHelper.Instance.PrintToAppErrorLog("SensorParameter::addReservedFields", ex, LogMsgType.ERROR);
            }
            
        }

        #endregion
    }
}
