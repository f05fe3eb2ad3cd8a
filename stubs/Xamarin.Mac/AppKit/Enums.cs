// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the enums the app uses.
using System;

namespace AppKit
{
    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSApplicationActivationPolicy : long { Regular = 0, Accessory = 1, Prohibited = 2 }
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }
    public enum NSBackgroundStyle : long { Normal = 0, Emphasized = 1, Raised = 2, Lowered = 3, Light = 0, Dark = 1 }
    public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare = 2, ShadowlessSquare = 6, SmallSquare = 10, Inline = 15 }
    public enum NSBorderType : ulong { NoBorder = 0, LineBorder = 1, BezelBorder = 2, GrooveBorder = 3 }
    public enum NSBoxType : ulong { NSBoxPrimary = 0, NSBoxSecondary = 1, NSBoxSeparator = 2, NSBoxOldStyle = 3, NSBoxCustom = 4 }
    public enum NSButtonType : ulong { MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, MomentaryChange = 5, OnOff = 6, MomentaryPushIn = 7 }
    public enum NSCellImagePosition : ulong { NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageBelow = 4, ImageAbove = 5, ImageOverlaps = 6 }
    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }
    public enum NSCollectionViewScrollDirection : long { Vertical = 0, Horizontal = 1 }
    [Flags] public enum NSCollectionViewScrollPosition : ulong { None = 0, Top = 1, CenteredVertically = 2, Bottom = 4, Left = 8, CenteredHorizontally = 16, Right = 32 }
    public enum NSCompositingOperation : ulong { Clear = 0, Copy = 1, SourceOver = 2 }
    [Flags] public enum NSDatePickerElementFlags : ulong { HourMinute = 0x000c, HourMinuteSecond = 0x000e, TimeZone = 0x0010, YearMonthDate = 0x00c0, YearMonthDateDay = 0x00e0, Era = 0x0100, HourMinuteDatePickerElementFlag = 0x000c }
    public enum NSDatePickerMode : ulong { Single = 0, Range = 1 }
    public enum NSDatePickerStyle : ulong { TextFieldAndStepper = 0, ClockAndCalendar = 1, TextField = 2 }
    [Flags] public enum NSDragOperation : ulong { None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, All = ulong.MaxValue }
    /// <summary>
    /// AppKit also defines caps lock (1 &lt;&lt; 16), numeric pad, help and function modifier
    /// flags. Only the shift, control, option and command bits have names here, so other bits in a
    /// mask show up only as unnamed values.
    /// </summary>
    [Flags] public enum NSEventModifierMask : ulong { ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20 }
    [Flags] public enum NSEventPhase : ulong { None = 0, Began = 1, Stationary = 2, Changed = 4, Ended = 8, Cancelled = 16, MayBegin = 32 }
    public enum NSEventType : ulong { LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMoved = 5, MouseEntered = 8, MouseExited = 9, KeyDown = 10, KeyUp = 11, ScrollWheel = 22 }
    public enum NSFocusRingType : ulong { Default = 0, None = 1, Exterior = 2 }
    public enum NSImageAlignment : ulong { Center = 0, Top, TopLeft, TopRight, Left, Bottom, BottomLeft, BottomRight, Right }
    public enum NSImageFrameStyle : ulong { None = 0, Photo, GrayBezel, Groove, Button }
    public enum NSImageScale : ulong { ProportionallyDown = 0, AxesIndependently, None, ProportionallyUpOrDown }
    /// <summary>
    /// Only these nine virtual key codes are named. AppKit's key set is much larger, so codes for
    /// letters, digits and function keys must be compared as raw numbers against this stub.
    /// </summary>
    public enum NSKey : ulong { Return = 0x24, Tab = 0x30, Space = 0x31, Delete = 0x33, Escape = 0x35, LeftArrow = 0x7B, RightArrow = 0x7C, DownArrow = 0x7D, UpArrow = 0x7E }
    public enum NSLayoutAttribute : long { NoAttribute = 0, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY, Baseline, LastBaseline = Baseline, FirstBaseline }
    public enum NSLayoutConstraintOrientation : long { Horizontal = 0, Vertical = 1 }
    public enum NSLayoutPriority : int { Required = 1000, DefaultHigh = 750, DragThatCanResizeWindow = 510, WindowSizeStayPut = 500, DragThatCannotResizeWindow = 490, DefaultLow = 250, FittingSizeCompression = 50 }
    // EqualTo is not a Xamarin name; the app's code uses it beside Equal.
    public enum NSLayoutRelation : long { LessThanOrEqual = -1, Equal = 0, EqualTo = 0, GreaterThanOrEqual = 1 }
    public enum NSLigatureType : long { None = 0, Default = 1, All = 2 }
    public enum NSLineBreakMode : ulong { ByWordWrapping = 0, CharWrapping, Clipping, TruncatingHead, TruncatingTail, TruncatingMiddle }
    public enum NSLineCapStyle : ulong { Butt = 0, Round, Square }
    public enum NSLineJoinStyle : ulong { Miter = 0, Round, Bevel }
    public enum NSMatrixMode : ulong { Radio = 0, Highlight, List, Track }
    public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }
    public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1, Semitransient = 2 }
    public enum NSProgressIndicatorStyle : ulong { Bar = 0, Spinning = 1 }
    public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge, MaxXEdge, MaxYEdge }
    public enum NSScrollElasticity : long { Automatic = 0, None, Allowed }
    public enum NSScrollerStyle : long { Legacy = 0, Overlay }
    public enum NSSegmentSwitchTracking : ulong { SelectOne = 0, SelectAny, Momentary, MomentaryAccelerator }
    [Flags] public enum NSSpellingState : long { None = 0, Spelling = 1, Grammar = 2 }
    public enum NSSplitViewDividerStyle : long { Thick = 1, Thin, PaneSplitter }
    public enum NSStackViewGravity : long { Top = 1, Leading = 1, Center = 2, Bottom = 3, Trailing = 3 }
    public enum NSStatusItemLength { Variable = -1, Square = -2 }
    public enum NSTabViewType : ulong { NSTopTabsBezelBorder = 0, NSNoTabsBezelBorder = 4, NSNoTabsLineBorder = 5, NSNoTabsNoBorder = 6, NoTabsNoBorder = 6 }
    [Flags] public enum NSTableColumnResizing : ulong { None = 0, Autoresizing = 1, UserResizingMask = 2 }
    public enum NSTableViewColumnAutoresizingStyle : ulong { None = 0, Uniform, Sequential, ReverseSequential, LastColumnOnly, FirstColumnOnly }
    [Flags] public enum NSTableViewGridStyle : ulong { None = 0, SolidVerticalLine = 1, SolidHorizontalLine = 2, DashedHorizontalGridLine = 8 }
    public enum NSTableViewStyle : long { Automatic = 0, FullWidth, Inset, SourceList, Plain }
    public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }
    public enum NSTextLayoutOrientation : long { Horizontal = 0, Vertical }
    public enum NSTickMarkPosition : ulong { Below = 0, Above, Leading = 1, Trailing = 0 }
    public enum NSTitlePosition : ulong { NoTitle = 0, AboveTop, AtTop, BelowTop, AboveBottom, AtBottom, BelowBottom }
    [Flags] public enum NSTrackingAreaOptions : ulong { MouseEnteredAndExited = 1, MouseMoved = 2, CursorUpdate = 4, ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20, ActiveInActiveApp = 0x40, ActiveAlways = 0x80, AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400 }
    [Flags] public enum NSUnderlineStyle : long { None = 0, Single = 1, Thick = 2, Double = 9 }
    public enum NSUserInterfaceLayoutOrientation : long { Horizontal = 0, Vertical = 1 }
    [Flags] public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }
    [Flags] public enum NSWindowStyle : ulong { Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, FullSizeContentView = 1 << 15 }
    public enum NSWindowTitleVisibility : long { Visible = 0, Hidden = 1 }
    public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }
    [Flags] public enum NSWorkspaceIconCreationOptions : ulong { NSExcludeQuickDrawElements = 1 << 1, NSExclude10_4Elements = 1 << 2 }
    
}
