namespace EvKit.SensorInfrastructure.Models.Set
{
  /// <summary>
  /// One register of a set; FinalRegisterAddress ends the address range that starts at
  /// RegisterAddress.
  /// </summary>
  public class SetRegister
  {
    public uint RegisterAddress { get; set; }
    public uint FinalRegisterAddress { get; set; }
  }
}
