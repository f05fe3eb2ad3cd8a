/*
 * Binds the conditional handler base to transfer events. EventHandlerWorker collects these
 * handlers by their interface and subscribes them to the transfer stream unless they are already
 * satisfied.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using Serilog;
    using System.Diagnostics.CodeAnalysis;
    using JetBrains.Annotations;
    using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

    /// <summary>
    /// A conditional handler fed from the transfer event stream.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ConditionalTransferEventHandler
                        : ConditionalEventHandler<ITransferEvent>, IConditionalTransferEventHandler
    {
        public ConditionalTransferEventHandler([NotNull] ICustomerSettings customerSettings)
            : base(customerSettings)
        {
        }
    }
}
