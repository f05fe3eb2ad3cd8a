/*
 * Abstract base for onboarding pages; each page answers being selected and being advanced with an
 * asynchronous bool.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public abstract class OnboardingPageViewModel : ReactiveLiteObject, IDisposable
    {
        public abstract Task<bool> OnSelected();

        public abstract Task<bool> OnNext();        
    }
}
