/*
 * Declares Quit, Kill and Sleep operations, each without arguments or results.
 */
namespace Amazon.CloudDrive
{
    public interface IAppShutdown
    {
        void Quit();
        void Kill();
        void Sleep();
    }
}
