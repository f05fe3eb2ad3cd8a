/*
 * Flag values where InApp is 0 and carries no bit, so test for it by equality, since
 * HasFlag(InApp) is true for every value.
 */
using System;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    [Flags]
    public enum NavigationResult
    {
        InApp = 0,
        Cancel = 2,
        LaunchExternal = 4,
        CloseBrowser = 8
    }
}
