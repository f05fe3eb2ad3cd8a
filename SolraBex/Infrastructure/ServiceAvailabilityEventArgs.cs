namespace Amazon.CloudDrive.Infrastructure
{
	using JetBrains.Annotations;

	/// <summary>
	/// Defines an argument for the ServiceAvailable event
	/// </summary>
	public class ServiceAvailabilityEventArgs
	{
		/// <summary>
		/// Whether the service is available
		/// </summary>
		public bool IsAvailable { get; set; }

		/// <summary>
		/// Availability message.
		/// </summary>
		[CanBeNull]
		public KillMessageSettings AvailabilityMessage { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAvailabilityEventArgs"/> class.
		/// </summary>
		/// <param name="isAvailable">if set to <c>true</c> [is available].</param>
		public ServiceAvailabilityEventArgs(bool isAvailable)
		{
			IsAvailable = isAvailable;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAvailabilityEventArgs"/> class.
		/// </summary>
		/// <param name="isAvailable">if set to <c>true</c> [is available].</param>
		/// <param name="availabilityMessage">The availability message.</param>
		public ServiceAvailabilityEventArgs(bool isAvailable, [CanBeNull] KillMessageSettings availabilityMessage)
		{
			IsAvailable = isAvailable;
			AvailabilityMessage = availabilityMessage;
		}
	}
}
