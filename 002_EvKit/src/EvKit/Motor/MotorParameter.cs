/*
 * Names each configurable field of the motor register map. Each member's Parameter attribute gives
 * the label shown to users (with the allowed range for numeric fields), the register name and
 * address, and the field's lowest bit and width. EnumHelper reads these back by reflection, and
 * GrayOutParameter refers to members directly. Numeric values follow declaration order from 0, so
 * inserting or moving a member renumbers every member after it. Many registers hold several
 * members, and the fields sharing a register use separate bit ranges within bits 0 to 15.
 */
namespace EvKit.Motor
{
	public enum MotorParameter
    {
        /// <summary>
        /// The duty points fill bits 0 to 10 of registers 1 through 13, one point per register. An
        /// 11-bit field holds at most 2^11 − 1 = 2047, which is the range in each label.
        /// </summary>
        [Parameter(FieldName = "POINT_0YA_DUTY(0 ≤ x ≤ 2047)", RegisterName = "PWMIN", RegisterAddress = 1, BitPosition = 0, BitSize = 11)]
        POINT_0YA_DUTY = 0,
        [Parameter(FieldName = "POINT_0YB_DUTY(0 ≤ x ≤ 2047)", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 0, BitSize = 11)]
        POINT_0YB_DUTY,
        [Parameter(FieldName = "POINT_1X_DUTY(0 ≤ x ≤ 2047)", RegisterName = "PWMOUT1", RegisterAddress = 3, BitPosition = 0, BitSize = 11)]
        POINT_1X_DUTY,
        [Parameter(FieldName = "POINT_1Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "PWMOUT2", RegisterAddress = 4, BitPosition = 0, BitSize = 11)]
        POINT_1Y_DUTY,
        [Parameter(FieldName = "POINT_2X_DUTY(0 ≤ x ≤ 2047)", RegisterName = "SO1", RegisterAddress = 5, BitPosition = 0, BitSize = 11)]
        POINT_2X_DUTY,
        [Parameter(FieldName = "POINT_2Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "SO2", RegisterAddress = 6, BitPosition = 0, BitSize = 11)]
        POINT_2Y_DUTY,
        [Parameter(FieldName = "POINT_3X_DUTY(0 ≤ x ≤ 2047)", RegisterName = "SO3", RegisterAddress = 7, BitPosition = 0, BitSize = 11)]
        POINT_3X_DUTY,
        [Parameter(FieldName = "POINT_3Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "LOW_ERROR1", RegisterAddress = 8, BitPosition = 0, BitSize = 11)]
        POINT_3Y_DUTY,
        [Parameter(FieldName = "POINT_4X_DUTY(0 ≤ x ≤ 2047)", RegisterName = "LOW_ERROR2", RegisterAddress = 9, BitPosition = 0, BitSize = 11)]
        POINT_4X_DUTY,
        [Parameter(FieldName = "POINT_4Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "LOW_ERROR3", RegisterAddress = 10, BitPosition = 0, BitSize = 11)]
        POINT_4Y_DUTY,
        [Parameter(FieldName = "POINT_5X_DUTY(0 ≤ x ≤ 2047)", RegisterName = "LOW_ERROR4", RegisterAddress = 11, BitPosition = 0, BitSize = 11)]
        POINT_5X_DUTY,
        [Parameter(FieldName = "POINT_5Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "HIGH_ERROR1", RegisterAddress = 12, BitPosition = 0, BitSize = 11)]
        POINT_5Y_DUTY,
        [Parameter(FieldName = "POINT_100Y_DUTY(0 ≤ x ≤ 2047)", RegisterName = "HIGH_ERROR2", RegisterAddress = 13, BitPosition = 0, BitSize = 11)]
        POINT_100Y_DUTY,
        /// <summary>
        /// PWM_TABLE_SELECT takes value 13, right after POINT_100Y_DUTY at 12, although it lives in
        /// register 1. PWMIN then holds POINT_0YA_DUTY in bits 0–10, OPCL_SEL0 at bit 11,
        /// PWM_POLE_SEL at 13, PWMIN_DUTY_HYS_SEL at 14 and this flag at 15.
        /// </summary>
        [Parameter(FieldName = "PWM TABLE SELECT", RegisterName = "PWMIN", RegisterAddress = 1, BitPosition = 15, BitSize = 1)]
        PWM_TABLE_SELECT,
        /// <summary>
        /// MIN_DUTY and MAX_DUTY fill bits 0–10 of registers 14 and 15. The upper bits of those
        /// registers carry HIGH_ERROR fields declared further down.
        /// </summary>
        [Parameter(FieldName = "MIN DUTY(0 ≤ x ≤ 2047)", RegisterName = "HIGH_ERROR3", RegisterAddress = 14, BitPosition = 0, BitSize = 11)]
        MIN_DUTY,
        [Parameter(FieldName = "MAX DUTY(0 ≤ x ≤ 2047)", RegisterName = "HIGH_ERROR4", RegisterAddress = 15, BitPosition = 0, BitSize = 11)]
        MAX_DUTY,
        /// <summary>
        /// BASE_RPM shares register 16 (RAMP1) with PI_TO_RAMP_ENABLE at bit 11.
        /// </summary>
        [Parameter(FieldName = "BASE RPM(0 ≤ x ≤ 2047)", RegisterName = "RAMP1", RegisterAddress = 16, BitPosition = 0, BitSize = 11)]
        BASE_RPM,
        [Parameter(FieldName = "PWMIN DUTY HYS SELECT", RegisterName = "PWMIN", RegisterAddress = 1, BitPosition = 14, BitSize = 1)]
        PWMIN_DUTY_HYS_SEL,
        [Parameter(FieldName = "PWMIN POLE SELECT", RegisterName = "PWMIN", RegisterAddress = 1, BitPosition = 13, BitSize = 1)]
        PWM_POLE_SEL,
        /// <summary>
        /// SO1 (register 5) packs POINT_2X_DUTY in bits 0–10, OPCL_SEL4 at bit 11, and three
        /// one-bit flags at 13, 14 and 15. SO_SELECT's value chooses which fields the gray-out
        /// rules name.
        /// </summary>
        [Parameter(FieldName = "SO SELECT", RegisterName = "SO1", RegisterAddress = 5, BitPosition = 13, BitSize = 1)]
        SO_SELECT,
        [Parameter(FieldName = "AL DIAG ENABLE", RegisterName = "SO1", RegisterAddress = 5, BitPosition = 14, BitSize = 1)]
        AL_DIAG_ENABLE,
        [Parameter(FieldName = "TRQOFF AL SIG ENABLE", RegisterName = "SO1", RegisterAddress = 5, BitPosition = 15, BitSize = 1)]
        TRQOFF_AL_SIG_ENABLE,
        /// <summary>
        /// A 3-bit field starting at bit 13 spans bits 13–15 of register 7 and holds 0 to 7. Unlike
        /// the numeric fields, its label carries no range text.
        /// </summary>
        [Parameter(FieldName = "FG DIVIDER", RegisterName = "SO3", RegisterAddress = 7, BitPosition = 13, BitSize = 3)]
        FG_DIVIDER,
        [Parameter(FieldName = "FG LOCK FIXH ENABLE", RegisterName = "SO2", RegisterAddress = 6, BitPosition = 15, BitSize = 1)]
        FG_LOCK_FIXH_ENABLE,
        /// <summary>
        /// Register 2 (FEEDBACK) uses all sixteen bits: POINT_0YB_DUTY 0–10, OPCL_SEL1 11,
        /// FEEDBACK_DISABLE 12, PI_ENABLE 13, RAMP_ENABLE 14 and MAX_MIN_FEEDBACK_ENABLE 15.
        /// </summary>
        [Parameter(FieldName = "FEEDBACK DISABLE", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 12, BitSize = 1)]
        FEEDBACK_DISABLE,
        [Parameter(FieldName = "MAX_MIN FEEDBACK ENABLE", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 15, BitSize = 1)]
        MAX_MIN_FEEDBACK_ENABLE,
        /// <summary>
        /// The OPCL_SEL bits sit at bit 11 of registers 1 to 7 in turn. SEL7 moves to bit 12 of
        /// register 7 because SEL6 already holds bit 11 there.
        /// </summary>
        [Parameter(FieldName = "OPCL SEL0", RegisterName = "PWMIN", RegisterAddress = 1, BitPosition = 11, BitSize = 1)]
        OPCL_SEL0,
        [Parameter(FieldName = "OPCL SEL1", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 11, BitSize = 1)]
        OPCL_SEL1,
        [Parameter(FieldName = "OPCL SEL2", RegisterName = "PWMOUT1", RegisterAddress = 3, BitPosition = 11, BitSize = 1)]
        OPCL_SEL2,
        [Parameter(FieldName = "OPCL SEL3", RegisterName = "PWMOUT2", RegisterAddress = 4, BitPosition = 11, BitSize = 1)]
        OPCL_SEL3,
        [Parameter(FieldName = "OPCL SEL4", RegisterName = "SO1", RegisterAddress = 5, BitPosition = 11, BitSize = 1)]
        OPCL_SEL4,
        [Parameter(FieldName = "OPCL SEL5", RegisterName = "SO2", RegisterAddress = 6, BitPosition = 11, BitSize = 1)]
        OPCL_SEL5,
        [Parameter(FieldName = "OPCL SEL6", RegisterName = "SO3", RegisterAddress = 7, BitPosition = 11, BitSize = 1)]
        OPCL_SEL6,
        [Parameter(FieldName = "OPCL SEL7", RegisterName = "SO3", RegisterAddress = 7, BitPosition = 12, BitSize = 1)]
        OPCL_SEL7,
        [Parameter(FieldName = "PI ENABLE", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 13, BitSize = 1)]
        PI_ENABLE,
        /// <summary>
        /// The 10-bit gains range from 0 to 1023 and leave bits 10–15 of RAMP2 and RAMP3 to
        /// RAMP_TO_PI_LEVEL and RAMP_TO_PI_MASK_TIME.
        /// </summary>
        [Parameter(FieldName = "KP GAIN(0 ≤ x ≤ 1023)", RegisterName = "RAMP2", RegisterAddress = 17, BitPosition = 0, BitSize = 10)]
        KP_GAIN,
        [Parameter(FieldName = "KI GAIN(0 ≤ x ≤ 1023)", RegisterName = "RAMP3", RegisterAddress = 18, BitPosition = 0, BitSize = 10)]
        KI_GAIN,
        [Parameter(FieldName = "RAMP ENABLE", RegisterName = "FEEDBACK", RegisterAddress = 2, BitPosition = 14, BitSize = 1)]
        RAMP_ENABLE,
        /// <summary>
        /// Register 19 splits into two bytes: the duty step in bits 8–15 and the time step in bits
        /// 0–7, each 0 to 255.
        /// </summary>
        [Parameter(FieldName = "RAMP DUTY STEP(0 ≤ x ≤ 255)", RegisterName = "RAMP4", RegisterAddress = 19, BitPosition = 8, BitSize = 8)]
        RAMP_DUTY_STEP,
        [Parameter(FieldName = "RAMP TIME STEP(0 ≤ x ≤ 255)", RegisterName = "RAMP4", RegisterAddress = 19, BitPosition = 0, BitSize = 8)]
        RAMP_TIME_STEP,
        /// <summary>
        /// The lock alarm flags take bits 12 and 13 of SO2 (register 6), beside OPCL_SEL5 at bit 11
        /// and FG_LOCK_FIXH_ENABLE at bit 15.
        /// </summary>
        [Parameter(FieldName = "LOCK ALARM ENABLE", RegisterName = "SO2", RegisterAddress = 6, BitPosition = 12, BitSize = 1)]
        LOCK_ALARM_ENABLE,
        [Parameter(FieldName = "LOCK ALARM PWMOFF", RegisterName = "SO2", RegisterAddress = 6, BitPosition = 13, BitSize = 1)]
        LOCK_ALARM_PWMOFF,
        /// <summary>
        /// TON_TOFF_TIME (register 20) splits the same way, with TOFF in the high byte and TON in
        /// the low byte.
        /// </summary>
        [Parameter(FieldName = "TOFF TIME(0 ≤ x ≤ 255)", RegisterName = "TON_TOFF_TIME", RegisterAddress = 20, BitPosition = 8, BitSize = 8)]
        TOFF_TIME,
        [Parameter(FieldName = "TON TIME(0 ≤ x ≤ 255)", RegisterName = "TON_TOFF_TIME", RegisterAddress = 20, BitPosition = 0, BitSize = 8)]
        TON_TIME,
        /// <summary>
        /// The high-error group spans registers 12 to 15. The 5-bit levels sit in bits 11–15 of
        /// registers 12 and 13 (0 to 31). The enable is bit 11 and the 4-bit mask time is bits
        /// 12–15 of register 14 (0 to 15). PWMOFF is bit 11 of register 15.
        /// </summary>
        [Parameter(FieldName = "HIGH ERROR ENABLE", RegisterName = "HIGH_ERROR3", RegisterAddress = 14, BitPosition = 11, BitSize = 1)]
        HIGH_ERROR_ENABLE,
        [Parameter(FieldName = "HIGH ERROR PWMOFF", RegisterName = "HIGH_ERROR4", RegisterAddress = 15, BitPosition = 11, BitSize = 1)]
        HIGH_ERROR_PWMOFF,
        [Parameter(FieldName = "HIGH ERROR DETECT LEVEL(0 ≤ x ≤ 31)", RegisterName = "HIGH_ERROR1", RegisterAddress = 12, BitPosition = 11, BitSize = 5)]
        HIGH_ERROR_DETECT_LEVEL,
        [Parameter(FieldName = "HIGH ERROR RESET LEVEL(0 ≤ x ≤ 31)", RegisterName = "HIGH_ERROR2", RegisterAddress = 13, BitPosition = 11, BitSize = 5)]
        HIGH_ERROR_RESET_LEVEL,
        [Parameter(FieldName = "HIGH ERROR MASK TIME(0 ≤ x ≤ 15)", RegisterName = "HIGH_ERROR3", RegisterAddress = 14, BitPosition = 12, BitSize = 4)]
        HIGH_ERROR_MASK_TIME,
        /// <summary>
        /// The low-error group uses the same layout on registers 8 to 11.
        /// </summary>
        [Parameter(FieldName = "LOW ERROR ENABLE", RegisterName = "LOW_ERROR3", RegisterAddress = 10, BitPosition = 11, BitSize = 1)]
        LOW_ERROR_ENABLE,
        [Parameter(FieldName = "LOW ERROR PWMOFF", RegisterName = "LOW_ERROR4", RegisterAddress = 11, BitPosition = 11, BitSize = 1)]
        LOW_ERROR_PWMOFF,
        [Parameter(FieldName = "LOW ERROR DETECT LEVEL(0 ≤ x ≤ 31)", RegisterName = "LOW_ERROR1", RegisterAddress = 8, BitPosition = 11, BitSize = 5)]
        LOW_ERROR_DETECT_LEVEL,
        [Parameter(FieldName = "LOW ERROR RESET LEVEL(0 ≤ x ≤ 31)", RegisterName = "LOW_ERROR2", RegisterAddress = 9, BitPosition = 11, BitSize = 5)]
        LOW_ERROR_RESET_LEVEL,
        [Parameter(FieldName = "LOW ERROR MASK TIME(0 ≤ x ≤ 15)", RegisterName = "LOW_ERROR3", RegisterAddress = 10, BitPosition = 12, BitSize = 4)]
        LOW_ERROR_MASK_TIME,
        [Parameter(FieldName = "PI TO RAMP ENABLE", RegisterName = "RAMP1", RegisterAddress = 16, BitPosition = 11, BitSize = 1)]
        PI_TO_RAMP_ENABLE,
        /// <summary>
        /// Six bits starting at bit 10 cover bits 10–15, so the top value is 2^6 − 1 = 63. The mask
        /// time below uses the same bits of register 18.
        /// </summary>
        [Parameter(FieldName = "RAMP TO PI LEVEL(0 ≤ x ≤ 63)", RegisterName = "RAMP2", RegisterAddress = 17, BitPosition = 10, BitSize = 6)]
        RAMP_TO_PI_LEVEL,
        [Parameter(FieldName = "RAMP TO PI MASK TIME(0 ≤ x ≤ 63)", RegisterName = "RAMP3", RegisterAddress = 18, BitPosition = 10, BitSize = 6)]
        RAMP_TO_PI_MASK_TIME
    }
}
