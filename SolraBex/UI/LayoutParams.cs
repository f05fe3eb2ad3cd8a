/*
 * Holds one float for each edge: left, top, right and bottom. Empty sets all four to NaN, and
 * IsEmpty is true only when every edge is NaN, so a default struct of zeros is not empty.
 */
namespace Amazon.CloudDrive.UI
{
    public struct LayoutParams
    {
        public static LayoutParams FromLTRB(float value)
        {
            return new LayoutParams
            {
                L = value,
                T = value,
                R = value,
                B = value
            };
        }

        public static LayoutParams Empty => new LayoutParams
        {
            L = float.NaN,
            T = float.NaN,
            R = float.NaN,
            B = float.NaN
        };

        public bool IsEmpty => float.IsNaN(L) && float.IsNaN(T) && float.IsNaN(R) && float.IsNaN(B);

        public float L { get; set; }
        public float T { get; set; }
        public float R { get; set; }
        public float B { get; set; }
    }
}
