/*
 * Source is marked CanBeNull: the parameterless constructor and the setter allow null, while the
 * string constructor rejects null as its NotNull annotation states.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowReleaseNotesWindowIntent : UserIntentEvent
    {
        public ShowReleaseNotesWindowIntent()
        {
        }

        public ShowReleaseNotesWindowIntent([NotNull]string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            Source = source;
        }

        [CanBeNull]
        public string Source { get; set; }
    }
}
