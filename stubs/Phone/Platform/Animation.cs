// Stand-in for the phone platform's animations (System.Windows.Media.Animation, Duration):
// nothing moves over time. Storyboard.Begin sets each animation's end value on its target
// property at once (a key-frame animation, its last key frame's value) and raises Completed on
// the dispatcher's next turn. A TargetName is looked up
// in the names of the XAML the timeline was read from.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows
{
    public struct Duration
    {
        private readonly TimeSpan? _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public bool HasTimeSpan
        {
            get { return _timeSpan.HasValue; }
        }

        public TimeSpan TimeSpan
        {
            // A Duration without a time span gives TimeSpan.Zero here, whereas Silverlight's
            // Duration.TimeSpan throws InvalidOperationException.
            get { return _timeSpan ?? TimeSpan.Zero; }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract partial class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        /// <summary>
        /// The names of the XAML this timeline was read from (set by the XAML reader).
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        /// <summary>
        /// Storyboard.Target, else the element named by Storyboard.TargetName.
        /// </summary>
        internal DependencyObject Target
        {
            get
            {
                var target = (DependencyObject)GetValue(Storyboard.TargetProperty);
                var name = (string)GetValue(Storyboard.TargetNameProperty);
                object named;
                if (target == null && name != null && NameScope != null && NameScope.TryGetValue(name, out named))
                    target = named as DependencyObject;
                return target;
            }
        }

        internal void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the animation's end value on its target.
        /// </summary>
        internal virtual void ApplyEnd(DependencyObject target, PropertyPath path)
        {
        }
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));

        private readonly TimelineCollection _children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        /// <summary>
        /// Children without their own target or property use the storyboard's.
        /// </summary>
        public void Begin()
        {
            ApplyEnd(Target, GetTargetProperty(this));
            Dispatcher.BeginInvoke(() => RaiseCompleted());
        }

        internal override void ApplyEnd(DependencyObject target, PropertyPath path)
        {
            foreach (var child in _children)
                child.ApplyEnd(child.Target ?? target, GetTargetProperty(child) ?? path);
        }

        /// <summary>
        /// Stop does nothing here, so end values stay set. In Silverlight, Stop returns the
        /// animated properties to their values from before the animation.
        /// </summary>
        public void Stop()
        {
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        public double? By { get; set; }

        public IEasingFunction EasingFunction { get; set; }

        internal override void ApplyEnd(DependencyObject target, PropertyPath path)
        {
            DependencyProperty dp;
            target = FindProperty(target, path, out dp);
            if (dp == null)
                return;
            if (To.HasValue)
                target.SetValue(dp, To.Value);
            else if (By.HasValue)
                target.SetValue(dp, (From ?? (double)target.GetValue(dp)) + By.Value);
        }
    }

    public partial class Timeline
    {
        /// <summary>
        /// The object that holds the path's last property, and that property (null when the path
        /// leads nowhere).
        /// </summary>
        internal static DependencyObject FindProperty(DependencyObject target, PropertyPath path, out DependencyProperty dp)
        {
            dp = null;
            if (target == null || path == null)
                return null;
            var steps = path.Steps;
            for (int i = 0; i < steps.Length - 1 && target != null; i++)
                target = PropertyPath.GetStep(target, steps[i]) as DependencyObject;
            dp = target == null || steps.Length == 0 ? null : DependencyProperty.Find(target.GetType(), steps[steps.Length - 1]);
            return target;
        }

        /// <summary>
        /// A key-frame animation ends at the value of its latest key frame.
        /// </summary>
        internal static void ApplyLastKeyFrame<T>(DependencyObject target, PropertyPath path, IEnumerable<T> keyFrames, Func<T, KeyTime> keyTime, Func<T, object> value)
        {
            DependencyProperty dp;
            target = FindProperty(target, path, out dp);
            if (dp == null)
                return;
            bool found = false;
            T last = default(T);
            foreach (var frame in keyFrames)
                if (!found || keyTime(frame).TimeSpan >= keyTime(last).TimeSpan)
                {
                    last = frame;
                    found = true;
                }
            if (found)
                target.SetValue(dp, Markup.XamlLoader.ConvertValue(value(last), dp.PropertyType));
        }
    }

    public struct KeyTime
    {
        private readonly TimeSpan _timeSpan;

        private KeyTime(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
        }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }

    public class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
    }

    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        private readonly ObjectKeyFrameCollection _keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }

        internal override void ApplyEnd(DependencyObject target, PropertyPath path)
        {
            ApplyLastKeyFrame(target, path, _keyFrames, f => f.KeyTime, f => f.Value);
        }
    }

    public class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public double Value { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection _keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }

        internal override void ApplyEnd(DependencyObject target, PropertyPath path)
        {
            ApplyLastKeyFrame(target, path, _keyFrames, f => f.KeyTime, f => f.Value);
        }
    }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public enum EasingMode
    {
        EaseOut = 0,
        EaseIn = 1,
        EaseInOut = 2
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        public double Ease(double normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    return EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1 - EaseInCore(1 - normalizedTime);
                default:
                    return normalizedTime < 0.5 ? EaseInCore(normalizedTime * 2) / 2 : 1 - EaseInCore((1 - normalizedTime) * 2) / 2;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }

    public class QuarticEase : EasingFunctionBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            return Math.Pow(normalizedTime, 4);
        }
    }
}
