/*
 * Names the three rotation axes: yaw, pitch and roll.
 */
namespace Amazon.CloudDrive.Helpers {
    public enum RotationAxis {
        Yaw,

        Pitch,

        Roll
    }
}
