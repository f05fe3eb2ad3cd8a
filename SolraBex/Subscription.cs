namespace Amazon.CloudDrive
{
    /// <summary>
    /// One of the account's subscriptions, listed in IAccountInfo.Subscriptions; nothing in the app
    /// reads its fields.
    /// </summary>
    public class Subscription
    {
    }
}
