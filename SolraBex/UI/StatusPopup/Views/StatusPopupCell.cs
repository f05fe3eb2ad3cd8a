/*
 * Renders one status row in a popup: an 18-point icon at the left, a message that is plain text or
 * a clickable link, an optional faded detail text, a right-aligned call-to-action link, and an
 * optional alternate action that appears only while the pointer is over the row. RefreshView
 * drives every update. It rebuilds the message, detail, CTA and alternate action in that order,
 * because each step anchors to views that earlier steps left in the fields. It then recomputes the
 * trailing limits that keep the texts from running into the buttons. Each optional subview is kept
 * with the constraint array that placed it, so a later refresh can remove exactly those
 * constraints before placing a new view. Clicks arrive through Rx subscriptions observed on the
 * ReactiveUI main-thread scheduler, and each is disposed before its button is replaced.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
   public class StatusPopupCell : NSView
   {
      [CanBeNull, ItemNotNull] private NSImageView _iconView;
      [CanBeNull, ItemNotNull] private NSView _messageView;
      /// <summary>
      /// Constraints added for the current message view, kept so the next UpdateMessage can remove
      /// them before adding the replacement's.
      /// </summary>
      [CanBeNull] private NSLayoutConstraint[] _messageViewConstraints;
      [CanBeNull, ItemNotNull] private NSTextField _detailView;
      [CanBeNull] private NSLayoutConstraint[] _detailConstraints;
      [CanBeNull, ItemNotNull] private DriveButton _ctaButton;
      [CanBeNull] private NSLayoutConstraint[] _ctaButtonConstraints;
      [CanBeNull, ItemNotNull] private DriveButton _alternateCtaButton;
      [CanBeNull] private NSLayoutConstraint[] _alternateCtaButtonConstraints;
      [CanBeNull, ItemNotNull] private NSTextField _ctaSeparator;
      [CanBeNull] private NSLayoutConstraint[] _ctaSeparatorConstraints;
      /// <summary>
      /// Upper bounds on the right edges of the detail and message texts, rebuilt by
      /// ReevaluateTrailingConstraints on every refresh.
      /// </summary>
      [CanBeNull] private NSLayoutConstraint[] _necessaryTrailingConstraints;
      [CanBeNull, ItemNotNull] private NSTrackingArea _trackingArea;
      [CanBeNull] private IDisposable _messageClickSubscription;
      [CanBeNull] private IDisposable _ctaClickSubscription;
      [CanBeNull] private IDisposable _alternateCtaClickSubscription;

      public StatusPopupCell()
      {
         Initialize();
      }

      private void Initialize()
      {
         // Turns off autoresizing-mask constraints so the cell's frame comes only from explicit
         // Auto Layout constraints.
         TranslatesAutoresizingMaskIntoConstraints = false;

         _iconView = new NSImageView
         {
            TranslatesAutoresizingMaskIntoConstraints = false,
            ImageScaling = NSImageScale.ProportionallyUpOrDown,
            Identifier = nameof(_iconView)
         };
         AddSubview(_iconView);
         // The icon is created once and never replaced. It is 18 by 18, vertically centred, with
         // its leading edge 20 points in from the cell's, so it spans 20 to 38 and the message
         // placed 10 points after it begins at 48.
         AddConstraints(new []{
            _iconView.CenteredVertically(this),
            _iconView.SameLeadingAs(this).Plus(20),
            _iconView.WithHeight(18),
            _iconView.WithWidth(18)
         });
      }

      private void UpdateMessage([NotNull] string message, [CanBeNull] Action messageClickAction)
      {
         // An empty text asserts and returns early, leaving the previous message view, its click
         // subscription and its constraints in place. RefreshView only rejects null, so an empty
         // status text reaches here and the rest of the refresh still runs against the old
         // message.
         if (String.IsNullOrEmpty(message))
         {
            System.Assume.ShouldNotHappen("Cannot update message without a message text");
            return;
         }

         // Tear down the previous message first: disposing the click subscription stops the old
         // action from firing, then the view is detached and disposed and its constraints dropped.
         _messageClickSubscription?.Dispose();
         _messageView?.RemoveFromSuperview();
         _messageView?.Dispose();
         _messageView = null;
         if (_messageViewConstraints != null)
         {
            RemoveConstraints(_messageViewConstraints);
            _messageViewConstraints = null;
         }

         // Without an action the message is a plain, non-selectable label; with one it becomes an
         // un-underlined 12-point hyperlink button, so both look alike but only the second reacts
         // to clicks.
         if (messageClickAction == null)
         {
            _messageView = new NSTextField
            {
               TranslatesAutoresizingMaskIntoConstraints = false,
               BackgroundColor = NSColor.Clear,
               Bordered = false,
               Editable = false,
               Selectable = false,
               Alignment = NSTextAlignment.Left,
               LineBreakMode = NSLineBreakMode.TruncatingMiddle,
               TextColor = UIExtensions.LightFontColor,
               Font = NSFont.SystemFontOfSize(12),
               Identifier = nameof(_messageView),
               StringValue = message,
               ToolTip = message
            };
            // Priority 1 makes the label the first thing Auto Layout shrinks horizontally when
            // space runs out, so a long message truncates in the middle instead of pushing the
            // buttons aside.
            _messageView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
         }
         else
         {
            var messageViewButton = DriveButton.HyperlinkButton(message);
            messageViewButton.TextUnderlineStyle = NSUnderlineStyle.None;
            messageViewButton.FontSize = 12;
            messageViewButton.ToolTip = message;
            messageViewButton.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Clicks are observed on RxApp's main-thread scheduler before messageClickAction runs.
            _messageClickSubscription = messageViewButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { messageClickAction(); });
            _messageView = messageViewButton;
         }

         // Only vertical centring and the left edge are fixed here; the right edge is bounded
         // later by ReevaluateTrailingConstraints once the other views exist.
         _messageViewConstraints = new []
         {
            _messageView.CenteredVertically(this),
            _messageView.ToTheRightOf(_iconView).Plus(10)
         };
         AddSubview(_messageView);
         AddConstraints(_messageViewConstraints);
      }

      private void UpdateDetails(string details)
      {
         // Relies on UpdateMessage having run first, because the detail's left edge is tied to the
         // message view.
         if (_messageView == null)
         {
            System.Assume.ShouldNotHappen("Details need to be displayed relatively to the message view");
            return;
         }

         // Null or empty details remove the field altogether rather than leaving an empty label,
         // so later code tests _detailView for null to know whether details are shown.
         if (String.IsNullOrEmpty(details))
         {
            _detailView?.RemoveFromSuperview();
            _detailView?.Dispose();
            _detailView = null;
            if (_detailConstraints != null)
            {
               RemoveConstraints(_detailConstraints);
               _detailConstraints = null;
            }
         }
         else
         {
            // The detail field is created once and reused. Its constraints are rebuilt on each
            // refresh, because the message view they anchor to is replaced.
            if (_detailView == null)
            {
               _detailView = new NSTextField
               {
                  TranslatesAutoresizingMaskIntoConstraints = false,
                  BackgroundColor = NSColor.Clear,
                  Bordered = false,
                  Editable = false,
                  Selectable = false,
                  Alignment = NSTextAlignment.Left,
                  LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                  TextColor = UIExtensions.FadedTextColor,
                  Font = NSFont.SystemFontOfSize(11),
                  Identifier = nameof(_detailView)
               };
               _detailView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
               AddSubview(_detailView);
            }

            if (_detailConstraints != null)
            {
               RemoveConstraints(_detailConstraints);
            }
            // The detail starts 5 points after the message's right edge.
            _detailConstraints = new[]
            {
               _detailView.CenteredVertically(this),
               _detailView.ToTheRightOf(_messageView).Plus(5)
            };
            AddConstraints(_detailConstraints);

            // The full text is also the tooltip, so middle-truncated details can still be read on
            // hover.
            _detailView.StringValue = _detailView.ToolTip = details;
         }
      }

      private void UpdateCta(string ctaText, [CanBeNull] Action cta)
      {
         // The CTA is always rebuilt from scratch, even when its text is unchanged.
         _ctaClickSubscription?.Dispose();
         _ctaButton?.RemoveFromSuperview();
         _ctaButton?.Dispose();
         _ctaButton = null;
         if (_ctaButtonConstraints != null)
         {
            RemoveConstraints(_ctaButtonConstraints);
            _ctaButtonConstraints = null;
         }
         
         // A non-empty text shows the button even when cta is null, and clicking it then does
         // nothing because of the null-conditional invoke. A null or empty text leaves the row
         // without a CTA.
         if (!String.IsNullOrEmpty(ctaText))
         {
            _ctaButton = DriveButton.HyperlinkButton(ctaText);
            _ctaButton.TextUnderlineStyle = NSUnderlineStyle.None;
            _ctaButton.FontSize = 12;
            _ctaClickSubscription = _ctaButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { cta?.Invoke(); });
            
            // The CTA's right edge sits 20 points inside the cell's, mirroring the icon's 20-point
            // left margin.
            _ctaButtonConstraints = new [] {
               _ctaButton.CenteredVertically(this),
               _ctaButton.SameTrailingAs(this).Plus(-20)
            };
            AddSubview(_ctaButton);
            AddConstraints(_ctaButtonConstraints);
         }
      }

      /// <summary>
      /// Functions same as the CTA, used for the dismiss alternate action.
      /// </summary>
      private void UpdateAlternateCta(string alternateCtaText, [CanBeNull] Action alternateCta)
      {
         // The separator and alternate button are torn down before the early return below, so a
         // refresh without an alternate action clears those from the previous refresh.
         _ctaSeparator?.RemoveFromSuperview();
         _ctaSeparator?.Dispose();
         _ctaSeparator = null;
         if (_ctaSeparatorConstraints != null)
         {
            RemoveConstraints(_ctaSeparatorConstraints);
            _ctaSeparatorConstraints = null;
         }

         _alternateCtaClickSubscription?.Dispose();
         _alternateCtaButton?.RemoveFromSuperview();
         _alternateCtaButton?.Dispose();
         _alternateCtaButton = null;
         if (_alternateCtaButtonConstraints != null)
         {
            RemoveConstraints(_alternateCtaButtonConstraints);
            _alternateCtaButtonConstraints = null;
         }

         // Unlike the CTA, the alternate action needs both a text and an action to be shown.
         if (String.IsNullOrEmpty(alternateCtaText) || alternateCta == null)
         {
            return;
         }

         _alternateCtaButton = DriveButton.TextButton(alternateCtaText);
         _alternateCtaButton.FontSize = 12;
         // Created hidden; ToggleDismiss reveals it, together with the separator, only while the
         // pointer is inside the tracking area.
         _alternateCtaButton.Hidden = true;
         _alternateCtaClickSubscription = _alternateCtaButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { alternateCta?.Invoke(); });
         AddSubview(_alternateCtaButton);

         // Reads _ctaButton as left by UpdateCta, which is why RefreshView calls UpdateCta first.
         // With a CTA, the order from the right is CTA, 2 points, the "|" separator, 2 points,
         // then the alternate button. Without a CTA, the alternate button takes the CTA's place 20
         // points from the right edge.
         if (_ctaButton != null)
         {
            _ctaSeparator = new NSTextField
            {
               TranslatesAutoresizingMaskIntoConstraints = false,
               BackgroundColor = NSColor.Clear,
               Bordered = false,
               Editable = false,
               Selectable = false,
               Alignment = NSTextAlignment.Left,
               LineBreakMode = NSLineBreakMode.TruncatingMiddle,
               TextColor = UIExtensions.LightGrey,
               Font = NSFont.SystemFontOfSize(12),
               Identifier = nameof(_ctaSeparator),
               StringValue = "|",
               Hidden = true
            };
            AddSubview(_ctaSeparator);
            _ctaSeparator.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            AddConstraints(_ctaSeparatorConstraints = new []
            {
               _ctaSeparator.CenteredVertically(this),
               _ctaSeparator.ToTheLeftOf(_ctaButton).Plus(-2)
            });

            AddConstraints(_alternateCtaButtonConstraints = new []
            {
               _alternateCtaButton.CenteredVertically(this),
               _alternateCtaButton.ToTheLeftOf(_ctaSeparator).Plus(-2)
            });
         }
         else
         {
            AddConstraints(_alternateCtaButtonConstraints = new []
            {
               _alternateCtaButton.CenteredVertically(this),
               _alternateCtaButton.SameTrailingAs(this).Plus(-20)
            });
         }
      }

      /// <summary>
      /// Sets less-than-or-equal bounds on the right edges of the detail and message texts so they
      /// truncate against whatever sits to their right. The previous set is removed first, since
      /// the views it refers to may have been replaced. For example, with a message and CTA but no
      /// detail, the first block is skipped and the message ends at most 1 point before the CTA.
      /// </summary>
      private void ReevaluateTrailingConstraints()
      {
         if (_necessaryTrailingConstraints != null)
         {
            RemoveConstraints(_necessaryTrailingConstraints);
         }
         
         var necessaryTrailingConstraints = new List<NSLayoutConstraint>();
         NSLayoutConstraint necessaryTrailingConstraint;
         // The detail is bounded by the nearest thing to its right: the alternate button if
         // present, else the CTA, else the cell edge minus 20.
         if (_detailView != null)
         {
            necessaryTrailingConstraint = _ctaButton == null
               ? _detailView.SameTrailingAs(this).OrLessThan().Plus(-20)
               : (_alternateCtaButton != null
                  ? _detailView.ToTheLeftOf(_alternateCtaButton).OrLessThan().Plus(-1)
                  : _detailView.ToTheLeftOf(_ctaButton).OrLessThan().Plus(-1));
            necessaryTrailingConstraints.Add(necessaryTrailingConstraint);
         }

         // When details and a CTA are both shown, none of the first three branches match, so the
         // message gets only the cell-edge bound at minus 20. Its position before the detail then
         // comes from the detail's own left constraint.
         if (_messageView != null)
         {
            if (_alternateCtaButton != null && _detailView == null)
            {
               necessaryTrailingConstraint = _messageView.ToTheLeftOf(_alternateCtaButton).OrLessThan().Plus(-1);
               necessaryTrailingConstraints.Add(necessaryTrailingConstraint);
            }
            else
            {
               if (_ctaButton != null && _detailView == null)
               {
                  necessaryTrailingConstraint = _messageView.ToTheLeftOf(_ctaButton).OrLessThan().Plus(-1);
                  necessaryTrailingConstraints.Add(necessaryTrailingConstraint);
               }
               else
               {
                  if (_ctaButton == null && _detailView != null)
                  {
                     necessaryTrailingConstraint = _messageView.ToTheLeftOf(_detailView).OrLessThan().Plus(-1);
                     necessaryTrailingConstraints.Add(necessaryTrailingConstraint);
                  }
                  else
                  {
                     necessaryTrailingConstraint = _messageView.SameTrailingAs(this).OrLessThan().Plus(-20);
                     necessaryTrailingConstraints.Add(necessaryTrailingConstraint);
                  }
               }
            }
         }

         AddConstraints(_necessaryTrailingConstraints = necessaryTrailingConstraints.ToArray());
         necessaryTrailingConstraints.Clear();
      }

      /// <summary>
      /// Shows or hides the alternate action and its separator together; does nothing when there is
      /// no alternate action.
      /// </summary>
      private void ToggleDismiss(bool show)
      {
         if (_alternateCtaButton != null)
         {
            _alternateCtaButton.Hidden = !show;
            if (_ctaSeparator != null)
            {
               _ctaSeparator.Hidden = !show;
            }
         }
      }

      public void RefreshView(string statusText, [CanBeNull] Action statusAction, [CanBeNull] string statusDetailText, [CanBeNull] string ctaText, [CanBeNull] Action cta, [CanBeNull] string alternateCtaText = null, [CanBeNull] Action alternateCta = null)
      {
         // Only null is rejected here; emptiness is handled inside UpdateMessage.
         if (statusText == null) throw new ArgumentNullException(nameof(statusText));
         UpdateMessage(statusText, statusAction);
         UpdateDetails(statusDetailText);
         UpdateCta(ctaText, cta);
         UpdateAlternateCta(alternateCtaText, alternateCta);
         // Must come last, because it reads every view field that the four updates above have just
         // set or cleared.
         ReevaluateTrailingConstraints();
         NeedsDisplay = true;
      }

      [CanBeNull]
      public NSImage Icon
      {
         set
         {
            // _iconView is null only after Dispose, so setting an icon on a disposed cell is
            // ignored.
            if (_iconView == null) return;
            _iconView.Image = value;
            NeedsDisplay = true;
         }
      }

      [NotNull]
      public NSColor DetailsColor
      {
         // Falls back to the faded colour, which is also the colour a newly created detail field
         // starts with.
         private get { return _detailView?.TextColor ?? UIExtensions.FadedTextColor; }
         set
         {
            // With no detail field the colour is dropped, not stored. A detail field created by a
            // later refresh starts faded again, so this must be set after RefreshView.
            if (_detailView == null) return;
            _detailView.TextColor = value;
            NeedsDisplay = true;
         }
      }

      public override void MouseEntered(NSEvent theEvent)
      {
         if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

         // Entering shows the alternate action whichever tracking area fired; exiting below hides
         // it only for this cell's own area.
         ToggleDismiss(true);
         base.MouseEntered(theEvent);
      }

      public override void MouseExited(NSEvent theEvent)
      {
         if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

         if (theEvent.TrackingArea == _trackingArea)
         {
            ToggleDismiss(false);
         }
         
         base.MouseExited(theEvent);
      }

      public override void UpdateTrackingAreas()
      {
         base.UpdateTrackingAreas();
         if (_trackingArea != null)
         {
            RemoveTrackingArea(_trackingArea);
         }

         // A fresh area covering the current Bounds replaces the old one each time AppKit calls
         // this, so hover detection follows size changes. ActiveAlways keeps it working even when
         // the window is not key.
         _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
         AddTrackingArea(_trackingArea);
      }

      protected override void Dispose(bool disposing)
      {
         // Subscriptions are disposed before the views whose clicks they observe. The references
         // below are cleared whether or not disposing is true.
         if (disposing)
         {
            _messageClickSubscription?.Dispose();
            _ctaClickSubscription?.Dispose();
            _alternateCtaClickSubscription?.Dispose();
            _iconView?.Dispose();
            _messageView?.Dispose();
            _detailView?.Dispose();
            _ctaButton?.Dispose();
            _ctaSeparator?.Dispose();
            _alternateCtaButton?.Dispose();
            _trackingArea?.Dispose();
         }

         _messageClickSubscription = null;
         _ctaClickSubscription = null;
         _iconView = null;
         _messageView = null;
         _messageViewConstraints = null;
         _detailView = null;
         _detailConstraints = null;
         _ctaButton = null;
         _ctaButtonConstraints = null;
         _necessaryTrailingConstraints = null;
         _ctaSeparatorConstraints = null;
         _alternateCtaButtonConstraints = null;
         _trackingArea = null;
         base.Dispose(disposing);
      }
   }
}
