/*
 * Wraps a compiled pixel shader, loaded as an assembly resource, as a WPF effect whose brush input
 * and six numeric parameters are dependency properties. Each double property is registered with
 * PixelShaderConstantCallback, so setting it copies the value into a numbered float register of
 * the shader, and Input is bound to sampler register 0. The constructor pushes every current value
 * once, which is how the default values reach the shader.
 */
using System;

namespace Tornevel.PixelPoi.Effects
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    public class CircularImageEffect : ShaderEffect
    {
        public CircularImageEffect()
        {
            PixelShader pixelShader = new PixelShader();
            // A relative component URI resolves the .ps resource inside the named assembly, so
            // renaming that assembly or moving the file means changing this string.
            pixelShader.UriSource = new Uri("/Tornevel Pixel Utility;component/Effects/CircularImageEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Property-changed callbacks do not run for default values, so without these calls the
            // shader registers would keep their initial contents until each property was set.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(InnerRadiusProperty);
            this.UpdateShaderValue(FadeConstantProperty);
            this.UpdateShaderValue(TilesCountProperty);
            this.UpdateShaderValue(PixelsCountProperty);
            this.UpdateShaderValue(DirectionProperty);
            this.UpdateShaderValue(PhaseProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }
        public double FadeConstant
        {
            get { return (double)GetValue(FadeConstantProperty); }
            set { SetValue(FadeConstantProperty, value); }
        }
        public double TilesCount
        {
            get { return (double)GetValue(TilesCountProperty); }
            set { SetValue(TilesCountProperty, value); }
        }
        public double PixelsCount
        {
            get { return (double)GetValue(PixelsCountProperty); }
            set { SetValue(PixelsCountProperty, value); }
        }
        public double Direction
        {
            get { return (double)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
        public double Phase
        {
            get { return (double)GetValue(PhaseProperty); }
            set { SetValue(PhaseProperty, value); }
        }


        /// <summary>
        /// The brush is sampled by the shader through sampler register 0.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(CircularImageEffect), 0);

        /// <summary>
        /// The callback index is the constant register: InnerRadius c0, FadeConstant c1, TilesCount
        /// c2, PixelsCount c3, Direction c4 and Phase c5. These indices must match the registers
        /// the shader reads.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));
        public static readonly DependencyProperty FadeConstantProperty = DependencyProperty.Register("FadeConstant", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));
        public static readonly DependencyProperty TilesCountProperty = DependencyProperty.Register("TilesCount", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(2)));
        public static readonly DependencyProperty PixelsCountProperty = DependencyProperty.Register("PixelsCount", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(80.0, PixelShaderConstantCallback(3)));
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(4)));
        public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register("Phase", typeof(double), typeof(CircularImageEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(5)));
    }
}
