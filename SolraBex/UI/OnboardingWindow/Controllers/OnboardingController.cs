/*
 * Keeps the onboarding window's content in step with the view model's OnboardingState. The
 * constructor subscribes to that property on the main-thread scheduler. Each change runs
 * OnStateChanged, which replaces the window controller's content with a storyboard scene whose
 * identifier is the state's name. Dispose ends the subscription before it releases the window
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    public class OnboardingController : IDisposable
    {
        /// <summary>
        /// Only these states have a scene to show. Any other state leaves the current content in
        /// place.
        /// </summary>
        static readonly HashSet<OnboardingState> ViewableStates = new HashSet<OnboardingState>
        {
            OnboardingState.Education,
            OnboardingState.SetupSync,
            OnboardingState.SetupComplete
        };

        readonly OnboardingViewModel _viewModel;

        readonly CompositeDisposable _scope;
        NSStoryboard _storyboard;
        NSWindowController _windowController;

        OnboardingState _lastState;

        public OnboardingController(OnboardingViewModel viewModel, NSStoryboard storyboard, NSWindowController windowController, ISchedulers schedulers)
        {
            _storyboard = storyboard;
            _windowController = windowController;
            _scope = new CompositeDisposable();

            _viewModel = viewModel;
            _viewModel
                .ObservableForPropertyValue(prop => prop.OnboardingState)
                .ObserveOn(schedulers.MainThreadScheduler)
                .Subscribe(OnStateChanged)
                .WithScope(_scope);
        }

        void OnStateChanged(OnboardingState state)
        {
            // Repeated values and states without a scene are ignored, so the current controller is
            // not rebuilt.
            if (_lastState == state ||
                !ViewableStates.Contains(state))
            {
                return;
            }

            // The storyboard identifier must match the enum member's name exactly. For example,
            // OnboardingState.SetupSync loads the scene named "SetupSync".
            var newViewController = (NSViewController)_storyboard.InstantiateControllerWithIdentifier(state.ToString());
            var oldViewController = _windowController.ContentViewController;

            _windowController.ContentViewController = newViewController;
            // The replaced controller is disposed only after the new one has been installed.
            oldViewController.Dispose();

            _lastState = state;
        }

        public void Dispose()
        {
            _scope.Dispose();

            _windowController.Dispose();
            _windowController = null;
        }
    }
}
