/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace Amazon.CloudDrive.Helpers
{
    public class ChangeContentViewSegue
    {
        public ChangeContentViewSegue()
        {
        }
    }
}
