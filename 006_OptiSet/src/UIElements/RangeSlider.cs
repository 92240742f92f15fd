/*
 * Three-thumb slider over a 0–255 value range. The constructor lays a gray line and three thumbs
 * into one grid. Dragging a thumb turns its pixel change into a value and clamps it between its
 * neighbours. Any value change or resize moves every thumb by setting its left margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace OptiSet.UIElements
{
    /// <summary>
    /// Slider with three thumbs on one track: Start, Center and End from left to right. A thumb is
    /// dragged only as far as its neighbours, and the track spans 0 to 255, the range of the byte
    /// values bound to it.
    /// </summary>
    public class RangeSlider : UserControl
    {
        public static readonly DependencyProperty StartProperty = RegisterValue("Start");
        public static readonly DependencyProperty CenterProperty = RegisterValue("Center");
        public static readonly DependencyProperty EndProperty = RegisterValue("End");

        private const double Maximum = 255;
        private const double ThumbWidth = 10;
        private readonly DependencyProperty[] values = { StartProperty, CenterProperty, EndProperty };
        private readonly Thumb[] thumbs = new Thumb[3];

        private static DependencyProperty RegisterValue(string name)
        {
            // Each value is a double that defaults to 0 and binds two-way, and any change
            // re-places all three thumbs.
            return DependencyProperty.Register(name, typeof(double), typeof(RangeSlider),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RangeSlider)d).PlaceThumbs()));
        }

        public RangeSlider()
        {
            Grid track = new Grid();
            track.Children.Add(new Border { Height = 2, Background = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center });
            for (int i = 0; i < thumbs.Length; i++)
            {
                // Each handler captures its own copy of the index, because all iterations share
                // the loop variable.
                int index = i;
                thumbs[i] = new Thumb { Width = ThumbWidth, Height = 20, HorizontalAlignment = HorizontalAlignment.Left };
                thumbs[i].DragDelta += (s, e) => MoveThumb(index, e.HorizontalChange);
                track.Children.Add(thumbs[i]);
            }
            Content = track;
            SizeChanged += (s, e) => PlaceThumbs();
        }

        /// <summary>
        /// Pixels per value unit: a width of 265 gives (265 − 10) / 255 = 1. It is zero or negative
        /// before layout gives a width.
        /// </summary>
        private double Scale => (ActualWidth - ThumbWidth) / Maximum;

        private void MoveThumb(int index, double change)
        {
            if (Scale <= 0)
                return;
            double lower = index > 0 ? (double)GetValue(values[index - 1]) : 0;
            double upper = index < values.Length - 1 ? (double)GetValue(values[index + 1]) : Maximum;
            // With Scale 2, dragging 7 px from 100 gives 103.5, which Math.Round turns to 104
            // (halves round to even).
            double value = Math.Round((double)GetValue(values[index]) + change / Scale);
            SetValue(values[index], Math.Max(lower, Math.Min(upper, value)));
        }

        private void PlaceThumbs()
        {
            for (int i = 0; i < thumbs.Length; i++)
            {
                // A non-positive Scale puts every thumb at margin 0.
                thumbs[i].Margin = new Thickness((double)GetValue(values[i]) * Math.Max(Scale, 0), 0, 0, 0);
            }
        }
    }
}
