/*
 * Code-behind for the SharePoint data selection step, which passes mouse-wheel scrolling from its
 * tree view to the surrounding MainScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.Views
{
    public partial class SharePointDataSelectionStepView : UserControl
    {
        public SharePointDataSelectionStepView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the original event handled stops the TreeView's own scroller from consuming the
        /// wheel. A new bubbling MouseWheel event is then raised on MainScrollViewer with the same
        /// delta, so the outer page scrolls instead.
        /// </summary>
        private void TreeView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };
                MainScrollViewer.RaiseEvent(eventArg);
            }
        }
    }
}
