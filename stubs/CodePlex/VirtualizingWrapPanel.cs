// Stand-in for CodePlex's VirtualizingWrapPanel (package not served here): an items panel that
// wraps equal-sized items into rows, creates containers only for the rows in view, and scrolls
// vertically itself, reporting its extent to the ScrollViewer. The item size is the first item's.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CodePlex.VirtualizingWrapPanel
{
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        private readonly TranslateTransform _transform = new TranslateTransform();
        private Size _itemSize = Size.Empty;
        private Size _extent;
        private Size _viewport;
        private double _offset;

        public VirtualizingWrapPanel()
        {
            RenderTransform = _transform;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var children = InternalChildren;
            var generator = ItemContainerGenerator;
            int count = ItemCount;

            if (_itemSize.IsEmpty && count > 0)
            {
                var first = RealizeFrom(generator, children, 0)[0];
                first.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                _itemSize = first.DesiredSize;
            }

            int firstIndex = 0;
            int lastIndex = -1;
            if (count > 0)
            {
                int perRow = PerRow(availableSize.Width);
                double rowHeight = Math.Max(1, _itemSize.Height);
                int rows = (count + perRow - 1) / perRow;
                UpdateScrollInfo(new Size(perRow * _itemSize.Width, rows * rowHeight), availableSize);
                int rowsToBottom = double.IsInfinity(availableSize.Height)
                    ? rows : (int)Math.Ceiling((_offset + availableSize.Height) / rowHeight);
                firstIndex = (int)(_offset / rowHeight) * perRow;
                lastIndex = Math.Min(count, rowsToBottom * perRow) - 1;
                foreach (var child in RealizeFrom(generator, children, firstIndex, lastIndex - firstIndex + 1))
                    child.Measure(_itemSize);
            }
            else
            {
                UpdateScrollInfo(new Size(0, 0), availableSize);
            }

            for (int i = children.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(position);
                if (index < firstIndex || index > lastIndex)
                {
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }

            return new Size(double.IsInfinity(availableSize.Width) ? _extent.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? _extent.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;
            int perRow = PerRow(finalSize.Width);
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                InternalChildren[i].Arrange(new Rect(
                    index % perRow * _itemSize.Width, index / perRow * _itemSize.Height,
                    _itemSize.Width, _itemSize.Height));
            }
            return finalSize;
        }

        /// <summary>
        /// A reset (a refreshed view) measures the item size again.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _itemSize = Size.Empty;
                    break;
            }
        }

        private int ItemCount => ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;

        /// <summary>
        /// The containers of count items from index on, made and added where missing.
        /// </summary>
        private UIElement[] RealizeFrom(IItemContainerGenerator generator, UIElementCollection children, int index, int count = 1)
        {
            var result = new UIElement[Math.Max(0, count)];
            var start = generator.GeneratorPositionFromIndex(index);
            int childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
            using (generator.StartAt(start, GeneratorDirection.Forward, true))
            {
                for (int i = 0; i < result.Length; i++, childIndex++)
                {
                    var child = (UIElement)generator.GenerateNext(out bool isNew);
                    if (isNew)
                    {
                        if (childIndex >= children.Count)
                            AddInternalChild(child);
                        else
                            InsertInternalChild(childIndex, child);
                        generator.PrepareItemContainer(child);
                    }
                    result[i] = child;
                }
            }
            return result;
        }

        private int PerRow(double width)
        {
            if (double.IsInfinity(width) || _itemSize.IsEmpty || _itemSize.Width <= 0)
                return Math.Max(1, ItemCount);
            return Math.Max(1, (int)(width / _itemSize.Width));
        }

        private void UpdateScrollInfo(Size extent, Size viewport)
        {
            if (extent != _extent || viewport != _viewport)
            {
                _extent = extent;
                _viewport = viewport;
                ScrollOwner?.InvalidateScrollInfo();
            }
            if (_offset > Math.Max(0, _extent.Height - _viewport.Height))
                SetVerticalOffset(_offset);
        }

        #region IScrollInfo

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth => _extent.Width;
        public double ExtentHeight => _extent.Height;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => 0;
        public double VerticalOffset => _offset;
        public ScrollViewer ScrollOwner { get; set; }

        private double Row => _itemSize.IsEmpty ? 16 : _itemSize.Height;

        public void LineUp() => SetVerticalOffset(_offset - Row);
        public void LineDown() => SetVerticalOffset(_offset + Row);
        public void PageUp() => SetVerticalOffset(_offset - _viewport.Height);
        public void PageDown() => SetVerticalOffset(_offset + _viewport.Height);
        public void MouseWheelUp() => SetVerticalOffset(_offset - Row);
        public void MouseWheelDown() => SetVerticalOffset(_offset + Row);

        // Rows wrap to the width, so there is nothing to scroll sideways.
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, _extent.Height - _viewport.Height));
            if (offset != _offset)
            {
                _offset = offset;
                _transform.Y = -offset;
                ScrollOwner?.InvalidateScrollInfo();
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Scrolls the row of the item that holds visual into view.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            var element = visual as DependencyObject;
            while (element != null && VisualTreeHelper.GetParent(element) != this)
                element = VisualTreeHelper.GetParent(element);
            int childIndex = element == null ? -1 : InternalChildren.IndexOf((UIElement)element);
            if (childIndex < 0)
                return rectangle;

            int index = ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));
            double top = index / PerRow(_viewport.Width) * _itemSize.Height;
            if (top < _offset)
                SetVerticalOffset(top);
            else if (top + _itemSize.Height > _offset + _viewport.Height)
                SetVerticalOffset(top + _itemSize.Height - _viewport.Height);
            return rectangle;
        }

        #endregion
    }
}
