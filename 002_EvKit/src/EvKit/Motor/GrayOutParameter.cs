/*
 * Declares rules that tie motor register fields to one another. Each rule names one or more cause
 * fields and, for particular raw values of those fields, the fields that depend on them. Each rule
 * also says whether those dependents are grayed out (the default) or cleared. The
 * GrayOutParameterItems getter builds a new list on every read and returns it as an array in the
 * order the rules are added below.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvKit.Motor
{
    /// <summary>
    /// Holds no state. Every read of the property rebuilds all rules, so any change a caller makes
    /// to the returned array or its dictionaries is gone on the next read.
    /// </summary>
    internal static class GrayOutParameter
    {
        public static GrayOutParameterItem[] GrayOutParameterItems
        {
            get
            {
                // Rules are appended in source order and ToArray keeps that order, so the
                // SO_SELECT rule comes first and the combined PI/RAMP rule comes last.
                var gos = new List<GrayOutParameterItem>();

                #region 0x03
                // Dictionary keys are raw field values. SO_SELECT is one bit wide, so keys 0 and 1
                // cover every value it can hold, and each key picks a different pair of dependent
                // fields.
                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.SO_SELECT },
                    new()
                    {
                        { 0, new[] { MotorParameter.AL_DIAG_ENABLE, MotorParameter.TRQOFF_AL_SIG_ENABLE } },
                        { 1, new[] { MotorParameter.FG_DIVIDER , MotorParameter.FG_LOCK_FIXH_ENABLE} },
                    }));

                // For FEEDBACK_DISABLE, value 0 names MAX_MIN_FEEDBACK_ENABLE, while value 1 names
                // all eight OPCL_SEL bits spread over registers 1 to 7.
                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.FEEDBACK_DISABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.MAX_MIN_FEEDBACK_ENABLE } },
                        { 1, new[]
                            {
                                MotorParameter.OPCL_SEL0,
                                MotorParameter.OPCL_SEL1,
                                MotorParameter.OPCL_SEL2,
                                MotorParameter.OPCL_SEL3,
                                MotorParameter.OPCL_SEL4,
                                MotorParameter.OPCL_SEL5,
                                MotorParameter.OPCL_SEL6,
                                MotorParameter.OPCL_SEL7
                            } },
                    }));

                // Only key 0 is listed, so when PI_ENABLE holds 1 the dictionary has no entry and
                // names no dependents for that value.
                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.PI_ENABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.KP_GAIN, MotorParameter.KI_GAIN } },
                    }));

                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.RAMP_ENABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.RAMP_DUTY_STEP, MotorParameter.RAMP_TIME_STEP } },
                    }));

                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.LOCK_ALARM_ENABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.LOCK_ALARM_PWMOFF, MotorParameter.TOFF_TIME, MotorParameter.TON_TIME } },
                    }));

                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.HIGH_ERROR_ENABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.HIGH_ERROR_PWMOFF, MotorParameter.HIGH_ERROR_DETECT_LEVEL, MotorParameter.HIGH_ERROR_RESET_LEVEL, MotorParameter.HIGH_ERROR_MASK_TIME } },
                    }));

                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.LOW_ERROR_ENABLE },
                    new()
                    {
                        { 0, new[] { MotorParameter.LOW_ERROR_PWMOFF, MotorParameter.LOW_ERROR_DETECT_LEVEL, MotorParameter.LOW_ERROR_RESET_LEVEL, MotorParameter.LOW_ERROR_MASK_TIME } },
                    }));

                // This is the only rule with two cause fields and the only one that passes
                // MethodType.Clear. Every other rule takes the GrayOut default from the
                // constructor.
                gos.Add(new GrayOutParameterItem(
                    new[] { MotorParameter.PI_ENABLE , MotorParameter.RAMP_ENABLE },
                    new()
                    {
                        { 1, new[] { MotorParameter.PI_TO_RAMP_ENABLE, MotorParameter.RAMP_TO_PI_LEVEL, MotorParameter.RAMP_TO_PI_MASK_TIME } },
                    }, MethodType.Clear));
                #endregion
                
                return gos.ToArray();
            }
        }

    }

    /// <summary>
    /// Because this is a struct, copying an item copies the references to its array and dictionary,
    /// so all copies share the same contents.
    /// </summary>
    public struct GrayOutParameterItem
    {
        public MotorParameter[] CauseParameters;
        /// <summary>
        /// Maps a cause field value to the fields that value affects.
        /// </summary>
        public Dictionary<uint, MotorParameter[]> ValueGrayOutPairs;
        public MethodType Method;

        /// <summary>
        /// The method defaults to MethodType.GrayOut, so only Clear rules need to pass it.
        /// Arguments are stored as given, with no null or empty checks.
        /// </summary>
        public GrayOutParameterItem(MotorParameter[] causeParameters, Dictionary<uint, MotorParameter[]> valueGrayOutPairs, MethodType method = MethodType.GrayOut)
        {
            CauseParameters = causeParameters;
            ValueGrayOutPairs = valueGrayOutPairs;
            Method = method;
        }
    }
}
