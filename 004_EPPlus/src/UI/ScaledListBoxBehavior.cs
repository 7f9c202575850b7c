/*
 * Attached behavior for a ListBox whose items are re-laid out when a scale index changes. Any
 * change to ScaleIndex refreshes the default view of ItemsSource so the items are rebuilt. When
 * the list has a VirtualizingWrapPanel and a ScrollViewer, the scroll position is kept as a
 * fraction of the extent height and restored after layout. The ScaleChanged delegate is then
 * invoked. IsScaleSelectionChanging is true only while the synchronous part of that callback runs;
 * the deferred scroll restore runs after it is reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using CodePlex.VirtualizingWrapPanel;

#pragma warning disable 1591

namespace EPPlus.UI
{
    class ScaledListBoxBehavior
    {
        /// <summary>
        /// The index value itself is never read here; any change, from the default 0 to another
        /// value, triggers the refresh and scroll restore.
        /// </summary>
        public static readonly DependencyProperty ScaleIndexProperty =
            DependencyProperty.RegisterAttached("ScaleIndex",
                typeof(int), typeof(ScaledListBoxBehavior),
                new PropertyMetadata(default(int), OnScaleIndexChanged));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static int GetScaleIndex(ListBox element)
        {
            return (int)element.GetValue(ScaleIndexProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static void SetScaleIndex(ListBox element, int value)
        {
            element.SetValue(ScaleIndexProperty, value);
        }

        public static readonly DependencyProperty IsScaleSelectionChangingProperty =
            DependencyProperty.RegisterAttached("IsScaleSelectionChanging",
                typeof(bool), typeof(ScaledListBoxBehavior),
                new PropertyMetadata(default(bool)));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static bool GetIsScaleSelectionChanging(ListBox element)
        {
            return (bool)element.GetValue(IsScaleSelectionChangingProperty);
        }
        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static void SetIsScaleSelectionChanging(ListBox element, bool value)
        {
            element.SetValue(IsScaleSelectionChangingProperty, value);
        }



        /// <summary>
        /// The handler is stored as an attached property value rather than a CLR event, so each
        /// ListBox holds one delegate, which may be multicast, and it is invoked directly by
        /// OnScaleIndexChanged.
        /// </summary>
        public static readonly DependencyProperty ScaleChangedProperty =
            DependencyProperty.RegisterAttached("ScaleChanged",
                typeof(EventHandler), typeof(ScaledListBoxBehavior),
                new PropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static EventHandler GetScaleChanged(ListBox element)
        {
            return (EventHandler)element.GetValue(ScaleChangedProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static void SetScaleChanged(ListBox element, EventHandler value)
        {
            element.SetValue(ScaleChangedProperty, value);
        }


        private static void OnScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox != null)
            {
                SetIsScaleSelectionChanging(listBox, true);

                var vwp = EPPlus.Util.VisualUtil.FindVisualChild<VirtualizingWrapPanel>(listBox);
                var sv = EPPlus.Util.VisualUtil.FindVisualChild<ScrollViewer>(listBox);
                // Stays 0 when either visual child is missing, and the restore step is then
                // skipped.
                var scrollPosRatio = 0.0;
                if( vwp != null && sv != null)
                {
                    var verticalOffset = sv.VerticalOffset;
                    // Example: an offset of 300 in an extent of 1200 gives 0.25; with an extent of
                    // 0 and an offset of 0 this is NaN, which is caught at the restore.
                    scrollPosRatio = verticalOffset / vwp.ExtentHeight;
                }

                // GetDefaultView returns null for a null ItemsSource, so the null-conditional
                // makes this a no-op when nothing is bound.
                CollectionViewSource.GetDefaultView(listBox.ItemsSource)?.Refresh();

                if( vwp != null && sv != null)
                {
                    // The new extent is not settled until layout runs after the refresh, so the
                    // restore is queued and then delayed a further 10 ms before the extent is
                    // read.
                    listBox.Dispatcher.BeginInvoke(
                        new Action(async () =>
                        {
                            await EPPlus.Util.TaskUtil.Delay(10);
                            var ExtentHeight = vwp.ExtentHeight;
                            // Example: a ratio of 0.25 and a new extent of 2000 scroll to offset
                            // 500.
                            var VerticalOffset = ExtentHeight * scrollPosRatio;
                            if (!double.IsNaN(VerticalOffset))
                            {
                                sv?.ScrollToVerticalOffset(VerticalOffset);
                            }

                        }));
                }

                // Invoked synchronously while IsScaleSelectionChanging is still true.
                var scaleChanged = GetScaleChanged(listBox);
                if (scaleChanged != null)
                {
                    scaleChanged(listBox, new EventArgs());
                }

                SetIsScaleSelectionChanging(listBox, false);
            }
        }
    }
}
