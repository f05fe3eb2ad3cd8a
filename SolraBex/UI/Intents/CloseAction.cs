/*
 * Flag values where Apply is 1, Close is 2, and ApplyAndClose combines both to give 3.
 */
using System;

namespace Amazon.CloudDrive.UI.Intents
{
    [Flags]
    public enum CloseAction
    {
        Apply = 1 << 0,
        Close = 1 << 1,
        ApplyAndClose = CloseAction.Apply | CloseAction.Close
    }
}
