namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    ///     Destination of the cloud drive Url
    /// </summary>
    public enum CloudDriveLinkDestination {
        /// <summary>
        ///     General link for the Drive website.  Will show all ready accounts.
        /// </summary>
        Drive,

        /// <summary>
        ///     General link for the Photos website.  Will show all ready accounts.
        /// </summary>
        Photos,

        /// <summary>
        ///     Link to help content.
        /// </summary>
        HelpContent,

        /// <summary>
        ///     Link to feedback form.
        /// </summary>
        Feedback,

        /// <summary>
        ///     Link to account page.
        /// </summary>
        Account,

        /// <summary>
        ///     Not sure where this goes
        /// </summary>
        Other
    }
}
