/*
 * Shared layout values, colours, font names and bundle image names for the sign-in window, grouped
 * by the view that reads them. The sizes fit together: the 880x528 window holds a 500-point
 * welcome panel on the left and the 380-point sign-in container at x = 500, and the 380-point back
 * panel spans that container's width. The fields are static readonly, so each colour is built
 * once, the first time the class is used.
 */
using System;

using CoreGraphics;
using AppKit;

using Amazon.CloudDrive.Helpers;
using Amazon.Auth.Map;
using Autofac;


namespace Amazon.CloudDrive.Login
{
    public static class LoginConstants
    {
        #region General
        public static readonly CGColor White = NSColor.White.CGColor;

        public static readonly string HelveticaFont = "Helvetica";
        public static readonly string HelveticaNeue = "HelveticaNeue";
        #endregion

        #region Login View
        /// <summary>
        /// Compared against a lowercased page URL, so it has to stay lowercase; pages whose URL
        /// contains it hide the back panel, and all other pages show it.
        /// </summary>
        public static readonly string AuthPortalSignInUrlPart = "/ap/signin";

        /// <summary>
        /// x = 500 places the container directly after the welcome panel, whose width is also 500,
        /// so the two fill the 880-point window side by side.
        /// </summary>
        public static readonly CGPoint AuthPortalContainerLocation = new CGPoint(500, 0);
        public static readonly CGSize AuthPortalContainerSize = new CGSize(380, 528);

        public static readonly CGSize BackButtonSize = new CGSize(150, 20);
        #endregion

        #region NoNetworkView
        public static readonly CGSize AuthPortalWindowSize = new CGSize(880, 528);

        public static readonly NSColor NoNetworkAuthPortalTitleTextColor = UIExtensions.FromHex(27, 33, 35, 255);

        public static readonly NSColor NoNetworkAuthPortalDescTextColor = UIExtensions.FromHex(88, 88, 88, 255);

        public static readonly string NoNetworkAlertIconName = "signin-alert";

        public static readonly CGSize NoNetworkAlertIconSize = new CGSize(30, 25);
        #endregion

        #region Back Button
        /// <summary>
        /// The height of 40 is how far the web view is pushed up, and how much shorter it becomes,
        /// while the panel is shown.
        /// </summary>
        public static readonly CGSize BackPanelSize = new CGSize(380, 40);

        public static readonly NSColor BackPanelBackgroundColor = UIExtensions.FromHex(229, 229, 229, 255);

        public static readonly NSColor BackButtonTextColor = UIExtensions.FromHex(13, 115, 255, 255);

        public static readonly float BackButtonTextSize = 12f;

        public static readonly string BackButtonImageName = "signinBackArrow";

        /// <summary>
        /// The image is 11 points tall, so centring it in the 40-point panel puts it at y = 20 -
        /// 5.5 = 14.5.
        /// </summary>
        public static readonly CGSize BackButtonImageSize = new CGSize(6, 11);

        public static readonly NSColor BackPanelBorderColor = UIExtensions.FromHex(204, 204, 204, 255);
        #endregion

        #region Welcome View
        public static readonly CGSize AuthPortalWelcomeViewSize = new CGSize(500, 528);

        public static readonly CGColor WelcomeViewBackgroundColor = UIExtensions.FromHex(246, 246, 246, 255).CGColor;

        public static readonly NSColor WelcomeViewSubtitleTextColor = UIExtensions.FromHex(89, 99, 122, 255);

        public static readonly float WelcomeViewSubtitleTextSize = 16f;

        public static readonly CGPoint WelcomeViewSubtitleLocation = new CGPoint(81, 57);

        public static readonly CGColor WelcomeScreenRightBorderColor = UIExtensions.FromHex(212, 212, 212, 255).CGColor;

        public static readonly String HelveticaLightFont = "Helvetica-Light";

        public static readonly string WelcomeImageName = "backup-illustration-login";

        public static readonly CGPoint WelcomeImageContainerLocation = new CGPoint(81, 125);

        public static readonly CGSize WelcomeImageContainerSize = new CGSize(320, 406);

        public static readonly NSColor WelcomeTextDescColor = UIExtensions.FromHex(99, 99, 99, 255);

        public static readonly float WelcomeImageTextFontSize = 13f;
        #endregion
    }
}
