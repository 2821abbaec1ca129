/*
 * Names five selectable tabs. Cube is value 0 and therefore the default.
 */
namespace EvKit
{
	public enum SelectedTab
    {
        Cube,
        Plotter,
        AirMouse,
        Registers,
        SensorsOnly,
    }
}
