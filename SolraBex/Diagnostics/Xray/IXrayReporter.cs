namespace Amazon.CloudDrive.Diagnostics.Xray {
    using System.Threading.Tasks;

    /// <summary>
    ///     X-Ray is a system debugging configuration which allows customers to share state information with support
    ///     personnel for the purpose of troubleshooting and resolving system issues.
    /// </summary>
    public interface IXrayReporter {
        /// <summary>
        ///     Generates a X-Ray report which is encrypted and uploaded to S3.
        /// </summary>
        /// <returns>True if the X-Ray report was successfull submitted, false otherwise. </returns>
        Task<bool> GenerateReport();

        /// <summary>
        ///     Gets the version of the X-Ray reporter used to generate this report.
        /// </summary>
        string Version { get; }
    }
}
