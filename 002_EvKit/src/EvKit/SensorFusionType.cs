/*
 * Sensor fusion combinations, each with a Description label. NO__FUSION and NO_FUSION are distinct
 * values that share the same label, so the label alone cannot tell them apart.
 */
using System.ComponentModel;

namespace EvKit
{
	public enum SensorFusionType
    {
        [Description("ACC + GYRO")]
        ACC__GYRO,
        [Description("ACC + MAG + GYRO")]
        ACC__MAG__GYRO,
        [Description("ACC + MAG")]
        ACC__MAG,
        [Description("Fusion not in use")]
        NO__FUSION,
        [Description("Fusion not in use")]
        NO_FUSION
    }
}
