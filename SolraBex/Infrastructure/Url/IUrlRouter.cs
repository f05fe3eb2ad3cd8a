namespace Amazon.CloudDrive.Infrastructure.Url {
    using System.Threading.Tasks;

    /// <summary>
    /// Accepts a custom Url and performs an action
    /// </summary>
    public interface IUrlRouter {
        /// <summary>
        /// Takes the custom Url and executes an action based on the handler(s) registered to it.
        /// </summary>
        Task Route(string url);
    }
}
