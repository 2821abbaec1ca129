/*
 * File access contract: an existence check by path, and a browse call that returns a string.
 */
namespace EvKit.SensorInfrastructure.Interfaces
{
	public interface IFileHandler
    {
        bool IsFileExists(string path);
        string BrowseFile();
    }
}
