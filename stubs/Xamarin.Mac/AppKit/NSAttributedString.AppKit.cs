// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the AppKit convenience
// constructor of NSAttributedString (text attributes by name); the attributes given are kept.
using AppKit;

namespace Foundation
{
    public partial class NSAttributedString
    {
        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null,
            NSColor strokeColor = null, NSColor underlineColor = null, NSColor strikethroughColor = null,
            NSUnderlineStyle underlineStyle = NSUnderlineStyle.None, NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None,
            NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSShadow shadow = null, NSUrl link = null,
            bool superscript = false, NSObject attachment = null, NSLigatureType ligature = NSLigatureType.Default,
            float baselineOffset = 0, float kerningAdjustment = 0, float obliqueness = 0, float expansion = 0,
            NSCursor cursor = null, string toolTip = null, int characterShape = 0, NSObject glyphInfo = null,
            NSArray writingDirection = null, bool markedClauseSegment = false,
            NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal, NSObject textAlternatives = null,
            NSSpellingState spellingState = NSSpellingState.None) : this(str)
        {
            // Only font, the foreground, background, stroke and underline colours, paragraph
            // style, link, underline style and cursor are kept; the other arguments are ignored,
            // unlike Xamarin.Mac, which sets each one given.
            var a = new NSStringAttributes
            {
                Font = font, ForegroundColor = foregroundColor, BackgroundColor = backgroundColor, StrokeColor = strokeColor,
                UnderlineColor = underlineColor, ParagraphStyle = paragraphStyle, Link = link
            };
            if (underlineStyle != NSUnderlineStyle.None)
            {
                a.UnderlineStyle = (int)underlineStyle;
            }

            if (cursor != null)
            {
                a.Cursor(cursor);
            }

            CopyAttrs(a.Dictionary);
        }
    }
}
