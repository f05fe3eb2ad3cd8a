/*
 * Lays out one navigation entry: a CapsuleButton pinned to the top, bottom and leading edges with
 * a 10-point gap at the trailing edge, plus a 7×7 rounded badge vertically centered in the view.
 * The badge's horizontal position comes from a leading constraint that the Collapsed setter
 * rebuilds from the button's intrinsic width. The remaining properties forward to the button or
 * the badge.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using AppKit;
using CoreGraphics;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
   public class NavMenuItemView : NSView
   {
      /// <summary>
      /// Replaced on each Collapsed change; until Collapsed is first set, the badge has no
      /// horizontal constraint.
      /// </summary>
      NSLayoutConstraint _badgeLeadingConstraint;
      CapsuleButton _button;
      RoundedNSView _badge;
      ImageType _imageType;

      public NavMenuItemView()
      {
         // Turned off so the parent's constraints, not the autoresizing mask, place this view.
         this.TranslatesAutoresizingMaskIntoConstraints = false;
         this.Initialize();
      }

      private void Initialize()
      {
         _button = new CapsuleButton();
         _badge = new RoundedNSView()
         {
            CornerRadius = LayoutParams.FromLTRB(7f),
            BackgroundColor = NSColor.Clear
         };

         this.AddSubview(_button);
         this.AddSubview(_badge);
         // The badge gets only its center and size here; its leading edge is added in the
         // Collapsed setter.
         this.AddConstraints(new[] {

             NSLayoutConstraint.Create(_badge, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                 NSLayoutAttribute.CenterY, 1, 0),
             NSLayoutConstraint.Create(_badge, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 7f),
             NSLayoutConstraint.Create(_badge, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 7f),

             NSLayoutConstraint.Create(this._button, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this,
                 NSLayoutAttribute.Top, 1, 0),
             NSLayoutConstraint.Create(this._button, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this,
                 NSLayoutAttribute.Leading, 1, 0f),

             NSLayoutConstraint.Create(this._button, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this,
                 NSLayoutAttribute.Trailing, 1, -10f),

             NSLayoutConstraint.Create(this._button, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this,
                 NSLayoutAttribute.Bottom, 1, 0f)

         });
      }


      #region Public Properties

      public IObservable<System.Reactive.Unit> ButtonClick
      {
         // Click stream taken from the button through the AsObservable helper.
         get { return _button.AsObservable(); }
      }

      public bool Collapsed
      {
         get { return this._button.Collapsed; }
         set
         {
            if (_button == null)
            {
               return;
            }

            // Collapsing first, so the intrinsic width read below is the new width.
            _button.Collapsed = value;

            if (_badgeLeadingConstraint != null)
            {
               // The old leading constraint is removed before a new one is added, so two leading
               // rules never compete.
               this.RemoveConstraint(_badgeLeadingConstraint);
            }

            // Puts the badge at the button's intrinsic right edge; with default CapsuleButton
            // settings, collapsed to image-only, that is 42 points from the button's leading edge.
            _badgeLeadingConstraint =
               NSLayoutConstraint.Create(this._badge, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this._button,
                  NSLayoutAttribute.Leading, 1, this._button.IntrinsicContentSize.Width);

            this.AddConstraint(_badgeLeadingConstraint);
         }
      }

      public bool Selected
      {
         get { return this._button.Selected; }
         set
         {
            if (_button == null)
            {
               return;
            }

            _button.Selected = value;
            this.NeedsDisplay = true;
         }
      }

      public string Title { get { return _button.Title; } set { _button.Title = value; } }

      public ImageType Icon
      {
         get { return this._imageType; }
         // Looks the image up in Images.Assets by type and gives it to the button.
         set { this._imageType = value; _button.Image = Images.Assets[this._imageType]; }
      }

      public NSColor BadgeBackgroundColor { get { return this._badge.BackgroundColor; } set { _badge.BackgroundColor = value; this.NeedsDisplay = true; } }

      #endregion Public Properties
      #region Disposable
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The button and badge are disposed and then the fields are nulled.
            this._button?.Dispose();
            this._badge?.Dispose();
         }

         _button = null;
         _badge = null;

         base.Dispose(disposing);
      }
      #endregion
   }
}
