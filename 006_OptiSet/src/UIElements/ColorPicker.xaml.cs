/*
 * A WPF control for picking a colour by hovering over an image, by moving RGB sliders or by moving
 * a brightness slider; the chosen colour is exposed as the SelectedBrush dependency property.
 * Hovering and dragging sliders only repaint the rectSelected preview. The pick is committed by
 * clicking the image, releasing a slider, pressing Return or Tab, or moving focus away;
 * UpdateColorPropertys then copies the preview brush into SelectedBrush, which raises
 * OnSelectionChanged. UpdateColorPreview rebuilds the preview and sliders from SelectedBrush, so
 * leaving the colour grid discards a preview that was not committed.
 */
using OptiSet.Language;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OptiSet.UIElements
{
    /// <summary>
    /// Interaktionslogik für ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Defaults to Brushes.White. The change callback runs on every change of the stored value,
        /// including changes from bindings or styles that bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register(nameof(SelectedBrush), typeof(SolidColorBrush),
            typeof(ColorPicker), new PropertyMetadata(Brushes.White, OnSelectedBrushChanged));
        public static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = (ColorPicker)d;
            // Goes through the setter, but the stored colour already equals the new one, so the
            // setter does nothing and no event is raised for changes made outside the setter.
            colorPicker.SelectedBrush = (SolidColorBrush)e.NewValue;
            colorPicker.UpdateColorPreview();
        }
        public event OnColorPickerSelectionChangedDelegate OnSelectionChanged;
        
        public SolidColorBrush SelectedBrush
        {
            get { return (SolidColorBrush)GetValue(SelectedBrushProperty); }
            // Brushes are compared by Color only, so a new brush with the same colour (or null for
            // null) is ignored and raises no event.
            set
            {
                if (value?.Color != this.SelectedBrush?.Color)
                {
                    SetValue(SelectedBrushProperty, value);
                    UpdateColorPreview();
                    // Raised after the preview is refreshed, passing this control and the new
                    // brush.
                    OnSelectionChanged?.Invoke(this, value);
                }
            }
        }
        public ColorPicker()
        {
            InitializeComponent();
        }
        private void slider_Color_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void imgCubeWhite_MouseMove(object sender, MouseEventArgs e)
        {
            select_Color(sender, e);
        }

        private void select_Color(object sender, MouseEventArgs e)
        {
            // Any failure, such as the mouse lying outside the rendered bitmap, leaves the preview
            // as it was.
            try
            {
                // The image is rendered again on every mouse move, then cropped to the one pixel
                // under the mouse; positions are truncated, so (12.7, 3.2) reads pixel (12, 3).
                BitmapSource bmp = get_BitmapSource_of_Element(imgCubeWhite);
                CroppedBitmap cropbmp = new CroppedBitmap(bmp,
                    new Int32Rect((int)Mouse.GetPosition(imgCubeWhite).X,
                        (int)Mouse.GetPosition(imgCubeWhite).Y, 1, 1));
                // Indexes 2, 1 and 0 are read as red, green and blue, which matches the
                // blue-green-red-alpha byte order of the 32-bit rendered bitmap; the stride of 4
                // covers the single pixel.
                byte[] pixel = new byte[4];
                try
                {
                    // If the copy throws, the array keeps its zero bytes and the preview turns
                    // black.
                    cropbmp.CopyPixels(pixel, 4, 0);
                }
                catch (Exception)
                {
                }
                rectSelected.Fill = new SolidColorBrush(Color.FromRgb(pixel[2], pixel[1], pixel[0]));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Draws the element through a VisualBrush into a bitmap sized to its ActualWidth and
        /// ActualHeight at 96 dpi, so one pixel matches one device-independent unit and mouse
        /// positions index it directly. Returns null for a null element. If rendering throws, the
        /// message is shown in a box and the result is null or only partly rendered.
        /// </summary>
        public BitmapSource get_BitmapSource_of_Element(FrameworkElement element)
        {
            if (element == null)
                return null;
            double dpi = 96.0;
            double width = element.ActualWidth;
            double height = element.ActualHeight;

            RenderTargetBitmap renderTarget = null;
            if (renderTarget == null)
            {
                try
                {
                    renderTarget = new RenderTargetBitmap((int)width, (int)height,
                                        dpi,
                                        dpi,
                                        PixelFormats.Default);
                    DrawingVisual dVisual = new DrawingVisual();
                    using (DrawingContext dContext = dVisual.RenderOpen())
                    {
                        VisualBrush vBrush = new VisualBrush(element);
                        dContext.DrawRectangle(vBrush, null, new Rect(new Point(), new Size(width, height)));
                    }
                    renderTarget.Render(dVisual);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            return renderTarget;
        }

        /// <summary>
        /// A click commits whatever colour the last mouse move put into the preview.
        /// </summary>
        private void ImgCubeWhite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateColorPropertys();
            UpdateColorPreview();
        }
        /// <summary>
        /// Commits only a SolidColorBrush preview whose colour differs from SelectedBrush; the
        /// setter then raises OnSelectionChanged. Any exception, such as one from a null
        /// SelectedBrush, is caught, and nothing is committed.
        /// </summary>
        private void UpdateColorPropertys()
        {
            try
            {
                SolidColorBrush color = rectSelected.Fill as SolidColorBrush;
                if (color != null)
                {
                    if (this.SelectedBrush.Color != color.Color)
                    {
                        this.SelectedBrush = color;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void UpdateColorPreview()
        {
            try
            {
                rectSelected.Fill = SelectedBrush;
                slider_Color_R.Value = SelectedBrush.Color.R;
                slider_Color_G.Value = SelectedBrush.Color.G;
                slider_Color_B.Value = SelectedBrush.Color.B;
                // Brightness is applied relative to SelectedBrush, so its slider returns to 0, the
                // value that leaves the colour unchanged.
                slider_Brightness.Value = 0F;
            }
            catch (Exception)
            {
            }
        }
        private void GridColors_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateColorPreview();
        }

        /// <summary>
        /// Only the moved channel is taken from its slider; the other two come from SelectedBrush,
        /// not from the other sliders. A value of 200.9 is cast to 200.
        /// </summary>
        private void Slider_Color_RGB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SelectedBrush != null)
            {
                Slider changedSlider = sender as Slider;
                if (changedSlider != null)
                {
                    byte R = SelectedBrush.Color.R;
                    byte G = SelectedBrush.Color.G;
                    byte B = SelectedBrush.Color.B;
                    if (changedSlider == this.slider_Color_R)
                    {
                        R = (byte)changedSlider.Value;
                    }
                    else if (changedSlider == this.slider_Color_G)
                    {
                        G = (byte)changedSlider.Value;
                    }
                    else if (changedSlider == this.slider_Color_B)
                    {
                        B = (byte)changedSlider.Value;
                    }
                    rectSelected.Fill = new SolidColorBrush(Color.FromRgb(R, G, B));
                }
            }
        }

        /// <summary>
        /// Releasing a slider commits the preview that its ValueChanged handler built.
        /// </summary>
        private void Slider_Color_RGB_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateColorPropertys();
            UpdateColorPreview();
        }

        /// <summary>
        /// Only Return or Tab commits; other keys leave the preview uncommitted.
        /// </summary>
        private void Val_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                UpdateColorPropertys();
                UpdateColorPreview();
            }
        }
        #region Brightness
        private void slider_Color_G_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        /// <summary>
        /// Negative values darken by scaling each channel by 1 + value; positive values move each
        /// channel toward 255 by that fraction, and alpha is kept. For example, R = 100 at -0.5
        /// gives 50, and at 0.5 gives 100 + 155 * 0.5 = 177.5, cast to 177.
        /// </summary>
        private void slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SelectedBrush != null)
            {
                Slider changedSlider = sender as Slider;
                if (changedSlider != null)
                {
                    byte R = SelectedBrush.Color.R;
                    byte G = SelectedBrush.Color.G;
                    byte B = SelectedBrush.Color.B;
                    byte A = SelectedBrush.Color.A;
                    if (changedSlider == this.slider_Brightness)
                    {
                        double newValue = changedSlider.Value;
                        // At 0, the value that UpdateColorPreview restores, the preview is left
                        // untouched.
                        if (newValue == 0)
                            return;
                        else if (newValue < 0)
                        {
                            newValue = newValue + 1;
                            rectSelected.Fill = new SolidColorBrush(Color.FromArgb(A, (byte)(R * newValue), (byte)(G * newValue), (byte)(B * newValue)));
                        }
                        else
                        {
                            rectSelected.Fill = new SolidColorBrush(Color.FromArgb(A, (byte)(R + (255 - R) * newValue), (byte)(G + (255 - G) * newValue), (byte)(B + (255 - B) * newValue)));

                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Losing focus commits the preview in the same way as Return or Tab in Val_KeyUp.
        /// </summary>
        private void RVal_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateColorPropertys();
            UpdateColorPreview();
        }
    }
}
