namespace EvKit.SensorInfrastructure.Models.Device
{
  /// <summary>
  /// A device of the register editor and the register XML file that describes it.
  /// </summary>
  public class DeviceItem
  {
    public string Name { get; set; }
    public string FileName { get; set; }
    public string FullPathName { get; set; }
    public bool RegisterFileVersionIsSupported { get; set; }
  }
}
