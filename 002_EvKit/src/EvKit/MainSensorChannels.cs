/*
 * Enumerates six primary sensor channels, Accelerometer through Inclinometer, numbered 0 to 5.
 */
namespace EvKit
{
	public enum MainSensorChannels
    {
        Accelerometer,
        Magnetometer,
        Gyroscope,
        Pressure,
        Temperature,
        Inclinometer
    }
}
