namespace Amazon.CloudDrive.Infrastructure.State.Workers {
    using System;

    /// <summary>
    /// Set of pauses used to record the source of a pause rquest
    /// </summary>
    [Flags]
    public enum PauseSource {
        /// <summary>
        /// None is 0, so HasFlag(None) is always true.
        /// </summary>
        None = 0x00,
        ServicePaused = 0x08,
        NetworkPaused = 0x10,
        /// <summary>
        /// 0x18 is ServicePaused | NetworkPaused, so HasFlag(ServicePaused) and
        /// HasFlag(NetworkPaused) both hold for SystemPaused.
        /// </summary>
        SystemPaused = 0x18,
        UserPaused = 0x20,
        /// <summary>
        /// 0x20 + 0x08 = 0x28. Adding matches OR because the bits do not overlap.
        /// </summary>
        UserAndServicePaused = UserPaused + ServicePaused,
        UserAndNetworkPaused = UserPaused + NetworkPaused
    };
}
