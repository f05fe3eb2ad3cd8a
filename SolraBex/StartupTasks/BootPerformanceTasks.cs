/*
 * Measures startup timings with two static stopwatches that nested startup tasks start and that a
 * task or a static call stops. The elapsed times are published through nullable properties that
 * stay null until both a matching start and a stop have run. A separate task records whether this
 * boot is cold by checking the cloud database for a stored cold-boot time.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks {
  public static class BootPerformanceTasks {
    /// <summary>
    /// Null until IsColdBootTask runs with a database available; true when the database holds no
    /// GetChangesColdBootTime.
    /// </summary>
    public static bool? ColdBoot { get; private set; }
    private static Stopwatch _bootStopwatch;

    public static TimeSpan? BootTime { get; private set; }

    /// <summary>
    /// Does nothing if StartBootStopwatchTask never ran, so BootTime stays null.
    /// </summary>
    public static void StopBootStopwatch() {
      if (_bootStopwatch != null) {
        _bootStopwatch.Stop();
        BootTime = _bootStopwatch.Elapsed;
      }
    }

    public class StartBootStopwatchTask : StartupTask {
      protected override Task InternalRun(StartupContext args) {
        _bootStopwatch = Stopwatch.StartNew();
        return Task.FromResult(true);
      }
    }

    private static Stopwatch _onboardingStopwatch;

    public static TimeSpan? OnBoardingTime { get; private set; }

    public class StartOnboardingStopwatchTask : StartupTask {
      protected override Task InternalRun(StartupContext args) {
        _onboardingStopwatch = Stopwatch.StartNew();
        return Task.FromResult(true);
      }
    }

    public class StopOnboardingStopwatchTask : StartupTask {
      protected override Task InternalRun(StartupContext args) {
        if (_onboardingStopwatch != null) {
          _onboardingStopwatch.Stop();
          OnBoardingTime = _onboardingStopwatch.Elapsed;
        }

        return Task.FromResult(true);
      }
    }


    public class IsColdBootTask : StartupTask {
      private readonly Mutable<ICloudDriveDatabase> _cloudDatabase;

      public IsColdBootTask([NotNull] Mutable<ICloudDriveDatabase> cloudDatabase) {
        _cloudDatabase = cloudDatabase;
      }

      protected override Task InternalRun(StartupContext args) {
        // May yield null, in which case ColdBoot is left unchanged.
        var database = _cloudDatabase.TryInvoke<ICloudDriveDatabase>();

        if (database != null) {
          ColdBoot = !database.GetChangesColdBootTime.HasValue;
        }

        return Task.FromResult(true);
      }
    }
  }
}
