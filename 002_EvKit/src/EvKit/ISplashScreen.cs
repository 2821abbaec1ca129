/*
 * Splash screen contract. AddMessage posts text and LoadComplete signals that loading has
 * finished.
 */
namespace EvKit
{
	public interface ISplashScreen
    {
        void AddMessage(string message);
        void LoadComplete();
    }
}
