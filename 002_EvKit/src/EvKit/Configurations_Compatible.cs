/*
 * Three-valued compatibility result. Unclear comes first, so it is the default value.
 */
namespace EvKit
{
	public enum Configurations_Compatible
    {
        Unclear,
        Yes,
        No
    }
}
