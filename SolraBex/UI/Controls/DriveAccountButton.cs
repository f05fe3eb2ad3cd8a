/*
 * Shows the signed-in account as a button with a circular avatar, the bold right-aligned account
 * name and a small chevron, and pops up the application menu when clicked. The constructor stores
 * the view model, then Initialize takes the menu from the MenuBarController registered with Splat
 * and subscribes to the account's AvatarPath and AccountName, which set Image and Title on the
 * main thread. The Image setter caps the picture's size. IntrinsicContentSize and DrawRect both
 * measure the title with the same cached UsernameStyle. DrawRect lays out avatar, text and chevron
 * from left to right.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static Amazon.CloudDrive.Constants;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.Controls
{
    public class DriveAccountButton : BaseDriveButton
    {
        readonly DriveWindowViewModel _viewModel;
        CompositeDisposable _scope;

        /// <summary>
        /// Built on the first read of UsernameStyle and then kept, so FontSize or TextColor set
        /// after the first measurement or draw no longer change the title's look.
        /// </summary>
        NSStringAttributes _usernameStyle;
        NSStringAttributes UsernameStyle => _usernameStyle ??
                                            (_usernameStyle = new NSStringAttributes
                                            {
                                                Font = NSFont.BoldSystemFontOfSize(FontSize),
                                                ForegroundColor = TextColor,
                                                ParagraphStyle = new NSMutableParagraphStyle
                                                {
                                                    Alignment = NSTextAlignment.Right
                                                }
                                            });


        public DriveAccountButton(DriveWindowViewModel viewModel)
        {
            // _viewModel must be assigned before Initialize, because WireEvents subscribes to its
            // AccountInfo.
            _viewModel = viewModel;
            Initialize();
        }

        public float OuterPadding { get; set; }
        public float ContentPadding { get; set; }
        public float FontSize { get; set; }
        public NSColor TextColor { get; set; }

        public override NSImage Image
        {
            get => base.Image;
            set
            {
                base.Image = value;
                // Each side is capped at 36 on its own, so a 48x30 image becomes 36x30 and a 20x20
                // image stays as it is; the aspect ratio changes whenever only one side is capped.
                var size = new CGSize(NMath.Min(Image.Size.Width, 36), NMath.Min(Image.Size.Height, 36));
                base.Image.Size = size;
            }
        }

        public override CGSize IntrinsicContentSize
        {
            get
            {
                // Height comes from the image alone. Width is a fixed 16 plus image, title, two
                // outer paddings and one content padding: with an image 36 wide, a title 80 wide,
                // OuterPadding 8 and ContentPadding 6, the size is 16+36+80+16+6 = 154 wide by 36
                // high.
                var height = (nfloat)0;
                var width = (nfloat)16;

                width += Image?.Size.Width ?? 0;
                height += Image?.Size.Height ?? 0;

                var titleSize = new NSString(Title).StringSize(UsernameStyle);

                width += titleSize.Width;
                width += 2 * OuterPadding + ContentPadding;

                return new CGSize(width, height);
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Positions are computed from dirtyRect, not Bounds. Without an image x stays 0, so
            // the text then starts at ContentPadding.
            var x = (nfloat)0;
            var y = (nfloat)0;

            if (Image != null)
            {
                x = dirtyRect.X + OuterPadding;
                // Centres vertically and rounds up: a rect 40 high with an image 36 high gives a y
                // offset of 2.
                y = dirtyRect.Y + NMath.Ceiling((dirtyRect.Height - Image.Size.Height) / 2);

                var context = NSGraphicsContext.CurrentContext.CGContext;

                context.SaveState();
                // Radii of half the width and height make the clip an ellipse, a circle for a
                // square avatar. The 4-wide stroke is centred on the clipped path, so only its
                // inner 2 points show as a ring.
                var path = NSBezierPath.FromRoundedRect(new CGRect(x, y, Image.Size.Width, Image.Size.Height),
                    Image.Size.Width / 2, Image.Size.Height / 2);
                path.AddClip();

                Image.Draw(new CGRect(x, y, Image.Size.Width, Image.Size.Height));
                context.SetStrokeColor(UIExtensions.CloudDriveBlue.CGColor);
                path.LineWidth = 4;
                path.Stroke();
                // Restoring the state drops the clip, so the title and chevron are not cut to the
                // avatar's shape.
                context.RestoreState();
            }

            var textHeight = (nfloat)0;
            var textSize = CGSize.Empty;

            if (!string.IsNullOrEmpty(Title))
            {
                textSize = new NSString(Title).StringSize(UsernameStyle);
                var textX = x + (Image?.Size.Width ?? 0) + ContentPadding;
                // Despite its name, textHeight holds the text's y origin. It stays 0 when the
                // title is empty, which puts the chevron at y = (0 - 5) / 2 = -2.5.
                textHeight = dirtyRect.Y + NMath.Ceiling((dirtyRect.Height - textSize.Height) / 2);
                var text = new NSAttributedString(Title, UsernameStyle);
                text.DrawString(new CGRect(textX, textHeight, textSize.Width, textSize.Height));
            }

            // The chevron starts OuterPadding + 4 in from the right edge and is centred on the
            // text line, taking its height as 5.
            var disclosurePoint = new CGPoint(dirtyRect.Width - OuterPadding - 4,
                textHeight + (textSize.Height - 5) / 2);
            DrawDisclosure(disclosurePoint);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent),"[NullGuard] theEvent is null.");
            }

            // The menu's right edge sits 2 points inside the button's right edge, at a y 5 points
            // past the bounds' height. Base MouseDown is not called.
            Menu.PopUpMenu(null,
                new CGPoint(Bounds.Width - Menu.Size.Width - 2, Bounds.Height + 5), this);
        }

        void Initialize()
        {
            // The cell and the view share the same menu instance from the service.
            var menuBarController = Locator.Current.GetService<MenuBarController>();
            Cell.Menu = Menu = menuBarController.AppMenu;
            WireEvents();
        }

        void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Values move to the main thread before they touch Image, since they change view
            // state. _scope collects both subscriptions.
            _viewModel.AccountInfo.ObservableForPropertyValue(x => x.AvatarPath)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(path =>
                {
                    // A null path shows the placeholder. A path that makes the NSImage constructor
                    // throw is logged and also falls back to the placeholder.
                    if (path == null)
                    {
                        Image = Images.Assets[ImageType.AvatarPlaceholder];
                        return;
                    }

                    try
                    {
                        Image = new NSImage(path);
                    }
                    catch (Exception e)
                    {
                        App.Logger.Error(e, "Failling back to the default profile image");
                        Image = Images.Assets[ImageType.AvatarPlaceholder];
                    }
                })
                .WithScope(_scope);

            _viewModel.AccountInfo.ObservableForPropertyValue(x => x.AccountName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(accountName => Title = accountName ?? string.Empty)
                .WithScope(_scope);
        }


        void DrawDisclosure(CGPoint at)
        {
            NSGraphicsContext.CurrentContext.CGContext.SaveState();

            // The translation makes the chevron's points relative to at. Saving and restoring
            // keeps the translation and stroke colour out of later drawing.
            NSGraphicsContext.CurrentContext.CGContext.TranslateCTM(at.X, at.Y);
            NSColor blueGray = NSColor.FromRgba((nfloat)0.396f, (nfloat)0.463f, (nfloat)0.541f, 1);
            var path = new NSBezierPath();
            // The three points form a caret 8 wide and 4 tall, offset by half a point on each
            // axis.
            path.MoveTo(new CGPoint(.5f, .5f));
            path.LineTo(new CGPoint(4.5f, 4.5f));
            path.LineTo(new CGPoint(8.5f, .5f));
            blueGray.SetStroke();
            path.LineWidth = 2;
            path.LineCapStyle = NSLineCapStyle.Round;
            path.LineJoinStyle = NSLineJoinStyle.Round;
            path.Stroke();

            NSGraphicsContext.CurrentContext.CGContext.RestoreState();
        }
    }
}
