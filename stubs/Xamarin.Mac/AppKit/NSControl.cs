// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): controls and cells.
// Controls keep their values; PerformClick plays a user's click: the state advances as AppKit does,
// then Activated is raised and the action selector is sent to the target ([Export] dispatch).
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(string aString) { Title = aString; }
        public NSCell(IntPtr handle) : base(handle) { }
        public NSCell(NSCoder coder) : base(coder) { }

        public virtual string Title { get; set; } = string.Empty;
        /// <summary>
        /// The attributed title keeps only its text in this stub: setting it drops every attribute
        /// (font, colour), and reading it gives a plain string built from Title, unlike AppKit,
        /// which keeps the attributes set.
        /// </summary>
        public virtual NSAttributedString AttributedTitle { get => new NSAttributedString(Title); set => Title = value?.Value; }
        public virtual string StringValue { get; set; } = string.Empty;
        /// <summary>
        /// As with AttributedTitle, only the text survives here: AppKit keeps the attributes of the
        /// attributed string value, while this stub rebuilds a plain one from StringValue.
        /// </summary>
        public virtual NSAttributedString AttributedStringValue { get => new NSAttributedString(StringValue); set => StringValue = value?.Value; }
        public virtual NSCellStateValue State { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual bool UsesSingleLineMode { get; set; }
        public virtual bool Wraps { get; set; }
        public virtual bool TruncatesLastVisibleLine { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool ImageDimsWhenDisabled { get; set; }
        public virtual NSMenu Menu { get; set; }
        public virtual NSFont Font { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSView ControlView { get; set; }
        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
        /// <summary>
        /// Drawing draws no border or bezel and only calls the interior drawing, which is empty, so
        /// nothing is drawn in this stub, unlike AppKit, which draws the cell's frame and contents.
        /// </summary>
        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) => DrawInteriorWithFrame(cellFrame, inView);
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        /// <summary>
        /// The title rectangle is the bounds unchanged here, whereas AppKit insets it for a text
        /// cell's border.
        /// </summary>
        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(IntPtr handle) : base(handle) { }
        public NSActionCell(NSCoder coder) : base(coder) { }

        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public event EventHandler Activated;

        // A click on the cell (e.g. one radio cell of an NSMatrix).
        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled)
            {
                return;
            }

            OnClicked();
            Activated?.Invoke(this, EventArgs.Empty);
            NSControl.SendAction(Target, Action, this);
            (ControlView as NSMatrix)?.CellClicked(this);
        }

        internal virtual void OnClicked() { }
    }

    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell() { }
        public NSButtonCell(IntPtr handle) : base(handle) { }
        public NSButtonCell(NSCoder coder) : base(coder) { }

        internal NSButtonType ButtonType { get; private set; } = NSButtonType.MomentaryPushIn;
        public virtual bool AllowsMixedState { get; set; }
        public virtual void SetButtonType(NSButtonType aType) => ButtonType = aType;

        // The state a click moves to (AppKit: Off -> On -> Mixed (when allowed) -> Off).
        public virtual nint NextState =>
            State == NSCellStateValue.Off ? (nint)(long)NSCellStateValue.On
            : State == NSCellStateValue.On && AllowsMixedState ? (nint)(long)NSCellStateValue.Mixed
            : (nint)(long)NSCellStateValue.Off;

        internal bool Toggles => ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio
            || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.OnOff;

        internal override void OnClicked()
        {
            if (ButtonType == NSButtonType.Radio)
            {
                State = NSCellStateValue.On;
            }
            else if (Toggles)
            {
                State = (NSCellStateValue)(long)NextState;
            }
        }
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(IntPtr handle) : base(handle) { }
        public NSTextFieldCell(NSCoder coder) : base(coder) { }

        public virtual NSColor TextColor { get; set; }
    }

    public class NSDatePickerCell : NSActionCell
    {
        public virtual NSDate DateValue { get; set; }
    }

    public class NSControl : NSView
    {
        NSCell cell;

        public NSControl() { }
        public NSControl(CGRect frameRect) : base(frameRect) { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }

        internal virtual NSCell CreateCell() => new NSActionCell();

        public virtual NSCell Cell
        {
            get
            {
                if (cell == null)
                {
                    cell = CreateCell();
                    cell.ControlView = this;
                }

                return cell;
            }
            set
            {
                cell = value;
                if (value != null)
                {
                    value.ControlView = this;
                }
            }
        }

        public virtual string StringValue { get => Cell.StringValue; set => Cell.StringValue = value ?? string.Empty; }
        public virtual NSAttributedString AttributedStringValue { get => Cell.AttributedStringValue; set => Cell.AttributedStringValue = value; }
        public virtual int IntValue { get => (int)DoubleValue; set => DoubleValue = value; }

        public virtual double DoubleValue
        {
            get => double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;
            set => StringValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }
        public virtual NSTextAlignment Alignment { get; set; }
        public virtual NSLineBreakMode LineBreakMode { get => Cell.LineBreakMode; set => Cell.LineBreakMode = value; }
        public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }
        public virtual bool Highlighted { get; set; }
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public event EventHandler Activated;

        /// <summary>
        /// Nothing is resized in this stub: the frame stays as it was, unlike AppKit, which sets
        /// the control's size to its cell's minimum size.
        /// </summary>
        public virtual void SizeToFit() { }
        /// <summary>
        /// Always reports that editing was aborted, even with no field editor; AppKit returns false
        /// when there was no field editor to abort.
        /// </summary>
        public virtual bool AbortEditing() => true;

        // A user's click: nothing happens on a disabled control.
        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled)
            {
                return;
            }

            OnClicked();
            SendActionNow();
        }

        internal virtual void OnClicked() { }

        internal void SendActionNow()
        {
            Activated?.Invoke(this, EventArgs.Empty);
            SendAction(Target, Action, this);
        }

        // Sends a selector to the target; with no target, along the key window's responder chain to the app.
        internal static bool SendAction(NSObject target, Selector action, NSObject sender)
        {
            if (action == null)
            {
                return false;
            }

            if (target == null)
            {
                return NSApplication.SharedApplication.SendAction(action, null, sender);
            }

            if (!SelectorDispatch.CanInvoke(target, action))
            {
                return false;
            }

            SelectorDispatch.Invoke(target, action, sender);
            return true;
        }
    }

    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(CGRect frameRect) : base(frameRect) { }
        public NSButton(IntPtr handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }

        internal override NSCell CreateCell() => new NSButtonCell();

        public new NSButtonCell Cell { get => (NSButtonCell)base.Cell; set => base.Cell = value; }
        public virtual string Title { get => Cell.Title; set => Cell.Title = value ?? string.Empty; }
        public virtual NSAttributedString AttributedTitle { get => Cell.AttributedTitle; set => Cell.AttributedTitle = value; }
        public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }
        public virtual NSCellStateValue State { get => Cell.State; set => Cell.State = value; }
        public virtual bool AllowsMixedState { get => Cell.AllowsMixedState; set => Cell.AllowsMixedState = value; }
        public virtual bool Bordered { get; set; } = true;
        public virtual NSCellImagePosition ImagePosition { get; set; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual NSBezelStyle BezelStyle { get; set; }
        public virtual string KeyEquivalent { get; set; } = string.Empty;
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual void SetButtonType(NSButtonType aType) => Cell.SetButtonType(aType);

        // A radio button clicked on turns off the radio buttons beside it that send the same action: AppKit makes
        // them one group.
        internal override void OnClicked()
        {
            Cell.OnClicked();
            if (Cell.ButtonType == NSButtonType.Radio && Action != null && Superview != null)
            {
                foreach (NSButton other in Superview.Subviews.OfType<NSButton>().Where(b => b != this && b.Cell.ButtonType == NSButtonType.Radio && Action.Equals(b.Action)))
                {
                    other.State = NSCellStateValue.Off;
                }
            }
        }

        // A press: the button tracks the mouse until it is released over it, then clicks; the release is not
        // passed on (the event tells the one pressing), as in AppKit.
        public override void MouseDown(NSEvent theEvent)
        {
            theEvent.Tracked = true;
            PerformClick(this);
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField() { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }
        public NSTextField(IntPtr handle) : base(handle) { }
        public NSTextField(NSCoder coder) : base(coder) { }

        internal override NSCell CreateCell() => new NSTextFieldCell();
        public virtual string PlaceholderString { get; set; }

        public virtual bool Editable { get; set; } = true;
        public virtual bool Selectable { get; set; } = true;
        public virtual bool Bordered { get; set; }
        public virtual bool Bezeled { get; set; } = true;
        public virtual bool DrawsBackground { get; set; }
        public virtual NSColor TextColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual nint MaximumNumberOfLines { get; set; }
        public event EventHandler Changed;
        public event EventHandler EditingEnded;

        // Plays a user typing into the field: the value changes and Changed is raised.
        public void TypeText(string text)
        {
            if (!Enabled || !Editable)
            {
                return;
            }

            StringValue = text;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        // Plays the user leaving the field (Return sends the action too, as AppKit does).
        public void EndEditing(bool pressedReturn)
        {
            EditingEnded?.Invoke(this, EventArgs.Empty);
            if (pressedReturn)
            {
                SendActionNow();
            }
        }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSComboBox : NSTextField
    {
    }

    public class NSComboBoxDataSource : NSObject
    {
        public virtual nint ItemCount(NSComboBox comboBox) => 0;
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }
        public NSImageView(IntPtr handle) : base(handle) { }
        public NSImageView(NSCoder coder) : base(coder) { }

        public virtual NSImage Image { get; set; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual NSImageAlignment ImageAlignment { get; set; }
        public virtual NSImageFrameStyle ImageFrameStyle { get; set; }
        public virtual bool Animates { get; set; }
        public override CGSize IntrinsicContentSize => Image?.Size ?? base.IntrinsicContentSize;
    }

    public class NSSlider : NSControl
    {
        public NSSlider() { }
        public NSSlider(CGRect frameRect) : base(frameRect) { }

        public virtual double MinValue { get; set; }
        public virtual double MaxValue { get; set; } = 1;
        public virtual nint TickMarksCount { get; set; }
        public virtual bool AllowsTickMarkValuesOnly { get; set; }
        public virtual NSTickMarkPosition TickMarkPosition { get; set; }

        public override double DoubleValue
        {
            get => base.DoubleValue;
            set => base.DoubleValue = Math.Max(MinValue, Math.Min(MaxValue, value));
        }
    }

    public class NSSegmentedControl : NSControl
    {
        readonly Dictionary<nint, string> labels = new Dictionary<nint, string>();

        public virtual nint SegmentCount { get; set; }
        public virtual nint SelectedSegment { get; set; } = -1;
        public virtual NSSegmentSwitchTracking TrackingMode { get; set; }
        public virtual void SetLabel(string label, nint segment) => labels[segment] = label;
        public virtual string GetLabel(nint segment) => labels.GetValueOrDefault(segment);

        // A user's click on a segment: it becomes the selected one and the action is sent.
        internal void ClickSegment(nint segment)
        {
            SelectedSegment = segment;
            SendActionNow();
        }
    }

    // The selection is one of the menu's items (the first one until another is selected), as in AppKit.
    public class NSPopUpButton : NSButton
    {
        NSMenuItem selected;

        public NSPopUpButton() { Menu = new NSMenu(); }

        public virtual NSMenuItem SelectedItem =>
            selected != null && selected.Menu == Menu ? selected : Menu.Items.FirstOrDefault(i => !i.IsSeparatorItem);

        public virtual nint IndexOfSelectedItem => SelectedItem == null ? -1 : Menu.IndexOf(SelectedItem);
        public virtual string TitleOfSelectedItem => SelectedItem?.Title;

        public virtual void AddItem(string title) => Menu.AddItem(new NSMenuItem(title));

        public virtual void AddItems(string[] itemTitles)
        {
            foreach (string t in itemTitles ?? new string[0])
            {
                AddItem(t);
            }
        }

        public virtual void RemoveAllItems() => Menu.RemoveAllItems();
        public virtual void SelectItem(nint index) => selected = Menu.ItemAt(index);
        public virtual void SelectItem(string title) => selected = Menu.Items.FirstOrDefault(i => i.Title == title);
        public virtual void SelectItem(NSMenuItem item) => selected = item;
        public override string Title { get => TitleOfSelectedItem ?? base.Title; set => base.Title = value; }

        // A click opens the menu; the item chosen becomes the selection and its own action, else the button's, is sent.
        public override void PerformClick(NSObject sender)
        {
            if (Enabled && Menu.Track() is NSMenuItem chosen)
            {
                selected = chosen;
                if (chosen.HasAction)
                {
                    chosen.PerformClick();
                }
                else
                {
                    SendActionNow();
                }
            }
        }
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator() { }
        public NSProgressIndicator(CGRect frameRect) : base(frameRect) { }
        public NSProgressIndicator(IntPtr handle) : base(handle) { }
        public NSProgressIndicator(NSCoder coder) : base(coder) { }

        public virtual bool Indeterminate { get; set; } = true;
        public virtual NSProgressIndicatorStyle Style { get; set; }
        public virtual bool IsDisplayedWhenStopped { get; set; } = true;
        public virtual bool UsesThreadedAnimation { get; set; }
        public virtual bool Bezeled { get; set; } = true;
        public virtual double DoubleValue { get; set; }
        public virtual double MinValue { get; set; }
        public virtual double MaxValue { get; set; } = 100;
        public bool Animating { get; private set; }
        public virtual void StartAnimation(NSObject sender) => Animating = true;
        public virtual void StopAnimation(NSObject sender) => Animating = false;
        public virtual void SizeToFit() => SetFrameSize(Style == NSProgressIndicatorStyle.Spinning ? new CGSize(32, 32) : new CGSize(Frame.Width, 20));
    }

    public class NSDatePicker : NSControl
    {
        public virtual NSDate DateValue { get; set; }
        public virtual bool Bezeled { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual NSColor TextColor { get; set; }
        public virtual NSDatePickerElementFlags DatePickerElements { get; set; }
        public virtual NSDatePickerMode DatePickerMode { get; set; }
        public virtual NSDatePickerStyle DatePickerStyle { get; set; }
        public virtual NSDatePickerCellDelegate Delegate { get; set; }

        // Plays the user picking a date: the delegate may adjust it, then the action is sent.
        public void PickDate(NSDate proposed)
        {
            NSDate value = proposed;
            // The delegate gets a new cell holding only the current date and a time interval of 0,
            // not the picker's own cell, which is what AppKit passes.
            Delegate?.ValidateProposedDateValue(new NSDatePickerCell { DateValue = DateValue }, ref value, 0);
            DateValue = value;
            SendActionNow();
        }
    }

    public class NSDatePickerCellDelegate : NSObject
    {
        public virtual void ValidateProposedDateValue(NSDatePickerCell aDatePickerCell, ref NSDate proposedDateValue, double proposedTimeInterval) { }
    }

    public class NSMatrix : NSControl
    {
        readonly NSCell[,] grid;

        public NSMatrix(CGRect frameRect, NSMatrixMode aMode, NSCell aCell, nint rowsHigh, nint colsWide) : base(frameRect)
        {
            Mode = aMode;
            grid = new NSCell[(int)rowsHigh, (int)colsWide];
            for (int r = 0; r < rowsHigh; r++)
            {
                for (int c = 0; c < colsWide; c++)
                {
                    NSCell cell = CopyCell(aCell);
                    cell.ControlView = this;
                    grid[r, c] = cell;
                }
            }

            if (aMode == NSMatrixMode.Radio && grid.Length > 0)
            {
                grid[0, 0].State = NSCellStateValue.On;
            }
        }

        static NSCell CopyCell(NSCell p)
        {
            // Only the title, font, mixed-state flag and button type are copied from the
            // prototype; state, image, target, action and enabled are not. Any other cell class
            // becomes a plain NSActionCell. AppKit copies the whole prototype cell.
            NSCell c = p is NSButtonCell b ? new NSButtonCell { AllowsMixedState = b.AllowsMixedState } : new NSActionCell();
            if (c is NSButtonCell nb && p is NSButtonCell pb)
            {
                nb.SetButtonType(pb.ButtonType);
            }

            c.Title = p?.Title ?? string.Empty;
            c.Font = p?.Font;
            return c;
        }

        public NSMatrixMode Mode { get; }
        public virtual bool AutoRecalculatesCellSize { get; set; }
        public virtual NSCell[] Cells => grid.Cast<NSCell>().ToArray();
        public NSCell this[nint row, nint column] => grid[(int)row, (int)column];

        internal void CellClicked(NSCell clicked)
        {
            if (Mode == NSMatrixMode.Radio)
            {
                foreach (NSCell c in grid)
                {
                    c.State = c == clicked ? NSCellStateValue.On : NSCellStateValue.Off;
                }
            }

            SendActionNow();
        }
    }

    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(CGRect frameRect) : base(frameRect) { }

        public virtual NSBorderType BorderType { get; set; }
        public virtual NSBoxType BoxType { get; set; }
        public virtual NSColor FillColor { get; set; }
        public virtual NSColor BorderColor { get; set; }
        public virtual nfloat BorderWidth { get; set; }
        public virtual nfloat CornerRadius { get; set; }
        public virtual NSTitlePosition TitlePosition { get; set; }
        public virtual string Title { get; set; } = string.Empty;
        public virtual NSView ContentView { get; set; }
    }
}
