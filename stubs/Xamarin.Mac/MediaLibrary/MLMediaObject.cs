// Stand-in for Apple's MediaLibrary framework (Xamarin.Mac is not available on Linux): media objects as data
// holders.
using Foundation;

namespace MediaLibrary
{
    public class MLMediaObject : NSObject
    {
        public NSDictionary Attributes { get; set; } = new NSDictionary();
        public NSUrl OriginalUrl { get; set; }
        public NSUrl Url { get; set; }
    }
}
