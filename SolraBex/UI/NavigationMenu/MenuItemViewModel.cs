/*
 * Holds one navigation menu entry. Its text, icon and command are fixed at construction. Its
 * badge, selected and collapsed states are mutable and their setters go through
 * RaiseAndSetIfChanged so bound views are notified. MenuViewModel sets Selected and Collapsed on
 * the entries it owns.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.NavigationMenu
{
    public class MenuItemViewModel : ReactiveLiteObject
    {
        private BadgeState _badgeState;
        private bool _collapsed;

        private bool _selected;

        /// <summary>
        /// Text and command must be non-null; the icon is taken as given without a check.
        /// </summary>
        public MenuItemViewModel(string text, ImageType icon, ICommand showTabCommand)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (showTabCommand == null)
            {
                throw new ArgumentNullException(nameof(showTabCommand));
            }

            // The badge starts at None; Selected and Collapsed start false.
            _badgeState = BadgeState.None;

            Text = text;
            Icon = icon;
            ShowTabCommand = showTabCommand;
        }

        public BadgeState BadgeState
        {
            get => _badgeState;
            set => RaiseAndSetIfChanged(ref _badgeState, value);
        }

        [NotNull]
        public string Text { get; }

        public ImageType Icon { get; }
        public ICommand ShowTabCommand { get; }

        public bool Selected
        {
            get => _selected;
            set => RaiseAndSetIfChanged(ref _selected, value);
        }

        public bool Collapsed
        {
            get => _collapsed;
            set => RaiseAndSetIfChanged(ref _collapsed, value);
        }
    }
}
