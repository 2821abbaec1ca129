/*
 * Event payloads for XML reading and set handling: XmlReaderEventArgs carries a success flag,
 * description, error text and error type, SetHandlerEventArgs adds a SetErrorType, and two wrapper
 * types carry a parsed SensorDetails or SetItem.
 */
using static EvKit.SensorInfrastructure.Values.Enums;

namespace EvKit.SensorInfrastructure.EventModels
{
    public class SetHandlerEventArgs : XmlReaderEventArgs
    {
        public SetErrorType SetErrorType { get; set; }
    }

    public class XmlReaderEventArgs
    {
        public bool IsSuccessful { get; set; }
        public string Description { get; set; }
        public string Error { get; set; }
        public XmlReaderErrorType ErrorType { get; set; }
    }

    public class XmlSensorDetailsArgs
    {
        public Models.SensorDetails Data { get; set; }
    }

    public class SetHandlerDetailsArgs
    {
        public Models.Set.SetItem Data { get; set; }
    }
}
