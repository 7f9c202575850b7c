/*
 * Lays out image list items in a wrap panel and loads thumbnails only for the items that currently
 * fall inside the enclosing ScrollViewer's viewport. On load the panel finds its ScrollViewer
 * ancestor and subscribes to ScrollChanged, and it unsubscribes on unload. Each scroll invalidates
 * measure, so MeasureOverride runs again: it places each ListBoxItem on a grid sized from the
 * first item, then sets or clears that item's async thumbnail source. MeasureOverride also stores
 * the last item size and viewport, which GetGroupPositionFromItemCount reads to turn an item count
 * into a height.
 */
using EPPlus.Data;
using System;
using System.Windows;
using System.Windows.Controls;

using EPPlus.Util;
using System.Windows.Media.Animation;

namespace EPPlus.UI
{
    /// <summary>
    /// イメージを並べるときに使用するExWrapPanelです
    /// </summary>
    public class ImageItemWrapPanel : WrapPanel
    {
        /// <summary>
        /// スクロールバー
        /// </summary>
        private ScrollViewer _parentScrollViewer;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ImageItemWrapPanel()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// イベントフックをセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The ancestor is looked up again on every load, and the reference kept here is the
            // one unsubscribed on unload.
            _parentScrollViewer =
                VisualUtil.FindVisualParent<ScrollViewer>(this);

            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }

            // Forces a measure pass once the ScrollViewer is known, so visible thumbnails load
            // before any scrolling happens.
            InvalidateMeasure();
        }

        /// <summary>
        /// イベントフックをはずす
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            }
        }

        /// <summary>
        /// スクロールしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Every scroll reruns MeasureOverride, which is where thumbnails are loaded or
            // cleared.
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var baseResult = base.MeasureOverride(constraint);

            // The ancestor is looked up again here instead of using _parentScrollViewer. The
            // viewport rectangle starts at the current vertical offset and spans the visible width
            // and height.
            var scrollViewer = VisualUtil.FindVisualParent<ScrollViewer>(this);
            var viewPortRect = new Rect(
                    0,
                    scrollViewer.VerticalOffset,
                    scrollViewer.ViewportWidth,
                    scrollViewer.ViewportHeight);
            LastViewPortRect = viewPortRect;

            // Maps the point at the vertical offset into the ScrollViewer's coordinates. Its X and
            // Y become the origin from which the item rectangles below are laid out.
            var xp = TranslatePoint(new Point(0, scrollViewer.VerticalOffset), scrollViewer);
            var thisRect = new Rect(xp.X, xp.Y, baseResult.Width, baseResult.Height);
            // Every item is treated as having the first item's desired size. With no items, the
            // size stays empty and no thumbnail work is done.
            var items = VisualUtil.FindVisualChilds<ListBoxItem>(this);
            var itemCount = items?.Count;

            var itemSize = Size.Empty;
            if (itemCount != null && itemCount > 0)
            {
                itemSize = items[0].DesiredSize;
            }

            if (!itemSize.IsEmpty)
            {
                LastItemSize = itemSize;

                // Columns that fit, e.g. width 500 and item width 120 give 4; a width below one
                // item still gives one column.
                var columns = Math.Max(1, (int)(thisRect.Width / itemSize.Width));
                var itemRect = new Rect(0, 0, itemSize.Width, itemSize.Height);
                for (var i = 0; i < itemCount; i++)
                {
                    // Items fill rows left to right. With 4 columns, item 5 lands in column 1 of
                    // row 1, giving X = width + thisRect.X and Y = height + thisRect.Y.
                    itemRect.X = itemRect.Width * (i % columns) + thisRect.X;
                    itemRect.Y = itemRect.Height * (i / columns) + thisRect.Y;

                    var currentItem = items[i];
                    var modelPhotoItem = currentItem.DataContext as ImageItem;
                    // An item whose DataContext is not an ImageItem, or whose template holds no
                    // Image, stops the measure with NotSupportedException.
                    if (modelPhotoItem == null)
                    {
                        throw new NotSupportedException();
                    }

                    var image = VisualUtil.FindVisualChild<Image>(currentItem);
                    if (image == null)
                    {
                        throw new NotSupportedException();
                    }

                    // Items that intersect the viewport load their thumbnail.
                    if (itemRect.IntersectsWith(viewPortRect))
                    {
                        // An Image that already has a source is not given a new one.
                        if (image.Source == null)
                        {
                            AsyncImageBehavior.SetAsyncThumbnailSource(image, new Uri(modelPhotoItem.ThumbnailPath));
                        }
                    }
                    else
                    {
                        // Items outside the viewport have their thumbnail source set to null.
                        AsyncImageBehavior.SetAsyncThumbnailSource(image, null);
                    }
                }
            }

            return baseResult;
        }

        /// <summary>
        /// These are kept from the last measure that found items and are read by
        /// GetGroupPositionFromItemCount.
        /// </summary>
        internal Size LastItemSize { get; set; }
        private Rect LastViewPortRect { get; set; }

        /// <summary>
        /// Turns an item count into a height of whole rows, using the values kept by the last
        /// measure. For example, a viewport width of 500 with 120×150 items gives floor(500/120) =
        /// 4 columns, and 10 items then give ceil(10/4) = 3 rows, or 450. A count below the column
        /// count, including zero, gives a single item height. A zero item width counts as one
        /// column, so before any measure with items the result is 0.
        /// </summary>
        public double GetGroupPositionFromItemCount(int itemCount)
        {
            decimal itemHeight = (decimal)LastItemSize.Height;
            decimal itemWidth = (decimal)LastItemSize.Width;
            decimal itemColumns = itemWidth == 0 ? 1m : Math.Max(1m, Math.Floor((decimal)LastViewPortRect.Width / itemWidth));
            double result = (double)((itemColumns <= itemCount) ? Math.Ceiling(itemCount / itemColumns) * itemHeight : itemHeight);
            return result;
        }
    }
}
