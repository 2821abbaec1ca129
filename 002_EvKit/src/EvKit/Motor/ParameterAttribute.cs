/*
 * Defines the attribute that tags each MotorParameter member with its label and register
 * placement. Also defines EnumHelper, whose getters each find the member's enum field by name
 * through reflection and return one property of its first ParameterAttribute.
 */
using System;

namespace EvKit.Motor
{
    /// <summary>
    /// Enum members compile to fields, which is why the attribute targets fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    internal class ParameterAttribute : Attribute
    {
        /// <summary>
        /// The label shown to users. For numeric fields it includes the allowed range text.
        /// </summary>
        public string FieldName { get; set; }
        public string RegisterName { get; set; }
        public uint RegisterAddress { get; set; }
        /// <summary>
        /// The field's lowest bit within its register. Together with BitSize it fixes the span, so
        /// 13 and 3 mean bits 13 to 15.
        /// </summary>
        public uint BitPosition { get; set; }
        public uint BitSize { get; set; }
    }

    public static class EnumHelper
    {
        /// <summary>
        /// value.ToString() gives the member name for GetField to look up. A value matching no
        /// member yields its number instead, GetField returns null, and the next line throws. A
        /// member without the attribute makes attributes[0] throw IndexOutOfRangeException.
        /// </summary>
        public static string GetFieldName(MotorParameter value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            ParameterAttribute[] attributes = fi.GetCustomAttributes(typeof(ParameterAttribute), false) as ParameterAttribute[];
            return attributes[0].FieldName;
        }

        /// <summary>
        /// Uses the same lookup as GetFieldName but returns the register name.
        /// </summary>
        public static string GetRegisterName(MotorParameter value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            ParameterAttribute[] attributes = fi.GetCustomAttributes(typeof(ParameterAttribute), false) as ParameterAttribute[];
            return attributes[0].RegisterName;
        }

        /// <summary>
        /// Uses the same lookup and returns the register address.
        /// </summary>
        public static uint GetRegisterAddress(MotorParameter value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            ParameterAttribute[] attributes = fi.GetCustomAttributes(typeof(ParameterAttribute), false) as ParameterAttribute[];
            return attributes[0].RegisterAddress;
        }

        /// <summary>
        /// Uses the same lookup and returns the field's lowest bit.
        /// </summary>
        public static uint GetBitPosition(MotorParameter value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            ParameterAttribute[] attributes = fi.GetCustomAttributes(typeof(ParameterAttribute), false) as ParameterAttribute[];
            return attributes[0].BitPosition;
        }

        /// <summary>
        /// Uses the same lookup and returns the field's width in bits.
        /// </summary>
        public static uint GetBitSize(MotorParameter value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            ParameterAttribute[] attributes = fi.GetCustomAttributes(typeof(ParameterAttribute), false) as ParameterAttribute[];
            return attributes[0].BitSize;
        }
    }
}
