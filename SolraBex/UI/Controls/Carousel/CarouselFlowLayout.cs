/*
 * Lays out the items of section 0 in a single horizontal row, all of one shared size, for a
 * collection view inside a scroll view. PrepareLayout computes the item size, one frame per item
 * and the content size, and stores the frames in a cache keyed by index path. The attribute
 * queries, ItemSize and CollectionViewContentSize only read those precomputed values. A row wider
 * than the scroll view starts at x = 0 and scrolls, while a narrower row is centered. Because
 * ShouldInvalidateLayout returns true, this work is redone on every bounds change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Carousel
{
    // https://developer.apple.com/library/archive/documentation/Cocoa/Conceptual/CollectionViewPGforMac/UsingtheFlowLayout/UsingtheFlowLayout.html#//apple_ref/doc/uid/TP40011530-CH4-SW1
    public class CarouselFlowLayout : NSCollectionViewFlowLayout
    {
        private CGSize _preComputedItemSize = CGSize.Empty;
        private CGSize _preComputedContentSize = CGSize.Empty;
        /// <summary>
        /// Cleared and refilled by each PrepareLayout. It stays null until the first call made with
        /// a collection view, so queries before then return null.
        /// </summary>
        private IDictionary<NSIndexPath, NSCollectionViewLayoutAttributes> _attributesCache;
        
        /// <summary>
        /// This is empty when there is no collection view or it has no enclosing scroll view. The
        /// item height then becomes zero minus the section insets, and the content width falls back
        /// to the row width alone.
        /// </summary>
        private CGRect _enclosingScrollViewFrame
        {
            get => CollectionView?.EnclosingScrollView?.Frame ?? CGRect.Empty;
        }

        public float CompressedItemWidth { get; set; }
        public float RelaxedItemWidth { get; set; }
        public override NSCollectionViewScrollDirection ScrollDirection => NSCollectionViewScrollDirection.Horizontal;
        public override nfloat MinimumLineSpacing => 0;
        /// <summary>
        /// Both sizes are only meaningful after PrepareLayout has run. Until then they hold
        /// CGSize.Empty.
        /// </summary>
        public override CGSize CollectionViewContentSize => _preComputedContentSize;
        public override CGSize ItemSize => _preComputedItemSize;
        
        public override void PrepareLayout()
        {
            if (CollectionView == null)
            {
                return;
            }

            var totalItems = CollectionView.GetNumberOfItems(0);
            
            _preComputedItemSize.Width = totalItems <= 2 ? RelaxedItemWidth : CompressedItemWidth;
            _preComputedItemSize.Height = _enclosingScrollViewFrame.Height - SectionInset.Top - SectionInset.Bottom;
            _preComputedContentSize.Height = _enclosingScrollViewFrame.Height;
            // Each item counts its width plus one inter-item gap, the trailing gap included. For
            // example, 3 items of width 100 with spacing 10 give 330.
            var totalItemSpacedWidth = totalItems * (_preComputedItemSize.Width + MinimumInteritemSpacing);
            _attributesCache ??= new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
            _attributesCache.Clear();

            // The comparison is strict, so a row exactly as wide as the visible frame takes the
            // centered path.
            if (totalItemSpacedWidth > _enclosingScrollViewFrame.Width)
            {
                PrepareItemsLayoutOnOversizedContentView(totalItems);
            }
            else
            {
                PrepareItemsLayoutOnBoundedContentView(totalItems);
            }

            // Max for when scrollbar is not active
            _preComputedContentSize.Width = (nfloat)Math.Max(totalItemSpacedWidth, _enclosingScrollViewFrame.Width);
        }

        /// <summary>
        /// Returns every cached frame that overlaps the queried rect, in dictionary order.
        /// </summary>
        public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect)
        {
            return _attributesCache?.Values?.Where(x => x.Frame.IntersectsWith(rect)).ToArray() ?? null;
        }

        public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath)
        {
            if (indexPath == null) { throw new ArgumentNullException(nameof(indexPath)); }

            // A path not in the cache, or a cache not yet built, yields null.
            return _attributesCache != null && _attributesCache.TryGetValue(indexPath, out var attributes) ? attributes : null;
        }

        /// <summary>
        /// Returning true makes every bounds change rerun PrepareLayout, so item height, width
        /// choice and centering follow the current scroll view frame.
        /// </summary>
        public override bool ShouldInvalidateLayout(CGRect newBounds)
        {
            return true;
        }

        private void PrepareItemsLayoutOnOversizedContentView(nint numberOfItems)
        {
            PrepareItemsLayout(numberOfItems, 0);
        }

        /// <summary>
        /// With frame width 800, item width 100 and spacing 10: 4 items start at 400 - 2*110 = 180,
        /// which centers items plus trailing gaps (180 to 620). 3 items start at 400 - (50 + 110) =
        /// 240, which centers the items alone (240 to 560). Zero items take the even branch and lay
        /// out nothing.
        /// </summary>
        private void PrepareItemsLayoutOnBoundedContentView(nint numberOfItems)
        {
            // works on bounded view
            var halfItems = numberOfItems / 2;
            var xmidpoint = (nfloat)(_enclosingScrollViewFrame.Width / 2.0f);

            if ((numberOfItems % 2) == 0)
            {
                PrepareItemsLayout(numberOfItems, xmidpoint - halfItems * (_preComputedItemSize.Width + MinimumInteritemSpacing));
            }
            else
            {
                PrepareItemsLayout(numberOfItems, xmidpoint - (_preComputedItemSize.Width / 2.0f + (numberOfItems - 1) / 2.0f * (_preComputedItemSize.Width + MinimumInteritemSpacing)));
            }
        }

        /// <summary>
        /// Every frame sits at the top inset. Each next x adds the item width plus the inter-item
        /// spacing, and items are keyed as item i of section 0.
        /// </summary>
        private void PrepareItemsLayout(nint numberOfItems, nfloat initialX)
        {
            var x = initialX;
            for (var i = 0; i < numberOfItems; i++)
            {
                var point = new CGPoint(x, SectionInset.Top);
                var path = NSIndexPath.FromItemSection(i, 0);
                var attributes = NSCollectionViewLayoutAttributes.CreateForItem(path);

                attributes.Frame = new CGRect(point, _preComputedItemSize);

                _attributesCache[path] = attributes;

                x += _preComputedItemSize.Width + MinimumInteritemSpacing;
            }
        }
    }
}
