// Stand-in for the Apple CoreAnimation framework (Xamarin.Mac is not available on Linux): layers keep their
// properties, sublayers and animations; nothing is rendered or animated.
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    /// <summary>
    /// Layers keep their geometry, colours, sublayer tree and keyed animations as plain values, and
    /// nothing reads them back to draw.
    /// </summary>
    public class CALayer : NSObject
    {
        readonly List<CALayer> sublayers = new List<CALayer>();
        readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation>();

        public static readonly NSString GravityResizeAspect = new NSString("resizeAspect");

        public virtual CGRect Frame { get; set; }
        /// <summary>
        /// Bounds here always has a zero origin and only mirrors Frame's size, and Position is
        /// stored apart from Frame, while in CoreAnimation the frame is derived from position,
        /// bounds, anchor point and transform.
        /// </summary>
        public virtual CGRect Bounds { get => new CGRect(CGPoint.Empty, Frame.Size); set => Frame = new CGRect(Frame.Location, value.Size); }
        public virtual CGPoint Position { get; set; }
        public virtual CGPoint AnchorPoint { get; set; } = new CGPoint(0.5, 0.5);
        public virtual CGColor BackgroundColor { get; set; }
        public virtual CGColor BorderColor { get; set; }
        public virtual nfloat BorderWidth { get; set; }
        public virtual nfloat CornerRadius { get; set; }
        public virtual bool MasksToBounds { get; set; }
        public virtual CGColor ShadowColor { get; set; }
        public virtual CGSize ShadowOffset { get; set; }
        public virtual nfloat ShadowRadius { get; set; }
        public virtual float ShadowOpacity { get; set; }
        public virtual float Opacity { get; set; } = 1;
        public virtual CGImage Contents { get; set; }
        public virtual string ContentsGravity { get; set; }
        public virtual CALayer SuperLayer { get; private set; }
        public virtual CALayer[] Sublayers => sublayers.ToArray();

        public virtual void AddSublayer(CALayer layer)
        {
            if (layer == null)
            {
                return;
            }

            layer.RemoveFromSuperLayer();
            sublayers.Add(layer);
            layer.SuperLayer = this;
        }

        public virtual void RemoveFromSuperLayer()
        {
            SuperLayer?.sublayers.Remove(this);
            SuperLayer = null;
        }

        public virtual void AddAnimation(CAAnimation animation, string key) => animations[key ?? "animation" + animations.Count] = animation;
        public virtual void RemoveAllAnimations() => animations.Clear();
    }

    public class CAAnimation : NSObject
    {
        public virtual double Duration { get; set; }
        public virtual bool AutoReverses { get; set; }
        public virtual double RepeatDuration { get; set; }
        public virtual CAMediaTimingFunction TimingFunction { get; set; }
    }

    public class CAPropertyAnimation : CAAnimation
    {
        public virtual string KeyPath { get; set; }
    }

    public class CABasicAnimation : CAPropertyAnimation
    {
        public static CABasicAnimation FromKeyPath(string path) => new CABasicAnimation { KeyPath = path };

        public virtual NSObject From { get; set; }
        public virtual NSObject To { get; set; }
    }

    public class CAMediaTimingFunction : NSObject
    {
        public static readonly NSString Linear = new NSString("linear");

        CAMediaTimingFunction(string name) { Name = name; }

        public static CAMediaTimingFunction FromName(NSString name) => new CAMediaTimingFunction(name);

        public string Name { get; }
    }
}
