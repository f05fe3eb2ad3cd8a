/*
 * Restarts the application, either plainly or with extra string arguments.
 */
namespace Amazon.CloudDrive
{
    public interface IAppRestart
    {
        void Restart();
        void Restart(params string[] additionalArgs);
    }
}
