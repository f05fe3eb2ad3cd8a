// Stand-in for Xamarin.Mac's System.NMath (Math over nfloat).
using System.Runtime.InteropServices;

namespace System
{
    public static class NMath
    {
        public static NFloat Ceiling(NFloat a) => NFloat.Ceiling(a);
        public static NFloat Floor(NFloat d) => NFloat.Floor(d);
        public static NFloat Round(NFloat a) => NFloat.Round(a);
        public static NFloat Max(NFloat a, NFloat b) => NFloat.Max(a, b);
        public static NFloat Min(NFloat a, NFloat b) => NFloat.Min(a, b);
        public static NFloat Abs(NFloat a) => NFloat.Abs(a);
    }
}
