/*
 * Online or offline flag. ONLINE is value 0 and is therefore the default.
 */
namespace EvKit
{
	public enum INTERNET_CONNECTION_STATE
    {
        ONLINE,
        OFFLINE
    }

}
