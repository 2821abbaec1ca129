/*
 * ReadXmlFile returns void, and its outcomes arrive through XmlHandled and XmlDetailsHandled. The
 * values map defaults to null and the key file name defaults to empty.
 */
using System;
using System.Collections.Generic;
using EvKit.SensorInfrastructure.EventModels;

namespace EvKit.SensorInfrastructure.Interfaces
{

	public interface IXmlParser
    {
        void ReadXmlFile(string path, Dictionary<int, Object> values = null, string downloadKeyFileName = "");
        event EventHandler<XmlReaderEventArgs> XmlHandled;
        event EventHandler<XmlSensorDetailsArgs> XmlDetailsHandled;
    }
}
