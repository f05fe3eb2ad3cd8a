/*
 * Carries a path that is checked for null in the only constructor and has no setter, so Path is
 * never null.
 */
using System;

namespace Amazon.CloudDrive.UI.Intents
{
    public sealed class HideAutoConnectWindowIntent : UserIntentEvent
    {
        public HideAutoConnectWindowIntent(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            Path = path;
        }

        public string Path { get; }
    }
}
