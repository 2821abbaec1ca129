/*
 * Event delegate signature that hands handlers the sender and a SensorDataEvent payload.
 */
namespace Connection
{
    public delegate void SensorDataEventHandler(object sender, SensorDataEvent e);
}
