using System.Collections.Generic;

namespace EvKit.SensorInfrastructure.Models.Set
{
  /// <summary>
  /// A named register set of the register editor, as read from a set file.
  /// </summary>
  public class SetItem
  {
    public string Name { get; set; }
    public List<SetRegister> Registers { get; set; } = new List<SetRegister>();
  }
}
