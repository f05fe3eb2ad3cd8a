/*
 * Shows the icon through its own Core Animation layer, added as a sublayer of the icon view's
 * layer, so that a rotation animation from UIExtensions can be attached to that layer and removed
 * from it.
 */
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreAnimation;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class AnimatingIconWithViewTableCell : IconWithViewTableCell
    {
        public AnimatingIconWithViewTableCell()
        {
            WantsLayer = true;
            _animation = _animation ?? UIExtensions.GetAnimationForRotation(RotationAxis.Roll);
            IconView.WantsLayer = true;
        }

        public override NSImage Icon
        {
            set
            {
                // The layer is created on the first set and reused after that, with only its
                // contents replaced. StartAnimating and StopAnimating both use this layer, so Icon
                // must be set before either is called.
                if (_layer == null)
                {
                    _layer = UIExtensions.LayerFromImage(value);
                    IconView.Layer.AddSublayer(_layer);
                }

                _layer.Contents = value.CGImage;
            }
        }

        public void StartAnimating()
        {
            _layer.AddAnimation(_animation, null);
        }

        public void StopAnimating()
        {
            _layer.RemoveAllAnimations();
        }

        private CALayer _layer;
        private CABasicAnimation _animation;
    }
}
