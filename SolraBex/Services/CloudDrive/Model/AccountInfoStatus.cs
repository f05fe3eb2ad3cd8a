namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// The status of the account
    ///     NONE: When there is no status. This should never happen and is an invalid status.
    ///     PRECREATED: Account is pre-created but not fully provisioned. This is a transient status.
    ///     ACTIVE: Account is active and is in good standing.
    ///     LOCKED: Account is locked for various reasons
    ///     DELETE_IN_PROGRESS: CB/CBX account is being deleted. This is a transient status.
    ///     REPARTITIONING_TO_BE_DELETED: Account deleted during repartition and will never be provisioned again for the shard it's being migrated to.
    ///         It will be migrated away hence the term repartition to be deleted.
    ///     MIGRATED: Account has been migrated away from the shard
    ///     ERROR: Unknown error during account search. This will be resolved post commit when PDS changes status to not OK.
    /// </summary>
    public enum AccountInfoStatus
    {
        /// <summary>
        /// The first member, and therefore the default for an unset field.
        /// </summary>
        NONE,
        PRECREATED,
        ACTIVE,
        LOCKED,
        DELETE_IN_PROGRESS,
        REPARTITIONING_TO_BE_DELETED,
        MIGRATED,
        /// <summary>
        /// An error in looking up the status, not an account state.
        /// </summary>
        ERROR
    }
}
