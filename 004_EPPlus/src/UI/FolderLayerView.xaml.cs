/*
 * Renders a folder path as a breadcrumb, with an arrow icon and a name button in FolderLayerPanel
 * for each shell item after the first. SetFolderLayer rebuilds the panel and forces a layout pass,
 * so that UpdateFolderLayer can compare real widths. When the crumbs overflow, leading
 * arrow/button pairs are dropped behind an ellipsis, and the last one or two buttons are narrowed
 * to fit. Clicks and size changes are re-raised as internal events for the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using EPPlus.Util;
using System.Windows.Controls.Primitives;

namespace EPPlus.UI
{
    /// <summary>
    /// FolderLayerView.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderLayerView : UserControl
    {
        private ShellItem[] _shItems;
        internal event EventHandler<RoutedEventArgs> TopFolderChanged;
        internal event EventHandler<RoutedEventArgs> FolderLayerChanged;
        internal event EventHandler<SizeChangedEventArgs> FolderLayerViewSizeChanged;

        public FolderLayerView()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(FolderLayerView_SizeChanged);
            TopFolderButton.Click += TopFolderButton_Click;
        }

        void FolderLayerView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (FolderLayerViewSizeChanged != null) FolderLayerViewSizeChanged(this, e);
        }

        void TopFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (TopFolderChanged != null) TopFolderChanged(sender, e);
        }

        /// <summary>
        /// Sender is the clicked FolderLayerNameButton itself, so handlers can read its FolderPath
        /// and Depth.
        /// </summary>
        void FolderNameButton_Click(object sender, RoutedEventArgs e)
        {
            if (FolderLayerChanged != null) FolderLayerChanged(sender, e);
        }

        /// <summary>
        /// A null argument reuses the stored items, so the first call must supply an array. Item 0
        /// gets no crumb, and each later item adds an arrow and then a button. UpdateFolderLayer
        /// relies on these pairs when it removes two children at a time. Exceptions from fitting
        /// are swallowed, leaving the unfitted crumbs in place.
        /// </summary>
        internal void SetFolderLayer(EPPlus.Util.ShellItem[] shItems)
        {
            ClearFolderLayer();
            if (shItems != null) _shItems = shItems;
            for (int i = 1; i < _shItems.Length; i++)
            {
                Path path = new Path();
                path.Style = Application.Current.Resources["FolderLayerIconStyle"] as Style;
                path.Fill = Application.Current.Resources["FolderLayerIconFgBrush"] as Brush;
                path.Data = Application.Current.Resources["IconPath_FolderLayer_ArrowNext"] as Geometry;
                FolderLayerPanel.Children.Add(path);

                FolderLayerNameButton btn = new FolderLayerNameButton();
                btn.Depth = i;
                btn.DisplayName = _shItems[i].DisplayName;
                btn.FolderName = _shItems[i].DisplayName;
                btn.FolderPath = _shItems[i].Path;
                btn.FolderNameButtonClicked += new EventHandler<RoutedEventArgs>(FolderNameButton_Click);
                FolderLayerPanel.Children.Add(btn);
            }
            this.UpdateLayout();
            try { UpdateFolderLayer(); }
            catch { }
        }

        private void UpdateFolderLayer()
        {
            // Width left for crumbs: the view's width minus the top button and a fixed 22-unit
            // margin.
            double folderLayerWidth = this.ActualWidth - TopFolderButton.ActualWidth - 22;
            if (folderLayerWidth < 0) return;
            if (folderLayerWidth >= FolderLayerPanel.ActualWidth) return;

            List<FolderLayerNameButton> btns = VisualUtil.FindVisualChilds<FolderLayerNameButton>(FolderLayerPanel);
            if (btns == null || btns.Count <= 0) return;

            // Example: with five buttons and the panel too wide, each pass removes the first
            // arrow/button pair and re-lays out. The loop stops when the panel fits or two buttons
            // remain, and then an arrow and an ellipsis are prepended.
            if (btns.Count >= 3)
            {
                int bcount = btns.Count;
                while (folderLayerWidth < FolderLayerPanel.ActualWidth)
                {
                    FolderLayerPanel.Children.RemoveRange(0, 2);
                    this.UpdateLayout();

                    bcount--;
                    if (bcount <= 2) break;
                }
                InsertSeparetIcon(0);
                InsertEllipisIcon(1);

                if (folderLayerWidth >= FolderLayerPanel.ActualWidth) return;
                btns = VisualUtil.FindVisualChilds<FolderLayerNameButton>(FolderLayerPanel);
                if (btns == null || btns.Count <= 0) return;
            }
            // With more than two buttons left, no narrowing is attempted.
            if (btns.Count > 2) return;

            // Starting from the panel width and subtracting every button leaves the width of the
            // arrows and ellipsis, so widthLimit is the room actually available for buttons.
            double buttonTotalWidth = FolderLayerPanel.ActualWidth;
            foreach (FolderLayerNameButton btn in btns) buttonTotalWidth -= btn.ActualWidth;
            double widthLimit = folderLayerWidth - buttonTotalWidth;
            if (widthLimit < 0) return;

            // A single button gets the whole limit; the helper only checks that the limit is
            // positive.
            if (btns.Count == 1)
            {
                FolderLayerNameButton button = btns[0];
                if (GetCorrectCurrentButtonWidth(widthLimit, button.ActualWidth) > 0)
                    button.Width = widthLimit;
            }
            else
            {
                // Example: with widthLimit 300, a parent 200 wide and a current button 250 wide,
                // the parent gets min(300/3, 200) = 100. That leaves 200, and the current button
                // gets min(200, 250) = 200.
                FolderLayerNameButton parentButton = btns[0];
                FolderLayerNameButton currentButton = btns[1];
                double parentButtonWidth = GetCorrectParentButtonWidth(widthLimit, parentButton.ActualWidth);
                widthLimit -= parentButtonWidth;
                double currentButtonWidth = GetCorrectCurrentButtonWidth(widthLimit, currentButton.ActualWidth);
                if (parentButtonWidth > 0 && currentButtonWidth > 0)
                {
                    parentButton.Width = parentButtonWidth;
                    currentButton.Width = currentButtonWidth;
                }
            }
        }

        /// <summary>
        /// Returns the smaller of the limit and the button's own width, falling back to the limit
        /// when that width is zero or negative.
        /// </summary>
        private double GetCorrectCurrentButtonWidth(double setWidth, double currentButtonWidth)
        {
            double btnWidth = setWidth;
            if (currentButtonWidth < btnWidth && currentButtonWidth > 0)
                btnWidth = currentButtonWidth;
            return btnWidth;
        }

        /// <summary>
        /// Same rule, but capped at a third of the limit, so the parent crumb leaves at least two
        /// thirds for the current one.
        /// </summary>
        private double GetCorrectParentButtonWidth(double setWidth, double parentButtonWidth)
        {
            double btnWidth = setWidth / 3;
            if (parentButtonWidth < btnWidth && parentButtonWidth > 0)
                btnWidth = parentButtonWidth;
            return btnWidth;
        }

        /// <summary>
        /// Re-lays out after inserting, so the next width check sees the new arrow.
        /// </summary>
        private void InsertSeparetIcon(int insertIndex)
        {
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
            path.Style = Application.Current.Resources["FolderLayerIconStyle"] as Style;
            path.Fill = Application.Current.Resources["FolderLayerIconFgBrush"] as Brush;
            path.Data = Application.Current.Resources["IconPath_FolderLayer_ArrowNext"] as Geometry;
            FolderLayerPanel.Children.Insert(insertIndex, path);
            this.UpdateLayout();
        }

        private void InsertEllipisIcon(int insertIndex)
        {
            TextBlock textblock = new TextBlock();
            textblock.Text = "…";
            textblock.VerticalAlignment = VerticalAlignment.Center;
            FolderLayerPanel.Children.Insert(insertIndex, textblock);
            this.UpdateLayout();
        }

        private void ClearFolderLayer()
        {
            FolderLayerPanel.Children.Clear();
        }
    }
}
