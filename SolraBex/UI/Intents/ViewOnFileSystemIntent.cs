/*
 * Carries a path. The path constructor rejects null, the parameterless one leaves it null, and the
 * private setter keeps it fixed after construction from outside.
 */
using System;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ViewOnFileSystemIntent : UserIntentEvent
    {
        public ViewOnFileSystemIntent()
        {
        }

        public ViewOnFileSystemIntent(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            Path = path;
        }

        public string Path { get; private set; }
    }
}
