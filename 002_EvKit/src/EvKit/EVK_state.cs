/*
 * Connection lifecycle states with explicit values 0 to 2, so Disconnected is the default.
 */
namespace EvKit
{
	public enum EVK_state
    {
        Disconnected = 0,
        Connected = 1,
        Ready = 2
    }
}
