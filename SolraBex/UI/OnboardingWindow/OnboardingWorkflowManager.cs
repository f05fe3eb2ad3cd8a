/*
 * Runs onboarding as a fixed sequence of three task types (show, sync setup, finish), handed out
 * one per GetNextTask call until ResetWorkflow rewinds. ShouldRun starts it when sync is being
 * enabled but is not configured, or when onboarding is unfinished.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;
using Serilog;
using StartupContext = Amazon.CloudDrive.StartupTasks.StartupContext;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public class OnboardingWorkflowManager : WorkflowManager
    {      
        /// <summary>
        /// Starts at zero; the first three GetNextTask calls return the three types in order, and
        /// the fourth and later calls return null until reset.
        /// </summary>
        private int _currentTaskIndex;
        private readonly IOnboardingInfo _onboardingInfo;

        public OnboardingWorkflowManager(IOnboardingInfo onboardingInfo)
        {
            _onboardingInfo = onboardingInfo ?? throw new ArgumentNullException(nameof(onboardingInfo));
        }

        [CanBeNull]
        public override Type GetNextTask()
        {
            if (_currentTaskIndex < 0 || _currentTaskIndex >= Tasks.Count)
            {
                return null;
            }

            return Tasks[_currentTaskIndex++];
        }

        public override void ResetWorkflow()
        {
            _currentTaskIndex = 0;
        }

        public override bool ShouldRun(StartupContext args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // A request to enable sync triggers a run even after onboarding is complete.
            if (args.EnablingSync && !_onboardingInfo.IsSyncConfigured)
            {
                return true;
            }

            if (!_onboardingInfo.IsOnboardingComplete)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Built anew on each access, so the order is fixed and cannot be changed from outside.
        /// </summary>
        private List<Type> Tasks
        {
            get
            {
                var tasks = new List<Type>();
                tasks.Add(typeof(ShowOnboardingTask));

                tasks.Add(typeof(SyncSetupTask));

                tasks.Add(typeof(FinishOnboardingTask));
                return tasks;
            }
        }
    }
}
