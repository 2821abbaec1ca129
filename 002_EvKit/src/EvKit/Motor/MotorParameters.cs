/*
 * Mirrors the fields of the selected BD61234 register set into an integer map keyed by
 * MotorParameter, and writes map values back into register bytes. Selecting such a register set
 * loads each matching field into ParameterMap, clamps the curve points and raises
 * DoCalculationEvent. It also attaches ParameterUpdated to those fields, so later field edits
 * reach the map the same way. In the other direction, SetRegisterValue splices one parameter's
 * bits into the register's current bytes and queues the update on the dispatcher. WriteToRegisters
 * passes a fixed list of parameters to RegisterAccess.WriteMaskedRegister.
 */
using EvKit.SensorInfrastructure;
using EvKit.SensorInfrastructure.Models;
using static EvKit.SensorInfrastructure.Values.Constants;
using static EvKit.SensorInfrastructure.Values.Enums;
using EvKit.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace EvKit.Motor
{
    /// <summary>
    /// Class to encapsulate the motor parameters.
    ///
    /// It is critical that when reading or writing these parameters,
    /// the register has to be made active anad all other registers be
    /// inactive.
    ///
    /// The ParameterMap holds the actual value of the field, which may
    /// have spanned multiple registers. The PWMControls class will
    /// take of the segregating the values to write to one or more registers.
    /// 16-bit registers are small endian. The 8-bit register map is built
    /// from the LSB to the MSB.
    /// </summary>
    internal class MotorParameters
    {
        /// <summary>
        /// Obtained from the SimpleIoc container in the constructor; its SelectedSensorRegister
        /// supplies the registers both for reading fields and for building register updates.
        /// </summary>
        private SensorViewModel _sensorViewModel;

        public Dictionary<MotorParameter, int> ParameterMap => _parameterMap;

        /// <summary>
        /// Starts with one entry set to 0 for every MotorParameter value; entries are only
        /// overwritten, never added or removed, so indexing by any member finds a key.
        /// </summary>
        private Dictionary<MotorParameter, int> _parameterMap = new Dictionary<MotorParameter, int>();

        /// <summary>
        /// Upper limit applied by ValidateAndNotifyParameterPropertyChanged, only to the curve
        /// point parameters.
        /// </summary>
        private readonly int _maxRegPointValue = 1024;

        /// <summary>
        /// Fields that currently carry the ParameterUpdated handler, kept so the handlers can be
        /// detached when another register set is selected.
        /// </summary>
        private List<FieldData> _subscribedfieldDatas = new List<FieldData>();

        /// <summary>
        /// Serialises the reloads triggered by SelectedSensorRegister changes; no other method
        /// takes this lock.
        /// </summary>
        private Object _lockObject = new Object();

        public MotorParameters()
        {
            // Seeding every enum member up front lets SetParameter and SetRegisterValue index the
            // map without checking for a missing key.
            foreach (MotorParameter entry in Enum.GetValues(typeof(MotorParameter)))
            {
                _parameterMap.Add(entry, 0);
            }

            _sensorViewModel = SimpleIoc.Default.GetInstance<SensorViewModel>();
            _sensorViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SensorViewModelChanged);
        }

        private void SensorViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only when the selection changes to a non-null register set whose name begins
            // with BD61234; other property changes and other devices leave the map untouched.
            if ((e.PropertyName == "SelectedSensorRegister") && (_sensorViewModel.SelectedSensorRegister != null) && _sensorViewModel.SelectedSensorRegister.Name.StartsWith("BD61234"))
            {
                lock (_lockObject)
                {
                    try
                    {
                        // ToList takes a snapshot of the register list for the loop.
                        var registers = _sensorViewModel.SelectedSensorRegister.Registers.ToList();
                        foreach (SensorParameter register in registers)
                        {
                            // Every field of every register is offered to SetParameter, which
                            // returns without change for fields that name no motor parameter.
                            register.FieldValues.ToList<FieldData>().ForEach(field => SetParameter(field));
                        }

                        // Clamping and DoCalculationEvent run once, after the whole set is loaded;
                        // the field handlers then move to the new set's fields.
                        ValidateAndNotifyParameterPropertyChanged();
                        SubscribeToSensorParameters();
                    }
                    catch (NullReferenceException)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Only subscribe to the motor parameters.
        /// </summary>
        private void SubscribeToSensorParameters()
        {
            var registers = _sensorViewModel.SelectedSensorRegister.Registers;

            var fieldDatas = registers.SelectMany(r => r.FieldValues);
            var eMotorParams = ((MotorParameter[])Enum.GetValues(typeof(MotorParameter))).ToList();

            try
            {
                // Handlers from the previous selection are detached first, so fields of an old set
                // stop updating the map and reselecting a set does not stack a second handler on a
                // field.
                _subscribedfieldDatas.ForEach(fd => fd.FieldDataChanged -= ParameterUpdated);
                _subscribedfieldDatas.Clear();

                // fieldNames is a lazy query, so the enum is mapped to names again for each field
                // tested; a field is subscribed when its name matches any parameter's name.
                var fieldNames = eMotorParams.Select(mp => EnumHelper.GetFieldName(mp));
                foreach (var fd in fieldDatas)
                {
                    if (fieldNames.Contains(fd.Name))
                    {
                        fd.FieldDataChanged += ParameterUpdated;
                        _subscribedfieldDatas.Add(fd);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs when a subscribed field raises FieldDataChanged; nothing is updated while
        /// PWMViewModel reports MouseMoveInvoking.
        /// </summary>
        private void ParameterUpdated(object sender, EventArgs e)
        {
            var pwmViewModel = SimpleIoc.Default.GetInstance<PWMViewModel>();
            var field = sender as FieldData;

            if (!pwmViewModel.MouseMoveInvoking)
            {
                // FieldValueIsTheSame returns null for a field that names no parameter, and null
                // == true is false, so such a field reaches SetParameter, which returns without
                // change. An unchanged value returns here and raises no DoCalculationEvent.
                if (FieldValueIsTheSame(field) == true)
                {
                    return;
                }

                SetParameter(field);

                // The clamp and DoCalculationEvent run only for fields whose name matches a
                // parameter.
                var fieldParameters = ((MotorParameter[])Enum.GetValues(typeof(MotorParameter))).ToList().
                    Where(entry => EnumHelper.GetFieldName(entry) == field.Name);
                if (fieldParameters.Any())
                {
                    ValidateAndNotifyParameterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Updates the motor parameters based on the register parameter values.
        /// </summary>
        /// <param name="field"></param>
        private void SetParameter(FieldData field)
        {
            // If several enum members share the field's name, only the first in enum order is
            // updated.
            var eMotorParams = ((MotorParameter[])Enum.GetValues(typeof(MotorParameter))).ToList();
            var fieldParameters = eMotorParams.Where(entry => EnumHelper.GetFieldName(entry) == field.Name);

            // Not one of our parameters, so nothing to do.
            if (fieldParameters.Count() == 0)
            {
                return;
            }

            if (field.FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                // A dropdown stores the selected item's Value converted to a 16-bit integer, not
                // the selected index; Convert.ToInt16 throws for a value outside the Int16 range.
                // Other control types store Value16.
                _parameterMap[fieldParameters.First()] = (int)Convert.ToInt16(field.ItemData[field.SelectedIndex].Value);
            }
            else
            {
                _parameterMap[fieldParameters.First()] = field.Value16;
            }
        }

        /// <summary>
        /// Checks if the field value and the parameter map value are the same.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool? FieldValueIsTheSame(FieldData field)
        {
            // Uses the same lookup and conversion as SetParameter, so true means SetParameter
            // would store the value already in the map.
            var eMotorParams = ((MotorParameter[])Enum.GetValues(typeof(MotorParameter))).ToList();
            var fieldParameters = eMotorParams.Where(entry => EnumHelper.GetFieldName(entry) == field.Name);

            // Not one of our parameters, so nothing to do.
            if (fieldParameters.Count() == 0)
            {
                // null separates a field that is not a motor parameter from a real comparison
                // result.
                return null;
            }
            else if (field.FieldControlType == SensorControlType.DROPDOWN_LIST)
            {
                return _parameterMap[fieldParameters.First()] == Convert.ToInt16(field.ItemData[field.SelectedIndex].Value);
            }
            else
            {
                return _parameterMap[fieldParameters.First()] == field.Value16;
            }
        }

        /// <summary>
        /// This should be done from the UI thread.
        /// </summary>
        /// <param name="motorParameter"></param>
        public void SetRegisterValue(MotorParameter motorParameter)
        {
            // Snapshot of the map; only the entry for motorParameter is read from it.
            Dictionary<MotorParameter, Int32> parameterMap = new Dictionary<MotorParameter, int>(_parameterMap);

            if (_sensorViewModel.SelectedSensorRegister == null)
            {
                return;
            }


            // The register is the first one whose address equals the address EnumHelper gives for
            // the parameter.
            SensorParameter register = _sensorViewModel.SelectedSensorRegister.Registers
                .Where(r => r.RegisterAddress == (byte)EnumHelper.GetRegisterAddress(motorParameter)).FirstOrDefault();

            // Set the value and update the register in the motor
            byte[] newValue = BitConverter.GetBytes(parameterMap[motorParameter]).ToArray();
            // position and size give the parameter's bit offset and bit count inside the register
            // value.
            uint position = EnumHelper.GetBitPosition(motorParameter);
            uint size = EnumHelper.GetBitSize(motorParameter);

            byte[] readValue = new byte[] { };
            if (register.SensorValueSize == BitSize.BIT_8)
            {
                // An 8-bit value is padded to two bytes so it can be decoded as a UInt16 below; a
                // 24-bit value is likewise padded to four bytes and decoded as a UInt32.
                readValue = new byte[] { register.ReadValue, 0 };
            }
            else if (register.SensorValueSize == BitSize.BIT_16)
            {
                readValue = register.Bit16Value;
            }
            else if (register.SensorValueSize == BitSize.BIT_24)
            {
                readValue = register.Bit24.Concat(new byte[] { 0 }).ToArray();
            }
            else if (register.SensorValueSize == BitSize.BIT_32)
            {
                readValue = register.Bit32;
            }

            uint lmask = 0xFFFFFFFF;
            // Builds a 32-bit mask with the field's bits cleared. For example, size 3 at position
            // 4 gives (2^3 - 1) << 4 = 0x0070, so imask = 0xFFFFFFFF - 0x0070 = 0xFFFFFF8F.
            uint imask = lmask - ((uint)(Math.Pow(2, size) - 1) << (int)position);

            uint lResult = 0;
            if (readValue.Length == 0)
            {
                lResult = 0;
            }
            else if (readValue.Length == 1 || readValue.Length == 2)
            {
                // Two-byte reads are decoded as UInt16 and four-byte reads as UInt32; an empty
                // read, from a size not listed above, leaves zero.
                lResult = BitConverter.ToUInt16(readValue, 0);
            }
            else if (readValue.Length == 3 || readValue.Length == 4)
            {
                lResult = BitConverter.ToUInt32(readValue, 0);
            }

            uint lReplace = 0;
            if (readValue.Length == 0)
            {
                lReplace = 0;
            }
            else if (readValue.Length == 1 || readValue.Length == 2)
            {
                // The new value is taken at the same width as the register's value, from the first
                // two or four bytes of newValue.
                lReplace = BitConverter.ToUInt16(newValue, 0);
            }
            else if (readValue.Length == 3 || readValue.Length == 4)
            {
                lReplace = BitConverter.ToUInt32(newValue, 0);
            }

            // Clears the field's bits, then ORs in the new value at its position. With position 4,
            // size 3, read value 0x1234 and new value 5: 0x1234 & 0xFFFFFF8F = 0x1204, then 0x1204
            // | (5 << 4) = 0x1254.
            lResult &= imask;
            lResult |= lReplace << (int)position;

            // Registers wider than 16 bits get four bytes; the others get two. The byte padded
            // onto an 8- or 24-bit read is dropped again before the write.
            var writeBytes = readValue.Length > 2 ? BitConverter.GetBytes(lResult) : BitConverter.GetBytes((UInt16)lResult);

            // An update is queued only when the first two bytes of the spliced value differ from
            // those read, so an unchanged value does not put the register into EDIT state.
            if (!BitConverter.ToUInt16(readValue, 0).Equals(BitConverter.ToUInt16(writeBytes, 0)))
            {
                if (register.SensorValueSize == BitSize.BIT_8 || register.SensorValueSize == BitSize.BIT_24)
                {
                    writeBytes = writeBytes.Take(writeBytes.Length - 1).ToArray();
                }

                // Posted to the WPF dispatcher, so the register changes after this method returns.
                // Big-endian registers receive the bytes reversed, and the register is then put
                // into EDIT state.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (register.Endian == Endian.BIG_ENDIAN)
                    {
                        register.SetRegisterValue(writeBytes.Reverse().ToArray());
                    }
                    else
                    {
                        register.SetRegisterValue(writeBytes);
                    }

                    register.SetRegisterState(RegisterValueState.EDIT);
                });
            }
        }

        /// <summary>
        /// This should be done from the UI thread.
        /// </summary>
        public void WriteToRegisters()
        {
            // Each call passes the device name, the parameter's register address, bit position,
            // bit size and the four bytes of its mapped value to
            // RegisterAccess.WriteMaskedRegister.
            Action<MotorParameter> writeValues = motorParameter =>
            {
                RegisterAccess.WriteMaskedRegister("BD61234", (byte)EnumHelper.GetRegisterAddress(motorParameter),
                    EnumHelper.GetBitPosition(motorParameter), EnumHelper.GetBitSize(motorParameter),
                    BitConverter.GetBytes(_parameterMap[motorParameter]).ToArray());
            };

            // The curve points are written in order 0 to 5, then 100, with BASE_RPM last; a
            // parameter missing from this list is not written by this method.
            writeValues(MotorParameter.POINT_0YA_DUTY);
            writeValues(MotorParameter.POINT_0YB_DUTY);
            writeValues(MotorParameter.POINT_1X_DUTY);
            writeValues(MotorParameter.POINT_1Y_DUTY);
            writeValues(MotorParameter.POINT_2X_DUTY);
            writeValues(MotorParameter.POINT_2Y_DUTY);
            writeValues(MotorParameter.POINT_3X_DUTY);
            writeValues(MotorParameter.POINT_3Y_DUTY);
            writeValues(MotorParameter.POINT_4X_DUTY);
            writeValues(MotorParameter.POINT_4Y_DUTY);
            writeValues(MotorParameter.POINT_5X_DUTY);
            writeValues(MotorParameter.POINT_5Y_DUTY);
            writeValues(MotorParameter.POINT_100Y_DUTY);
            writeValues(MotorParameter.BASE_RPM);
        }

        public delegate void DoCalculationEventHandler();

        /// <summary>
        /// Raised at the end of ValidateAndNotifyParameterPropertyChanged, after the point values
        /// have been clamped, so handlers read the clamped map.
        /// </summary>
        public event DoCalculationEventHandler DoCalculationEvent;

        /// <summary>
        /// Validates the value being shown.
        /// </summary>
        private void ValidateAndNotifyParameterPropertyChanged()
        {
            // The loop walks a copy because it assigns into _parameterMap, and changing the
            // dictionary being enumerated can invalidate its enumerator.
            Dictionary<MotorParameter, Int32> parameterMap = new Dictionary<MotorParameter, int>(_parameterMap);

            foreach (var entry in parameterMap)
            {
                Func<bool> endian = () =>
                {
                    // Returns true for the twelve points POINT_0YA through POINT_5Y and for
                    // POINT_100Y; the negated chain of inequalities is true exactly when the key
                    // equals one of the twelve.
                    if (!(entry.Key != MotorParameter.POINT_0YA_DUTY &&
                    entry.Key != MotorParameter.POINT_0YB_DUTY &&
                    entry.Key != MotorParameter.POINT_1X_DUTY &&
                    entry.Key != MotorParameter.POINT_1Y_DUTY &&
                    entry.Key != MotorParameter.POINT_2X_DUTY &&
                    entry.Key != MotorParameter.POINT_2Y_DUTY &&
                    entry.Key != MotorParameter.POINT_3X_DUTY &&
                    entry.Key != MotorParameter.POINT_3Y_DUTY &&
                    entry.Key != MotorParameter.POINT_4X_DUTY &&
                    entry.Key != MotorParameter.POINT_4Y_DUTY &&
                    entry.Key != MotorParameter.POINT_5X_DUTY &&
                    entry.Key != MotorParameter.POINT_5Y_DUTY) ||
                    entry.Key == MotorParameter.POINT_100Y_DUTY)
                    {
                        return true;
                    }
                    return false;
                };

                // Point values above 1024 are lowered to 1024; for example, 1500 on POINT_2Y_DUTY
                // becomes 1024. BASE_RPM and any other keys keep their values, and negative values
                // are left unchanged.
                if (entry.Value > _maxRegPointValue && endian())
                {
                    _parameterMap[entry.Key] = _maxRegPointValue;
                }
            }

            DoCalculationEvent?.Invoke();
        }
    }
}
