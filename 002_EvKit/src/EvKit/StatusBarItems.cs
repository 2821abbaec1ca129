/*
 * Identifies two status bar fields, ODR and CALIBRATION.
 */
namespace EvKit
{
	public enum StatusBarItems
    {
        ODR,
        CALIBRATION
    }
}
