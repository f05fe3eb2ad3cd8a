/*
 * Draws an album tile as a button, with one or more cover thumbnails placed inside a padded
 * content rectangle according to each cover's CoverType. Any type without a thumbnail path, or
 * whose image fails to load, is drawn with a bundled placeholder image instead. Images loaded from
 * disk are cached per path in this instance and are kept until the button is disposed. Setting
 * Covers or changing IsSelected marks the view for redraw, and the drawing override then lays out
 * the covers. Selection shows as a blue stroke, and hovering dims the whole button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Foundation;

using Logger = Amazon.CloudDrive.App;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews
{
    public class AlbumButton : PhotosButton
    {
        #region Static Fields

        /// <summary>
        /// Placeholder images keyed by CoverType. Each entry's size is also the size at which a
        /// real cover of that type is drawn. A CoverType missing from this table would make the
        /// indexer lookups in PlaceCovers throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<CoverType, NSImage> PlaceholderIconsByCoverType = new Dictionary<CoverType, NSImage>()
        {
            { CoverType.Single, NSImage.ImageNamed("album-placeholder-single") },
            { CoverType.Left, NSImage.ImageNamed("album-placeholder-left") },
            { CoverType.Right, NSImage.ImageNamed("album-placeholder-right") },
            { CoverType.TopRight, NSImage.ImageNamed("album-placeholder-topright") },
            { CoverType.BottomRight, NSImage.ImageNamed("album-placeholder-bottomright") }
        };

        #endregion Static Fields

        #region Instance Fields

        /// <summary>
        /// Cache of thumbnails already loaded, keyed by file path, so each redraw does not read the
        /// file again. This button owns the images, and ClearAndDisposeCoverImages disposes them.
        /// </summary>
        private readonly IDictionary<string, NSImage> _loadedImagesMapByPath;

        private Cover[] _covers;
        private bool _isSelected;

        #endregion Instance Fields

        #region Constructors

        /// <summary>
        /// The button's base size comes from the Single placeholder image. The 2-point content
        /// padding is applied on every side when drawing.
        /// </summary>
        public AlbumButton()
            : base(PlaceholderIconsByCoverType[CoverType.Single].Size)
        {
            _loadedImagesMapByPath = new Dictionary<string, NSImage>();
            ContentPadding = 2;
        }

        #endregion Constructors

        #region Instance Methods

        protected override void DrawSubviewInRect(CGRect rect)
        {
            // Shrinks the rect by the padding on each side. For example, a 100x100 rect at (0,0)
            // becomes 96x96 at (2,2).
            var contentRect = rect.Inset(ContentPadding, ContentPadding);

            // Draw cover images
            PlaceCovers(contentRect);
        }

        /// <summary>
        /// Hover feedback: the button fades to 80% opacity on enter and back to full on exit. Every
        /// event type, including the two handled here, is still passed to the base.
        /// </summary>
        protected override void HandleMouseEvent(NSEventType type)
        {
            switch (type)
            {
                case NSEventType.MouseEntered:
                    AlphaValue = 0.8f;
                    break;
                case NSEventType.MouseExited:
                    AlphaValue = 1.0f;
                    break;
            }
            base.HandleMouseEvent(type);
        }

        /// <summary>
        /// The cached images are disposed whatever the value of disposing, before the base class
        /// releases the view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ClearAndDisposeCoverImages();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Selected means a 2-point stroke in the app's blue. Deselected means zero width and a
        /// clear color, so no border is drawn.
        /// </summary>
        private void ToggleSelectionState(bool isSelected)
        {
            if (isSelected)
            {
                StrokeWidth = 2;
                StrokeColor = UIExtensions.CloudDriveBlue;
            }
            else
            {
                StrokeWidth = 0;
                StrokeColor = NSColor.Clear;
            }
        }

        /// <summary>
        /// With no covers, the Single placeholder fills the whole rect. Otherwise each cover is
        /// drawn at its placeholder's size, anchored to an edge or corner of parentRect. Single and
        /// any unlisted type fill parentRect. For example, in a rect at (2,2) sized 96x96, a
        /// BottomRight cover sized 30x40 lands at x=98-30=68 and y=98-40=58.
        /// </summary>
        private void PlaceCovers(CGRect parentRect)
        {
            if (_covers == null || !_covers.Any())
            {
                PlaceholderIconsByCoverType[CoverType.Single].Draw(parentRect);
                return;
            }

            foreach (var cover in _covers)
            {
                var coverSize = new CGSize(PlaceholderIconsByCoverType[cover.CoverType].Size.Width,
                    PlaceholderIconsByCoverType[cover.CoverType].Size.Height);

                CGRect rect;
                switch (cover.CoverType)
                {
                    case CoverType.Left:
                        // Left covers keep their placeholder width, but their height is capped so
                        // they never exceed the parent's height.
                        rect = new CGRect(parentRect.GetMinX(), parentRect.GetMinY(),
                            coverSize.Width,
                            Math.Min(coverSize.Height, parentRect.Height));
                        break;
                    case CoverType.Right:
                    case CoverType.TopRight:
                        rect = new CGRect(parentRect.GetMaxX() - coverSize.Width, parentRect.GetMinY(),
                            coverSize.Width, coverSize.Height);
                        break;
                    case CoverType.BottomRight:
                        rect = new CGRect(
                            parentRect.GetMaxX() - coverSize.Width,
                            parentRect.GetMaxY() - coverSize.Height,
                            coverSize.Width, coverSize.Height);
                        break;
                    default:
                        rect = parentRect;
                        break;
                }

                NSImage image;
                if (string.IsNullOrEmpty(cover.ThumbnailPath))
                {
                    image = PlaceholderIconsByCoverType[cover.CoverType];
                }
                else
                {
                    if (_loadedImagesMapByPath.TryGetValue(cover.ThumbnailPath, out var currentImage))
                    {
                        image = currentImage;
                    }
                    else
                    {
                        // On a cache miss the file is loaded and stored. If construction throws,
                        // the error is logged and the placeholder is drawn. Nothing is cached in
                        // that case, so the load is tried again on the next draw.
                        try
                        {
                            image = new NSImage(NSUrl.FromFilename(cover.ThumbnailPath));
                            _loadedImagesMapByPath[cover.ThumbnailPath] = image;
                        }
                        catch (Exception exc)
                        {
                            Logger.Logger.Error(exc, $"Failed to load image at path: {cover.ThumbnailPath} to position {cover.CoverType.ToString()}");
                            image = PlaceholderIconsByCoverType[cover.CoverType];
                        }
                    }
                }

                image.Draw(rect);
            }
        }

        /// <summary>
        /// Disposes every cached image and then empties the map, so no disposed image can be served
        /// from the cache afterwards.
        /// </summary>
        private void ClearAndDisposeCoverImages()
        {
            foreach (var image in _loadedImagesMapByPath.Values)
            {
                image.Dispose();
            }
            _loadedImagesMapByPath.Clear();
        }

        #endregion Instance Methods

        #region Instance Properties

        /// <summary>
        /// Restyling and redrawing happen only when the value actually changes, so setting the same
        /// value again does nothing.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    ToggleSelectionState(value);
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Every assignment triggers a redraw, even with the same array. The image cache is not
        /// touched, so paths loaded earlier stay cached.
        /// </summary>
        public Cover[] Covers
        {
            get => _covers;
            set
            {
                _covers = value;
                NeedsDisplay = true;
            }
        }

        #endregion Instance Properties
    }
}
