using System;
using ReactiveUI;
using Amazon.CloudDrive.Resources;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    [ExcludeFromCodeCoverage]
    public class AboutViewModel : ReactiveLiteObject
    {
        private IAppInfo _appInfo;
        public IAppInfo AppInfo
        {
            get => _appInfo;

            set => this.RaiseAndSetIfChanged(ref _appInfo, value);
        }

        /// <summary>
        /// Formatted once when the view model is built, placing the current year into the resource
        /// string's first placeholder.
        /// </summary>
        private string _copyrightNotice = string.Format(Strings.clouddrive_desktop_aboutwindow_copyright, DateTime.Now.Year);
        
        public string CopyrightNotice
        {
            get => _copyrightNotice;

            set => this.RaiseAndSetIfChanged(ref _copyrightNotice, value);
        }
    }
}
