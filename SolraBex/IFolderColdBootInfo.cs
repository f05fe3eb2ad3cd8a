/*
 * Tracks cold boot through start and finish calls; ColdBootingFinished exposes completion as
 * Task<bool>.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public interface IFolderColdBootInfo
    {
        bool IsColdBooting { get; }

        void SetColdBootingStarted();

        void SetColdBootingFinished();

        Task<bool> ColdBootingFinished { get; }
    }
}
