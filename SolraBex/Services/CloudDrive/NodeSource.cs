using System.Linq;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Where a node lookup reads from, and whether the database is updated afterwards.
    /// </summary>
    public enum NodeSource
    {
        /// <summary>
        /// Gets the node from the network, and update the store if found. Throws if not found in the network.
        /// </summary>
        Network,
        /// <summary>
        /// Sets the node from the database, and throws if the node is not found
        /// </summary>
        Database,
        /// <summary>
        /// Checks the database, but if the node is not found then attempts to get it from the network and update the database.
        /// </summary>
        NetworkIfNotInDatabase
    }
}
