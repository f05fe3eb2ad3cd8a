/*
 * A tab button that marks its selected state with an 8-point blue bar along its bottom edge and
 * full opacity, and dims itself to 60% opacity when not selected. The Selected override keeps its
 * own backing field and does not call the base setter, so a read returns whatever was last
 * assigned here.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.TabControls;
using CoreAnimation;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class DriveMainTabButton:IconTabButton
    {
        private NSBox _activeStateBox;
        private bool _isSelected;

        public DriveMainTabButton()
        {
            SetDefaults();
            InitializeSubViews();
        }

        void SetDefaults()
        {
            _isSelected = false;
            ImagePosition = NSCellImagePosition.ImageLeft;
            ContentPadding = 10f;
        }

        private void InitializeSubViews()
        {
            // Hidden at creation to match _isSelected being false until Selected is first
            // assigned.
            _activeStateBox = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = UIExtensions.CloudDriveBlue,
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.NoBorder,
                Hidden = true
            };

            AddSubview(_activeStateBox);

            // The bar spans the full width and is pinned to the bottom with a fixed 8-point
            // height, so it follows the button's width.
            this.AddConstraints(new[] {
                NSLayoutConstraint.Create(_activeStateBox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f,0f),
                NSLayoutConstraint.Create(_activeStateBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f,0f),
                NSLayoutConstraint.Create(_activeStateBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f,0f),
                NSLayoutConstraint.Create(_activeStateBox, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f,8f)
            });
        }
        
        public override bool Selected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Assigning true shows the bar and sets alpha to 1. Assigning false hides the bar
                // and sets alpha to 0.6.
                _isSelected = value;
                
                if (value)
                {
                    _activeStateBox.Hidden = false;
                    AlphaValue = 1f;

                    return;
                }
                
                _activeStateBox.Hidden = true;
                AlphaValue = 0.6f;
            }
        }
    }
}
