/*
 * Checkbox shapes, where Square is 0 and therefore the default style.
 */
namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public enum CheckboxStyle
    {
        Square,
        Circle
    }
}
