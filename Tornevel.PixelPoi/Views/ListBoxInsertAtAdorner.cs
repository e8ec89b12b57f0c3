using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Tornevel.PixelPoi.Views
{
    /// <summary>
    /// Draws a 3-unit line that marks an insert position. The line is on the top edge of the
    /// adorned element, or on the bottom edge when IsAfter is true.
    /// </summary>
    public class ListBoxInsertAtAdorner : Adorner
    {
        // Be sure to call the base class constructor.
        public ListBoxInsertAtAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Not hit-testable, so the marker never takes mouse input from the elements under it.
            IsHitTestVisible = false;
            // Throws if LightBorderBrush cannot be found in the resource lookup chain.
            BorderBrush = (Brush)FindResource("LightBorderBrush");
            VerticalAlignment = VerticalAlignment.Top;
        }

        public bool IsAfter
        {
            get { return (bool)GetValue(IsAfterProperty); }
            set { SetValue(IsAfterProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes a change to IsAfter redraw the line at once.
        /// </summary>
        public static readonly DependencyProperty IsAfterProperty =
                DependencyProperty.Register(
                        "IsAfter",
                        typeof(bool),
                        typeof(ListBoxInsertAtAdorner),
                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush BorderBrush { get; set; }

        // A common way to implement an adorner's rendering behavior is to override the OnRender
        // method, which is called by the layout system as part of a rendering pass.
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (IsAfter)
                drawingContext.DrawLine(new Pen(BorderBrush, 3), new Point(0, DesiredSize.Height), new Point(DesiredSize.Width, DesiredSize.Height));
            else
                drawingContext.DrawLine(new Pen(BorderBrush, 3), new Point(0, 0), new Point(DesiredSize.Width, 0));
        }
    }
}
