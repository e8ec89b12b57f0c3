/*
 * Control that drives a circular image shader found in its template as PART_Effect. Each of the
 * six dependency properties shares one change callback, which turns the bitmap size and the stick,
 * cord, stretch, direction and phase values into effect parameters. Nothing is pushed until both a
 * Source and the template's effect exist, so OnApplyTemplate pushes the current values once the
 * effect is found.
 */
using Tornevel.PixelPoi.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Tornevel.PixelPoi.Controls
{
    public class POIImage : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(BitmapSource), typeof(POIImage), new PropertyMetadata(null, Property_Changed));
        public static readonly DependencyProperty StretchMultiplierProperty = 
            DependencyProperty.Register("StretchMultiplier", typeof(double), typeof(POIImage), new PropertyMetadata(1.0, Property_Changed));
        public static readonly DependencyProperty PhaseProperty =
            DependencyProperty.Register("Phase", typeof(double), typeof(POIImage), new PropertyMetadata(0.0, Property_Changed));
        public static readonly DependencyProperty ClockwiseRotationProperty =
            DependencyProperty.Register("ClockwiseRotation", typeof(bool), typeof(POIImage), new PropertyMetadata(true, Property_Changed));
        public static readonly DependencyProperty StickLengthProperty =
            DependencyProperty.Register("StickLength", typeof(double), typeof(POIImage), new PropertyMetadata(408.0, Property_Changed));
        public static readonly DependencyProperty CordLengthProperty =
            DependencyProperty.Register("CordLength", typeof(double), typeof(POIImage), new PropertyMetadata(0.0, Property_Changed));

        public BitmapSource Source
        {
            get { return ((BitmapSource)GetValue(SourceProperty)); }
            set { this.SetValue(SourceProperty, value); }
        }

        public double StretchMultiplier
        {
            get { return ((double)GetValue(StretchMultiplierProperty)); }
            set { this.SetValue(StretchMultiplierProperty, value); }
        }

        public double Phase
        {
            get { return ((double)GetValue(PhaseProperty)); }
            set { this.SetValue(PhaseProperty, value); }
        }

        public bool ClockwiseRotation
        {
            get { return ((bool)GetValue(ClockwiseRotationProperty)); }
            set { this.SetValue(ClockwiseRotationProperty, value); }
        }

        public double StickLength
        {
            get { return ((double)GetValue(StickLengthProperty)); }
            set { this.SetValue(StickLengthProperty, value); }
        }

        public double CordLength
        {
            get { return ((double)GetValue(CordLengthProperty)); }
            set { this.SetValue(CordLengthProperty, value); }
        }

        /// <summary>
        /// Shared by all six properties, so any single change recomputes every effect parameter.
        /// </summary>
        private static void Property_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as POIImage).UpdateEffect();
        }

        static POIImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(POIImage), new FrameworkPropertyMetadata(typeof(POIImage)));
        }

        private CircularImageEffect _circularEffect;

        private void UpdateEffect()
        {
            if (this.Source == null || _circularEffect == null) return;
            _circularEffect.PixelsCount = Source.PixelHeight;
            // Example: a 1300-pixel-wide image with multiplier 1 gives 0.5 * 2 / 1 = 1.0; a
            // 2600-pixel-wide image gives 0.5, and multiplier 2 halves either value.
            _circularEffect.TilesCount = 0.5 * (2600.0 / Source.PixelWidth) / this.StretchMultiplier;
            // Fraction of the radius taken up by the cord: with cord 0 the image reaches the
            // centre, and with cord equal to the stick length (408 by default) it starts halfway
            // out.
            _circularEffect.InnerRadius = this.CordLength / (this.CordLength + this.StickLength);
            _circularEffect.Direction = this.ClockwiseRotation ? 1 : -1;
            _circularEffect.Phase = this.Phase;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when no element has that name, and UpdateEffect then does
            // nothing until a template with the effect is applied.
            _circularEffect = (CircularImageEffect)Template.FindName("PART_Effect", this);
            UpdateEffect();
        }
    }
}
