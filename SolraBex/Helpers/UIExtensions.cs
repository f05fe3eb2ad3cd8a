/*
 * Provides shared AppKit and Core Animation helpers for the UI. It covers an appearance check,
 * command factories resolved from the Splat locator, file-type icons, a text dump of a view tree,
 * ready-made opacity, position and rotation animations with a layer to host them, button and text
 * styling, and a palette of named colors. Every member is static. The shared pieces are the
 * IEnvironment looked up at type initialization, IconMap (which the icon helpers consult) and
 * FromHex (which both the palette and the styling methods use to build colors). The animation
 * factories return unattached animations, which LayerRenderedWithAnimatingImage then attaches to a
 * new layer built from an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Amazon.CloudDrive.Controls;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using AppKit;
using Autofac;
using Autofac.Core;
using CoreGraphics;
using CoreAnimation;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;
using ReactiveUI;
using Serilog;
using Splat;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.Helpers
{
    public static class UIExtensions
    {
        /// <summary>
        /// Resolved once, during type initialization, not on each call, so IEnvironment must be
        /// registered with the locator before this class is first used. Because this property is
        /// named Environment, the class must spell out System.Environment for the framework type,
        /// as PrintControlHierarchy does for NewLine.
        /// </summary>
        private static IEnvironment Environment { get; } =
            Locator.Current.GetService<IEnvironment>();
        
        /// <summary>
        /// Maps the key strings returned by MimeMapping.GetIconMapping to icon assets. Lookups use
        /// the default, case-sensitive string comparer, so a key must match exactly.
        /// </summary>
        private static readonly Dictionary<string, ImageType> IconMap = new Dictionary<string, ImageType>
        {
            {"xls_file", ImageType.Excel18},
            {"app_file", ImageType.Exe18},
            {"default", ImageType.FileDarkGray18},
            {"markup_file", ImageType.Html18},
            {"img_file", ImageType.ImageDarkGray22},
            {"mp3_file", ImageType.Music18},
            {"pdf_file", ImageType.Pdf18},
            {"ppt_file", ImageType.Powerpoint18},
            {"txt_file", ImageType.Text18},
            {"vid_file", ImageType.VideoDarkGray18},
            {"doc_file", ImageType.Word18},
            {"zip_file", ImageType.Zip18}
        };
        
        /// <summary>
        /// A user-defaults entry that is present decides the result on its own, and the appearance
        /// API is asked only when that entry is missing.
        /// </summary>
        public static bool IsDarkMode()
        {
            // Systems older than Mojave are always reported as light, without reading any setting.
            if (Environment.OSVersion < Constants.Mojave)
            {
                return false;
            }

            // StringForKey yields null when the key is absent.
            var appearanceName = NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle");

            // The null-conditional call gives a bool?, so ?? falls back only on null. A present
            // value without "Dark" returns false without consulting NSAppearance. When the key is
            // missing, the current appearance is matched against Aqua and DarkAqua, and only a
            // DarkAqua match counts as dark.
            return appearanceName?.Contains("Dark", StringComparison.OrdinalIgnoreCase) ??
                   NSAppearance.CurrentAppearance.FindBestMatch(new[] {NSAppearance.NameAqua, NSAppearance.NameDarkAqua}) ==
                   NSAppearance.NameDarkAqua;
        }


        public static bool IsBigSur()
        {
            return Environment.OSVersion >= Constants.BigSur;
        }

        /// <summary>
        /// Resolves a registered factory of type Func&lt;TViewModel, TCommand&gt; and invokes it
        /// with the view model, so each call yields whatever instance that factory builds.
        /// </summary>
        public static ICommand CreateCommand<TCommand, TViewModel>(TViewModel targetViewModel)
            where TCommand : ICommand
        {
            #region SANITIZE
            // For a non-nullable value type as TViewModel, this comparison is always false. The
            // exception is thrown before the try, so it reaches the caller unwrapped.
            if (targetViewModel == null)
            {
                throw new ArgumentNullException("targetViewModel");
            }
            #endregion
            var commandType = typeof(Func<TViewModel, TCommand>);
            try
            {
                // A missing registration yields null here, and Invoke then throws. A registration
                // of the wrong type fails the cast instead. Either way, as with an exception
                // raised inside the factory, the catch below wraps the error.
                return ((Func<TViewModel, TCommand>)Locator.Current.GetService(commandType)).Invoke(targetViewModel);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as Autofac's DependencyResolutionException with the
                // original kept as the inner exception, so callers need to catch only one type.
                throw new DependencyResolutionException($"Could not resolve {commandType}", ex);
            }
        }

        /// <summary>
        /// Same as the overload above, but for a parameterless factory registered as
        /// Func&lt;TCommand&gt;.
        /// </summary>
        public static ICommand CreateCommand<TCommand>() where TCommand : ICommand
        {
            var commandType = typeof(Func<TCommand>);
            try
            {
                return ((Func<TCommand>) Locator.Current.GetService(commandType)).Invoke();
            }
            catch (Exception ex)
            {
                throw new DependencyResolutionException($"Could not resolve {commandType}", ex);
            }
        }

        /// <summary>
        /// The icon is chosen from the path string alone; the file itself is never touched.
        /// </summary>
        public static ImageType GetIconTypeForPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            var icon = MimeMapping.GetIconMapping(path);
            // The extra argument, ImageType.FileDarkGray18, is also the value IconMap stores under
            // "default".
            IconMap.TryGetValue(icon, out var imageType, ImageType.FileDarkGray18);
            return imageType;
        }

        /// <summary>
        /// Folders and albums get fixed icons, and every other target type is resolved from its
        /// name. A non-folder, non-album item with a null FriendlyName therefore raises
        /// ArgumentNullException from GetIconTypeForPath.
        /// </summary>
        public static NSImage GetIconForItem(IDisplayItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (item.TargetType == TargetType.Folder)
            {
                return Images.Assets[ImageType.FolderDarkGray24];
            }

            if (item.TargetType == TargetType.Album)
            {
                return Images.Assets[ImageType.GenericAlbumGray18];
            }

            var iconType = GetIconTypeForPath(item.FriendlyName);

            return Images.Assets[iconType];
        }

        /// <summary>
        /// Prints the control hierarchy for a given view to the console. Useful for debugging.
        /// Found here: https://stackoverflow.com/a/36023424
        /// </summary>
        /// <param name="rootView">Root view.</param>
        /// <param name="depth">Depth.</param>
        public static string PrintControlHierarchy(NSView rootView, int depth = 0)
        {
            if (rootView == null)
            {
                throw new ArgumentNullException(nameof(rootView));
            }

            // The method builds and returns the text; the caller decides where it goes.
            var sb = new StringBuilder();
            var rootName = "";
            // The label falls back in this order: the view's title when it answers the title
            // selector, then a non-empty Identifier, then the Objective-C class name.
            if (rootView.RespondsToSelector(new Selector("title")))
            {
                rootName = rootView.PerformSelector(new Selector("title")).ToString();

            }
            else if (!string.IsNullOrEmpty(rootView.Identifier))
            {
                rootName = rootView.Identifier;
            }
            else
            {
                rootName = rootView.Class.Name;
            }
            var numSubViews = rootView.Subviews.Length;
            // Indentation is one tab per level: the root at depth 0 gets none, its children one
            // and their children two.
            sb.Append('\t', depth);
            // Each view contributes one line of the form "label - description - N subviews",
            // ending in the platform newline.
            sb.AppendFormat("{0} - {1} - {2} subviews{3}", rootName, rootView.ToString(), numSubViews, System.Environment.NewLine);

            // Recursion is depth-first, so every child's subtree is printed right after the child
            // and before the next sibling. Stack depth grows with the depth of the view tree.
            foreach (var subview in rootView.Subviews)
            {
                sb.Append(PrintControlHierarchy(subview, depth + 1));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Each call returns a new, unattached animation; nothing is shown until it is added to a
        /// layer.
        /// </summary>
        public static CABasicAnimation FadeIn(double duration)
        {
            return Fade(0, 1, duration);
        }

        public static CABasicAnimation FadeOut(double duration)
        {
            return Fade(1, 0, duration);
        }

        /// <summary>
        /// Only the animation values are set, not the layer's own opacity, so once the animation is
        /// removed the layer shows whatever opacity it holds itself.
        /// </summary>
        private static CABasicAnimation Fade(double from, double to, double duration)
        {
            var groupAnimation = CABasicAnimation.FromKeyPath("opacity");
            groupAnimation.From = NSNumber.FromDouble(from);
            groupAnimation.To = NSNumber.FromDouble(to);
            groupAnimation.Duration = duration;
            return groupAnimation;
        }

        /// <summary>
        /// From and to are x coordinates of the layer's position, which is expressed in its
        /// superlayer's coordinates.
        /// </summary>
        public static CABasicAnimation SlideX(nfloat from, nfloat to, double duration)
        {
            return Slide("position.x", from, to, duration);
        }

        public static CABasicAnimation SlideY(nfloat from, nfloat to, double duration)
        {
            return Slide("position.y", from, to, duration);
        }

        /// <summary>
        /// The key path must name a numeric position component, since From and To are boxed as
        /// single numbers.
        /// </summary>
        private static CABasicAnimation Slide(string key, nfloat from, nfloat to, double duration)
        {
            var animation = CABasicAnimation.FromKeyPath(key);
            animation.From = NSNumber.FromNFloat(from);
            animation.To = NSNumber.FromNFloat(to);
            animation.Duration = duration;
            animation.AutoReverses = false;
            return animation;
        }

        public static CABasicAnimation GetAnimationForRotation(RotationAxis axis)
        {
            CABasicAnimation animation;
            // Only Yaw and Pitch are singled out, so any other axis value, including any that may be
            // added later, rotates around z.
            if (axis == RotationAxis.Yaw)
            {
                animation = CABasicAnimation.FromKeyPath("transform.rotation.x");
            }
            else if (axis == RotationAxis.Pitch)
            {
                animation = CABasicAnimation.FromKeyPath("transform.rotation.y");
            }
            else
            {
                animation = CABasicAnimation.FromKeyPath("transform.rotation.z");
            }

            // From 0 to minus 2π is exactly one full turn, so the last frame matches the first and
            // each repeat starts seamlessly.
            animation.From = new NSNumber(0);
            animation.To = new NSNumber(-Math.PI * 2);
            // One second per turn.
            animation.Duration = 1;
            // An infinite repeat duration keeps the spin going until the animation is removed from
            // its layer.
            animation.RepeatDuration = double.PositiveInfinity;
            // Linear timing keeps the angular speed constant; an ease curve would make the spinner
            // visibly pause at the start of every turn.
            animation.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.Linear);
            return animation;
        }

        public static CALayer LayerRenderedWithAnimatingImage(NSImage image, CABasicAnimation basicAnimation)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            if (basicAnimation == null)
            {
                throw new ArgumentNullException(nameof(basicAnimation));
            }
            // LayerFromImage already centers the anchor point, so a rotation added here spins the
            // image around its middle.
            var animationLayer = LayerFromImage(image);
            
            // The animation is added without a key, so it cannot later be looked up or removed by
            // name, only together with all of the layer's animations.
            animationLayer.AddAnimation(basicAnimation,null);
            return animationLayer;
        }

        /// <summary>
        /// Sizes the layer to the image in points. For a 24 by 24 image the bounds are 0,0,24,24
        /// and the position is 12,12. With the anchor at 0.5,0.5 the layer's frame then sits at the
        /// origin of its superlayer.
        /// </summary>
        public static CALayer LayerFromImage(NSImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            var layer = new CALayer();
            layer.Bounds = new CGRect(0,0,image.Size.Width,image.Size.Height);
            layer.Position = new CGPoint(image.Size.Width / 2, image.Size.Height / 2);
            layer.AnchorPoint = new CGPoint(0.5, 0.5);
            // Contents takes a CGImage, not an NSImage, hence the conversion.
            layer.Contents = image.CGImage;
            return layer;
        }

        /// <summary>
        /// A null button is silently ignored, as in the other button styling methods. The text
        /// colors of the tertiary set are assigned as this button's state colors.
        /// </summary>
        public static void UseOnboardingStyle([CanBeNull] this SolidButton button)
        {
            if (button == null) return;
            button.NormalColor = TertiaryButtonTextColor;

            button.HoverColor = TertiaryButtonHoverTextColor;

            button.ClickColor = TertiaryButtonActiveTextColor;      
        }

        /// <summary>
        /// Sets the enabled-state colors of the primary set and a horizontal padding of 30; the
        /// disabled-state colors are left as they were.
        /// </summary>
        public static void UseOnboardingStyle([CanBeNull] this DriveButton button)
        {
            if (button == null) return;
            button.NormalBackgroundColor = PrimaryButtonColor;

            button.NormalTextColor = PrimaryButtonTextColor;

            button.HoverBackgroundColor = PrimaryButtonHoverColor;

            button.HoverTextColor = PrimaryButtonHoverTextColor;

            button.ActiveTextColor = PrimaryButtonActiveTextColor;

            button.ActiveBackgroundColor = PrimaryButtonActiveColor;

            button.HorizontalPadding = 30;
        }

        /// <summary>
        /// These three colors carry the same RGB values as the secondary button set, but they are
        /// separate properties, so changing one set leaves the other as it is.
        /// </summary>
        public static void UseSkipOnboardingStyle([CanBeNull] this SolidButton button)
        {
            if (button == null) return;
            button.NormalColor = OnboardingSkipButtonNormalColor;

            button.HoverColor = OnboardingSkipButtonHoverColor;

            button.ClickColor = OnboardingSkipButtonClickColor;

            button.FontColor = NSColor.White;
        }

        public static void UseOnboardingSecondaryButtonStyle([CanBeNull] this SolidButton button)
        {
            if (button == null) return;
            button.NormalColor = OnboardingSecondaryButtonNormalColor;

            button.HoverColor = OnboardingSecondaryButtonHoverColor;

            button.ClickColor = OnboardingSecondaryButtonClickColor;

            button.FontColor = OnboardingSecondaryButtonTextColor;

            button.Bordered = true;

            // The view must be layer-backed first: in AppKit a view's Layer is null until
            // WantsLayer is set, so the Layer assignments below depend on this order.
            button.WantsLayer = true;

            button.Layer.BorderWidth = 1;

            button.Layer.BorderColor = FromHex(214, 214, 214, 255).CGColor;

            button.Layer.CornerRadius = 4;

            // An alpha of 128 becomes 128/255, about 0.502 opacity, in FromHex.
            button.Layer.ShadowColor = FromHex(218, 218, 218, 128).CGColor;

            button.Layer.ShadowOffset = new CGSize(0, 1);

            button.Layer.ShadowRadius = 1;
        }

        /// <summary>
        /// Unlike the null-tolerant button, a null color throws, and that check runs first, so it
        /// throws even when the button is null.
        /// </summary>
        public static void UseFontColor([CanBeNull] this NSButton button, NSColor color)
        {
            if (color == null)
            {
                throw new ArgumentNullException(nameof(color));
            }
            if (button == null) return;
            // Attributed strings are immutable, so the title is copied into a mutable string,
            // recolored and assigned back. Only the title present at call time is affected.
            var attrString = new NSMutableAttributedString(button.Cell.AttributedTitle);

            // The foreground color covers the whole title and replaces any per-range colors while
            // keeping fonts and other attributes.
            attrString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, button.AttributedTitle.Length));

            button.Cell.AttributedTitle = attrString;
        }

        /// <summary>
        /// Centers the text and adds 8 points of line spacing while keeping its existing fonts and
        /// colors. Any earlier paragraph style is replaced across the whole string. An empty value
        /// gives a zero-length range, so nothing changes.
        /// </summary>
        public static void ApplyOnboardingSubTitleStyle([CanBeNull] this NSTextField text)
        {
            if (text == null) return;
            var attrString = new NSMutableAttributedString(text.AttributedStringValue);

            var textStyle = new NSMutableParagraphStyle();
            textStyle.Alignment = NSTextAlignment.Center;
            textStyle.LineSpacing = 8f;

            var range = new NSRange(0, attrString.Length);

            attrString.AddAttribute(NSStringAttributeKey.ParagraphStyle, textStyle, range);

            text.AttributedStringValue = attrString;


        }

        /// <summary>
        /// Unlike the button styling methods, this throws on a null layer instead of returning
        /// silently.
        /// </summary>
        public static void UseOnboardingBorderStyle(this CALayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }
            layer.BorderWidth = 3;
            layer.CornerRadius = 2;
            layer.BorderColor = OnboardingBorderColor.CGColor;
        }

        /// <summary>
        /// Each channel is an integer from 0 to 255 and is divided by 255, for example FromHex(13,
        /// 115, 255) gives about 0.051, 0.451 and 1.0 with alpha 1.0. Nothing clamps the input, so
        /// values outside 0 to 255 give components outside 0 to 1. Colors are built in the device
        /// RGB color space.
        /// </summary>
        public static NSColor FromHex(int r, int g, int b, int a = 255)
        {
            return NSColor.FromDeviceRgba(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        /// <summary>
        /// The palette properties are expression-bodied, so every read builds a new NSColor.
        /// Aliases such as TransferringStatusTextColor read this property each time and follow any
        /// change made to it.
        /// </summary>
        public static NSColor CloudDriveBlue => FromHex(13, 115, 255);

        public static NSColor LightGrey => FromHex(211, 211, 211);

        public static NSColor EllipseDarkGrey => FromHex(99, 120, 148);

        public static NSColor ExtraFadedTextColor => FromHex(154, 164, 187);

        public static NSColor FadedTextColor => FromHex(153, 153, 153);

        public static NSColor NormalFontColor => FromHex(27, 33, 35);

        public static NSColor LightFontColor => FromHex(114, 114, 114);

        public static NSColor DisabledFontColor => FromHex(143, 143, 143);

        public static NSColor HoverFontColor => FromHex(31, 156, 255);

        public static NSColor TransferringStatusTextColor => CloudDriveBlue;

        public static NSColor SuccessStatusTextColor => FromHex(0, 185, 71);

        public static NSColor NetworkWarningTextColor => FromHex(133, 133, 133);

        public static NSColor NormalNonTitleTextColor => FromHex(51, 51, 51);

        public static NSColor NonSelectableTextColor => FromHex(211, 211, 211);

        public static NSColor OnboardingNormalFontColor => FromHex(88, 88, 88);

        public static NSColor OnboardingDisabledFontColor => FromHex(143, 143, 143);

        public static NSColor PrimaryTextColor => FromHex(89, 99, 122);

        public static NSColor SecondaryTextColor => FromHex(117, 117, 117);

        public static NSColor SelectedTextColor => FromHex(70, 78, 98);

        public static NSColor ErrorTextColor => FromHex(208, 2, 27);

        public static NSColor ErrorLightRedColor => FromHex(255, 207, 207);

        public static NSColor BackupHoverRowColor => FromHex(226, 238, 254);

        public static NSColor BackupFooterColor => FromHex(244, 245, 247);

        #region Button Colors

        #region Primary

        /// <summary>
        /// Hover, active and plain text in this set share the same RGB values; only the disabled
        /// text differs.
        /// </summary>
        public static NSColor PrimaryButtonColor => FromHex(254, 203, 136);

        public static NSColor PrimaryButtonTextColor => FromHex(118, 86, 39);

        public static NSColor PrimaryButtonHoverColor => FromHex(242, 183, 105);

        public static NSColor PrimaryButtonHoverTextColor => FromHex(118, 86, 39);

        public static NSColor PrimaryButtonActiveColor => FromHex(255, 234, 207);

        public static NSColor PrimaryButtonActiveTextColor => FromHex(118, 86, 39);

        public static NSColor PrimaryButtonDisabledColor => FromHex(255, 234, 207);

        public static NSColor PrimaryButtonDisabledTextColor => FromHex(180, 157, 124);

        #endregion

        #region Secondary

        public static NSColor SecondaryButtonColor => FromHex(121, 133, 163);

        public static NSColor SecondaryButtonTextColor => FromHex(255, 255, 255, 255);

        public static NSColor SecondaryButtonHoverColor => FromHex(99, 112, 144);

        public static NSColor SecondaryButtonHoverTextColor => FromHex(255, 255, 255, 255);

        public static NSColor SecondaryButtonActiveColor => FromHex(145, 155, 180);

        public static NSColor SecondaryButtonActiveTextColor => FromHex(255, 255, 255, 255);

        public static NSColor SecondaryButtonDisabledColor => FromHex(227, 229, 236);

        public static NSColor SecondaryButtonDisabledTextColor => FromHex(255, 255, 255, 255);

        #endregion

        #region Tertiary

        /// <summary>
        /// The tertiary base color is fully transparent, so only the text colors and the hover and
        /// active fills show.
        /// </summary>
        public static NSColor TertiaryButtonColor => NSColor.Clear;

        public static NSColor TertiaryButtonTextColor => FromHex(58, 137, 246);

        public static NSColor TertiaryButtonHoverColor => FromHex(237, 239, 252);

        public static NSColor TertiaryButtonHoverTextColor => FromHex(9, 96, 196);

        public static NSColor TertiaryButtonActiveColor => FromHex(207, 210, 228);

        public static NSColor TertiaryButtonActiveTextColor => FromHex(58, 137, 246);

        public static NSColor TertiaryButtonDisabledColor => FromHex(237, 239, 252);

        public static NSColor TertiaryButtonDisabledTextColor => FromHex(156, 185, 226);

        #endregion

        public static NSColor WindowTitleColor => NSColor.White;

        public static NSColor WhiteButtonColor => NSColor.White;

        public static NSColor WhiteButtonTextColor => FromHex(58, 137, 246);

        public static NSColor WhiteButtonHoverColor => FromHex(244, 245, 247);

        public static NSColor WhiteButtonDisabledColor => FromHex(237, 239, 252);

        public static NSColor WhiteButtonDisabledTextColor => FromHex(117, 117, 117);

        public static NSColor PopUpButtonColor => FromHex(58, 137, 246);

        public static NSColor PopUpButtonTextColor => NSColor.White;

        public static NSColor PopUpButtonHoverColor => FromHex(0, 98, 233);

        public static NSColor PopUpButtonHoverTextColor => NSColor.White;

        public static NSColor PopUpButtonActiveColor => FromHex(137, 186, 255);

        public static NSColor PopUpButtonActiveTextColor => NSColor.White;

        public static NSColor PopUpButtonDisabledColor => FromHex(195, 220, 255);

        public static NSColor PopUpButtonDisabledTextColor => NSColor.White;

        public static NSColor BackButtonHoverColor => FromHex(186, 192, 207);

        public static NSColor BackButtonActiveColor => FromHex(215, 221, 233);

        #endregion

        public static NSColor BackupProgressBackground => FromHex(223, 223, 223);

        public static NSColor TableViewHeaderFontColor => FromHex(40, 55, 74);

        public static NSColor OnboardingSkipButtonNormalColor => FromHex(121, 133, 163);

        public static NSColor OnboardingSkipButtonHoverColor => FromHex(99, 112, 144);

        public static NSColor OnboardingSkipButtonClickColor => FromHex(145, 155, 180);

        public static NSColor OnboardingSecondaryButtonNormalColor => FromHex(255, 255, 255);

        public static NSColor OnboardingSecondaryButtonHoverColor => FromHex(255, 255, 255);

        public static NSColor OnboardingSecondaryButtonClickColor => FromHex(255, 255, 255);

        public static NSColor OnboardingSecondaryButtonTextColor => FromHex(88, 88, 88);

        public static NSColor OnboardingBorderColor => FromHex(226, 226, 226);

        public static NSColor DividerColor => FromHex(229, 229, 229);

        public static NSColor PreferencesDividerColor => FromHex(204, 204, 204);

        public static NSColor TableSelectionHighlightColor => CloudDriveBlue;

        public static NSColor TableHoverHighlightColor => FromHex(228, 242, 255);

        public static NSColor WindowBackgroundColor => FromHex(255, 255, 255);

        public static NSColor ReleaseNotesWindowBackgroundColor => FromHex(40, 55, 74);

        /// <summary>
        /// Resolves through WindowChromeColor on every read; the property order in the class does
        /// not matter for expression-bodied members.
        /// </summary>
        public static NSColor WindowTitleBarDarkGrayColor => WindowChromeColor;

        public static NSColor WindowChromeColor => FromHex(22, 57, 84);

        public static NSColor WindowChromeDarkColor => FromHex(25, 65, 95);

        public static NSColor WindowChromeLightColor => FromHex(39, 84, 117);

        public static NSColor StatusWindowDragBorderColor => CloudDriveBlue;

        public static NSColor FooterBackgroundColor => FromHex(246, 246, 246);

        public static NSColor ProgressBarCompletedItemsColor => CloudDriveBlue;

        public static NSColor ProgressBarPendingItemsColor => DividerColor;

        public static NSColor NearQuotaColor => FromHex(255, 196, 0);

        public static NSColor OverQuotaColor => ErrorTextColor;

        public static NSColor NormalQuotaColor => CloudDriveBlue;

        public static NSColor NavMenuCloudDriveDarkBlue => FromHex(14, 43, 66);

        public static NSColor NavMenuButtonTextColor => NSColor.White;

        public static NSColor MainWindowHeaderColor => WindowChromeColor;

        public static NSColor MainWindowFooterColor => WindowChromeColor;

        public static NSColor TabContentBackground => FromHex(244, 245, 247);

        /// <summary>
        /// Unlike the properties around it, this and the other members written with = are public
        /// static fields. They are evaluated once at type initialization, share one instance among
        /// all readers and can be reassigned.
        /// </summary>
        public static NSColor TabButtonTextColor = FromHex(255, 255, 255);

        public static NSColor TabButtonSelectionColor = FromHex(226, 238, 254);

        public static NSColor TabButtonHoverColor = FromHex(93, 105, 119);

        public static NSColor TabButtonActiveColor = FromHex(136, 145, 155);

        public static NSColor TabContentBackgroundColor = FromHex(255, 255, 255);

        public static NSColor NormalStatusColor => FromHex(78, 89, 119);

        public static NSColor InfoStatusColor => FromHex(0, 83, 196);

        public static NSColor WarningStatusColor => PrimaryButtonColor;

        public static NSColor ErrorStatusColor => ErrorTextColor;

        public static NSColor ErrorBannerColor => ErrorLightRedColor;

        public static NSColor SuccessStatusColor => FromHex(39, 133, 0);

        public static NSColor ReleaseNotesBottomContainerBackgroundColor = FromHex(27, 37, 49);

        public static NSColor LightGrayTabBackground => FromHex(245, 245, 245);

        public static NSColor LightGrayBackground => FromHex(250, 250, 250);

        public static NSColor LightGrayButtonColor => FromHex(234, 237, 237);

        /// <summary>
        /// Takes the instance BackupFooterColor returns during type initialization, so it is a
        /// separate object that does not follow later changes to that property.
        /// </summary>
        public static NSColor RebrandWelcomeViewBottomContainerBackgroundColor = BackupFooterColor;

        public static NSColor WarningColor => NSColor.Orange;

        public static NSColor SalmonColor => FromHex(255, 83, 110);

        public static NSColor DefaultShadowColor => FromHex(0, 0, 0);

        /// <summary>
        /// A white level of 0 is black, here at 90 percent alpha.
        /// </summary>
        public static NSColor OverlayBackground =>
            NSColor.FromWhite(0, 0.9f);

        public static NSColor OverlayTextColor => NSColor.White;
        
        public static NSColor OverlayActiveColor => CloudDriveBlue;

        public static NSColor ThisDayPhotoCollectionBackground => NSColor.Black;

        /// <summary>
        /// Builds an immutable attributed string in the system font at the given point size, 12 by
        /// default.
        /// </summary>
        public static NSAttributedString FromString(string text, float font = 12.0f,
            NSColor foregroundColor = null, NSParagraphStyle paragraphStyle = null)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            var attributes = new NSStringAttributes();

            attributes.Font = NSFont.SystemFontOfSize(font);

            // Attributes are added only when given, so a null color or paragraph style leaves
            // AppKit's defaults in place instead of setting an explicit null.
            if (foregroundColor != null)
            {
                attributes.ForegroundColor = foregroundColor;
            }

            if (paragraphStyle != null)
            {
                attributes.ParagraphStyle = paragraphStyle;
            }

            return new NSAttributedString(text, attributes);
        }
    }
}
