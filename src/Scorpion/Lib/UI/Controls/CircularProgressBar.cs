/*
 * Uses a 40-pixel dashed steel-blue ring as the control's content and spins it forever at one full
 * turn a second, starting when the control is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Scorpion.Lib.UI.Controls
{
    /// <summary>
    /// An indeterminate progress indicator: a dashed ring that turns.
    /// </summary>
    public class CircularProgressBar : ContentControl
    {
        public CircularProgressBar()
        {
            var rotation = new RotateTransform();
            Content = new Ellipse
            {
                Width = 40,
                Height = 40,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation,
            };
            // The animation runs on the transform object itself, so it needs no storyboard or
            // Loaded handler; the origin set above makes it turn about the ring's centre.
            rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
