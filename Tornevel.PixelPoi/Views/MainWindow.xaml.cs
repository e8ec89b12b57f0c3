using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Tornevel.PixelPoi.ViewModels;

namespace Tornevel.PixelPoi.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: pictures are dragged from the modes list onto a
    /// sequence's element list, where ListBoxInsertAtAdorner marks the insert position.
    /// </summary>
    public partial class MainWindow : WPFControls.Base.WindowBase
    {
        private Point _dragStart;
        private ListBoxInsertAtAdorner _insertAdorner;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Picture_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Kept in window coordinates, the same ones MouseMove measures in.
            _dragStart = e.GetPosition(this);
        }

        private void Picture_MouseMove(object sender, MouseEventArgs e)
        {
            var picture = (FrameworkElement)sender;
            Vector moved = e.GetPosition(this) - _dragStart;
            // A drag starts only past the system minimum distance, so a plain click on a picture
            // starts none.
            if (e.LeftButton == MouseButtonState.Pressed
                && (System.Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || System.Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Keyed by the view model type, the same key DragOver and Drop look for; only Copy
                // is offered.
                DragDrop.DoDragDrop(picture, new DataObject(typeof(SingleModeViewModel), picture.DataContext), DragDropEffects.Copy);
            }
        }

        private void Sequence_DragOver(object sender, DragEventArgs e)
        {
            // Handled, so the ListBox's own drag handling does not replace the effect set here.
            e.Effects = e.Data.GetDataPresent(typeof(SingleModeViewModel)) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
            if (e.Effects == DragDropEffects.None)
                return;

            var list = (ListBox)sender;
            bool isAfter;
            ListBoxItem item = FindInsertItem(list, e, out isAfter);
            // The marker is rebuilt only when the item or the side changes, not on every DragOver.
            if (_insertAdorner != null && (_insertAdorner.AdornedElement != item || _insertAdorner.IsAfter != isAfter))
                RemoveInsertAdorner();
            if (_insertAdorner == null && item != null)
            {
                _insertAdorner = new ListBoxInsertAtAdorner(item) { IsAfter = isAfter };
                AdornerLayer.GetAdornerLayer(item).Add(_insertAdorner);
            }
        }

        private void Sequence_DragLeave(object sender, DragEventArgs e)
        {
            RemoveInsertAdorner();
        }

        private void Sequence_Drop(object sender, DragEventArgs e)
        {
            // Removed first, so the marker also goes when the drop is rejected below.
            RemoveInsertAdorner();
            var singleMode = e.Data.GetData(typeof(SingleModeViewModel)) as SingleModeViewModel;
            var list = (ListBox)sender;
            var sequence = list.DataContext as SequenceModeViewModel;
            if (singleMode == null || sequence == null)
                return;

            bool isAfter;
            ListBoxItem item = FindInsertItem(list, e, out isAfter);
            // An empty list inserts at 0; a drop on the lower half of item 2 gives index 3.
            int index = item == null ? 0 : list.ItemContainerGenerator.IndexFromContainer(item) + (isAfter ? 1 : 0);
            sequence.InsertElement(index, singleMode);
            e.Handled = true;
        }

        /// <summary>
        /// The item the insert position is next to: the one under the pointer (after it when the
        /// pointer is in its lower half), else the last item (after it); null for an empty list.
        /// </summary>
        private static ListBoxItem FindInsertItem(ListBox list, DragEventArgs e, out bool isAfter)
        {
            // Walks up from the element under the pointer to its ListBoxItem, or null over empty
            // space.
            var item = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                // Lower half means after: with an item 40 high, Y 25 gives true and Y 15 false.
                isAfter = e.GetPosition(item).Y > item.ActualHeight / 2;
                return item;
            }

            isAfter = true;
            if (list.Items.Count == 0)
                return null;
            return list.ItemContainerGenerator.ContainerFromIndex(list.Items.Count - 1) as ListBoxItem;
        }

        private void RemoveInsertAdorner()
        {
            if (_insertAdorner == null)
                return;
            // The layer can be gone once the item has left the tree, hence the null check.
            AdornerLayer.GetAdornerLayer(_insertAdorner.AdornedElement)?.Remove(_insertAdorner);
            _insertAdorner = null;
        }
    }
}
