/*
 * Event delegate signature that hands handlers the sender and a Notification payload.
 */
namespace EvKit
{
	public delegate void NotificationEventHandler(object sender, Notification e);
}
