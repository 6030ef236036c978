/*
 * Drives a car button back and forth across a canvas. A controllable storyboard moves CarButton's
 * Canvas.Left between a fixed left end and the view width plus 32, while a second storyboard spins
 * both tires without end. When a pass completes, the car mirrors itself and heads the other way at
 * normal speed. A width change sends the car on from where it is: it goes right when the view
 * grows and back left when it shrinks, six times faster with tires three times faster, until the
 * next completion resets both ratios to 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace wellevia.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        private Storyboard _sb;
        private Storyboard _tiresSb;
        private readonly double _defaultLeft = -96;
        /// <summary>
        /// Set only by TurnRight; StoryBoard_Completed reads it to pick the next direction.
        /// </summary>
        private bool _headingRight = true;
        /// <summary>
        /// Right end of every pass after the first; recomputed on each width change.
        /// </summary>
        private double _currentWidth;
        public AboutView()
        {
            InitializeComponent();
            SizeChanged += AboutView_SizeChanged;
        }

        private void AboutView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Direction comes from comparing widths: going from 800 to 900 drives right, and
                // going from 900 to 800 drives back left.
                UpdateAnimation(e.NewSize.Width, e.NewSize.Width > e.PreviousSize.Width);
            }
        }

        private void UpdateAnimation(double newWidth, bool toRight)
        {
            // Button width 64
            _currentWidth = newWidth + 32;

            if (_sb == null)
            {
                _sb = new Storyboard();
                _tiresSb = new Storyboard();
                _sb.Completed += StoryBoard_Completed;

                // The first pass runs from the left end to newWidth itself, not _currentWidth, at
                // normal speed; StoryBoard_Completed takes over after that.
                Animate(_defaultLeft, newWidth, 1, 1);
            }
            else
            {
                // Pausing freezes Canvas.Left at its animated value, so GetLeft reads where the
                // car is now; this depends on Animate starting _sb as controllable on CarButton.
                _sb.Pause(CarButton);
                var currentLeft = Canvas.GetLeft(CarButton);

                if (toRight)
                {
                    if (!_headingRight)
                    {
                        TurnRight(true);
                    }
                    // from current position
                    Animate(currentLeft, _currentWidth, 6, 3);
                }
                else
                {
                    if (_headingRight)
                    {
                        TurnRight(false);
                    }
                    // to default leftmost position
                    Animate(currentLeft, _defaultLeft, 6, 3);
                }
            }
        }

        private void TurnRight(bool value)
        {
            _headingRight = value;
            // Turning right animates ScaleX from -1 to 1, and turning left from 1 to -1, so the
            // button mirrors over 500 ms; each turn puts a new ScaleTransform in place of the
            // previous one.
            var from = value ? -1 : 1;
            var to = value ? 1 : -1;

            var scaleTransform = new ScaleTransform();
            CarButton.RenderTransform = scaleTransform;
            var scaleXAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(500)));
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        private void Animate(double from, double to, double carSpeedRatio, double tiresSpeedRatio)
        {
            // A pass lasts 30 s divided by the speed ratio, whatever the distance: 30 s at ratio 1
            // and 5 s at ratio 6.
            var doubleAnimation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(30000),
                SpeedRatio = carSpeedRatio
            };
            // No target element is set, so the animation applies to CarButton, the element passed
            // to Begin below.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Canvas.Left)"));
            // Clearing keeps a single movement animation in the storyboard; passing true to Begin
            // makes it controllable, which Pause in UpdateAnimation needs.
            _sb.Children.Clear();
            _sb.Children.Add(doubleAnimation);
            _sb.Begin(CarButton, true);

            // tires
            var frontTireRotateAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromMilliseconds(1000),
                SpeedRatio = tiresSpeedRatio,
                RepeatBehavior = RepeatBehavior.Forever
            };
            Storyboard.SetTarget(frontTireRotateAnimation, FrontTire); // controlName is defined under Name attribute
            // The path reaches the Angle of the tire's RotateTransform, so each tire's
            // RenderTransform must be a RotateTransform.
            Storyboard.SetTargetProperty(frontTireRotateAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            var backTireRotateAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromMilliseconds(1000),
                SpeedRatio = tiresSpeedRatio,
                RepeatBehavior = RepeatBehavior.Forever
            };
            Storyboard.SetTarget(backTireRotateAnimation, BackTire); // controlName is defined under Name attribute
            Storyboard.SetTargetProperty(backTireRotateAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            // One turn takes 1000 ms divided by the ratio, about 333 ms at ratio 3. The tire
            // storyboard is rebuilt and restarted on each call, so tire speed follows car speed.
            _tiresSb.Children.Clear();
            _tiresSb.Children.Add(frontTireRotateAnimation);
            _tiresSb.Children.Add(backTireRotateAnimation);
            _tiresSb.Begin();
        }

        private void StoryBoard_Completed(object sender, EventArgs e)
        {
            // Completion reverses the trip at ratio 1. A car heading right turns and returns to
            // the left end; a car heading left turns and drives to _currentWidth.
            if (_headingRight)
            {
                TurnRight(false);
                // to default leftmost position
                Animate(_currentWidth, _defaultLeft, 1, 1);
            }
            else
            {
                TurnRight(true);
                // from default leftmost position to the window.ActualWidth
                Animate(_defaultLeft, _currentWidth, 1, 1);
            }
        }
    }
}
