namespace Amazon.CloudDrive.Infrastructure.Url.Handlers {
    using System.Threading.Tasks;

    /// <summary>
    /// Take a standard PhotosRequest type and act upon the request.
    /// </summary>
    public interface IUrlHandler {
        /// <summary>
        /// Gets the Command value that indicates what action to perform
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Takes the request object and performs the action defined by the implementing class
        /// </summary>
        /// <returns>Whether the action was successfully completed.</returns>
        Task<bool> Execute(PhotosRequest request);
    }
}
