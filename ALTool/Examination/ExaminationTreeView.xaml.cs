using System.Windows;
using System.Windows.Controls;
using ALTool.Examination.TreeView;

namespace ALTool.Examination
{
    /// <summary>
    /// Interaction logic for ExaminationTreeView.xaml
    /// </summary>
    public partial class ExaminationTreeView : UserControl
    {
        public ExaminationTreeView()
        {
            InitializeComponent();
        }

        public ExaminationTreeView(InvResultModel model)
            : this()
        {
            TopModel = model;
            // A one-element array makes the top model the single root of the TreeView.
            this.DataContext = new InvResultModel[] { model };
            // Auto-scrolling is wired only while the investigation is still running.
            if (!model.Finished)
            {
                treeView.SizeChanged += new SizeChangedEventHandler(TreeViewSizeChanged);
                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollChanged);
            }
        }

        bool scrollWasTouched;
        double previousScrollableHeight;

        /// <summary>
        /// A scroll event that leaves ScrollableHeight unchanged and the view off its end is treated
        /// as a user scroll; the scroll to end is not. Once set, the flag is never cleared, so
        /// auto-scroll stops for good.
        /// </summary>
        void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (previousScrollableHeight == scrollViewer.ScrollableHeight)
                scrollWasTouched |= scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight;
            else
                previousScrollableHeight = scrollViewer.ScrollableHeight;
        }

        public InvResultModel TopModel { get; set; }

        public int TopModelID
        {
            get
            {
                if (TopModel != null)
                    return TopModel.RecordID;
                return 0;
            }
        }

        /// <summary>
        /// Keeps the newest lines in view as the tree grows, until the user scrolls.
        /// </summary>
        private void TreeViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(!scrollWasTouched)
                scrollViewer.ScrollToEnd();
        }
    }
}
