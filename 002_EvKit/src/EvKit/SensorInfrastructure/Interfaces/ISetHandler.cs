/*
 * ReadSensorSetFile takes a sensor name, a stream-config directory and an XML path. It returns
 * void, so results are reported only through the two events.
 */
using System;
using EvKit.SensorInfrastructure.EventModels;

namespace EvKit.SensorInfrastructure.Interfaces
{
	public interface ISetHandler
    {
        void ReadSensorSetFile(string sensorName, string streamConfDir, string _xmlFilePath);
        event EventHandler<SetHandlerEventArgs> SensorSetHandled;
        event EventHandler<SetHandlerDetailsArgs> SensorSetDetailsHandled;
    }
}
