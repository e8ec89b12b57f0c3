/*
 * Produces a bitmap exactly PixelsCount pixels tall for a device, either by rasterizing a line of
 * formatted text or by scaling a stored image. The XmlInclude attributes on the abstract base let
 * XmlSerializer write and read either subclass wherever the base type is declared. The image
 * provider exposes its picture to XML as PNG bytes, and the text provider exposes its colours as
 * strings.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    [XmlInclude(typeof(ImageFromTextProvider))]
    [XmlInclude(typeof(ImageFromImageProvider))]
    public abstract class BitmapProvider
    {
        /// <summary>
        /// Implementations return a bitmap whose pixel height equals device.PixelsCount; the image
        /// provider returns null when it holds no image.
        /// </summary>
        public abstract BitmapSource GetBitmap(DeviceDescriptor device);
    }

    public class ImageFromImageProvider : BitmapProvider
    {
        [XmlIgnore]
        public BitmapSource SourceImage 
        { 
            get; 
            set; 
        }

        [XmlElement("SourceImage")]
        public byte[] SourceImageRaw
        {
            // Each read re-encodes the image as PNG, so every access costs a full encode; the
            // result is null while no image is set.
            get
            {
                if (SourceImage == null)
                    return null;

                using (var stream = new MemoryStream())
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(SourceImage));

                    encoder.Save(stream);
                    stream.Flush();

                    return stream.ToArray();
                }
            }
            
            set
            {
                // Only PNG data decodes here; other formats throw from PngBitmapDecoder. The frame
                // is decoded at once, as the stream is closed afterwards.
                using (var stream = new MemoryStream(value))
                {
                    var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                    SourceImage = decoder.Frames.First();

                    System.Console.WriteLine(SourceImageRaw);
                }
            }
        }

        /// <summary>
        /// Draws the source stretched into a width-by-height rectangle of a DrawingVisual and
        /// renders that into a 96 DPI target, so the result has exactly that many pixels; the
        /// caller chooses the aspect ratio.
        /// </summary>
        private static BitmapSource CreateResizedImage(ImageSource source, int width, int height)
        {
            var rect = new Rect(0, 0, width, height);

            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(source, rect));

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(group);

            var resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            resizedImage.Render(drawingVisual);

            return resizedImage;
        }

        public override BitmapSource GetBitmap(DeviceDescriptor device)
        {
            if (SourceImage == null)
                return null;

            // The width is scaled by the same factor as the height: a 400 by 200 image on an 80
            // pixel device gives scale 2.5 and a 160 by 80 bitmap, with the width truncated.
            var scale = ((double)SourceImage.PixelHeight) / device.PixelsCount;
            return CreateResizedImage(SourceImage, (int)(SourceImage.PixelWidth / scale), device.PixelsCount);
        }
     }

    public class ImageFromTextProvider : BitmapProvider, System.ICloneable
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string FontName { get; set; }

        [XmlAttribute]
        public double FontSize { get; set; }

        [XmlIgnore]
        public System.Windows.Media.Color TextColor { get; set; }

        /// <summary>
        /// Color.ToString gives a hex string such as #FFFFA500 for the default orange, and
        /// ColorConverter parses that or a named colour back; an unparsable string throws while
        /// deserializing.
        /// </summary>
        [XmlAttribute("TextColor")]
        public string TextColorRaw 
        {
            get
            {
                return TextColor.ToString();
            }

            set
            {
                TextColor = (System.Windows.Media.Color) (ColorConverter.ConvertFromString(value));
            }
        }

        [XmlIgnore]
        public System.Windows.Media.Color BackgroundColor { get; set; }

        [XmlAttribute("BackgroundColor")]
        public string BackgroundColorRaw 
        {
            get
            {
                return BackgroundColor.ToString();
            }

            set
            {
                BackgroundColor = (System.Windows.Media.Color)(ColorConverter.ConvertFromString(value));
            }
        }

        [XmlAttribute] public double OffsetX { get; set; }
        [XmlAttribute] public double OffsetY { get; set; }
        [XmlAttribute] public bool FlipX { get; set; }
        [XmlAttribute] public bool FlipY { get; set; }

        public ImageFromTextProvider()
        {
            FontSize = 100;
            FontName = "Arial";
            TextColor = System.Windows.Media.Colors.Orange;
            BackgroundColor = System.Windows.Media.Colors.Black;
            Text = "Tornevel PixelPoi";
            OffsetX = 0;
            OffsetY = 0;
            FlipX = false;
            FlipY = false;
        }

        public override BitmapSource GetBitmap(DeviceDescriptor device)
        {
            // Font size and offsets grow with the device height: an 80 pixel device gives scale
            // 0.6, so the default size 100 draws at 60 units.
            var scale = 0.0075 * device.PixelsCount;

            var text = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(FontName), FontSize * scale, new SolidColorBrush(TextColor));

            // The width covers the text moved by its scaled offset, from 1 up to 2000 pixels;
            // longer text is cut off at the right.
            var image = new RenderTargetBitmap((int)System.Math.Max(1, System.Math.Min(text.WidthIncludingTrailingWhitespace + OffsetX * scale, 2000)), device.PixelsCount, 96, 96, PixelFormats.Default);
            var visual = new DrawingVisual();
            var context = visual.RenderOpen();

            // The background is drawn before any transform is pushed, so flipping never moves it
            // off the bitmap.
            context.DrawRectangle(new SolidColorBrush(BackgroundColor), null, new Rect(0, 0, image.PixelWidth, image.PixelHeight));

            // Flips mirror about the bitmap centre. The translate is pushed inside the flip, so
            // with FlipX set a positive OffsetX moves the text to the left on the result.
            context.PushTransform(new ScaleTransform { ScaleX = FlipX ? -1 : 1, ScaleY = FlipY ? -1 : 1, CenterX = image.PixelWidth / 2, CenterY = image.PixelHeight / 2 });
            context.PushTransform(new TranslateTransform(OffsetX * scale, OffsetY * scale));
            context.DrawText(text, new Point(0, 0));
            
            context.Pop();
            context.Pop();
            // Closing commits the drawing to the visual, so Render comes only after the two pops
            // and the close.
            context.Close();

            image.Render(visual);

            return image;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The memberwise copy shares the strings, which cannot change, and copies the colour,
            // number and flag values.
            var clone = (ImageFromTextProvider) MemberwiseClone();
            clone.TextColor = TextColor;
            clone.BackgroundColor = BackgroundColor;

            return clone;
        }

        #endregion
    }
}
