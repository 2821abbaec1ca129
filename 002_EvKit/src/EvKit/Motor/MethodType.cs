/*
 * Two-member mode selector, GrayOut or Clear. GrayOut is value 0 and therefore the default.
 */
namespace EvKit.Motor
{
	public enum MethodType
    {
        GrayOut,
        Clear
    }
}
