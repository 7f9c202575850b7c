/*
 * Lets XAML give an Image a Uri through attached properties and have the bitmap loaded by an
 * awaited call, with the result applied to Image.Source. All three Uri properties share one change
 * handler, which picks normal, extended or thumbnail loading from the name of the property that
 * changed. Each change stamps the Image with a new GUID in a private attached property. The
 * handler checks that stamp before and after the load, so only the latest change can set Source. A
 * shared semaphore caps how many loads run at once, and ImageExtension's load-error flag is
 * updated after each attempt.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Util
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Holds only static members. The three Uri properties feed AsyncSource_Changed, while AsyncTag
    /// is private bookkeeping with no change callback.
    /// </summary>
    class AsyncImageBehavior
    {
        //==========================================================================================
        // [attached propery] AsyncSource
        //==========================================================================================
        public static readonly DependencyProperty AsyncSourceProperty =
            DependencyProperty.RegisterAttached(
                "AsyncSource",
                typeof(Uri),
                typeof(AsyncImageBehavior),
                new PropertyMetadata(null, AsyncSource_Changed));

        /// <summary>
        /// AsyncSource loads without the extended option and with a decode width of 0. Setting it
        /// to null clears Image.Source.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static Uri GetAsyncSource(Image element)
        {
            return (Uri)element.GetValue(AsyncSourceProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetAsyncSource(Image element, Uri value)
        {
            element.SetValue(AsyncSourceProperty, value);
        }

        //==========================================================================================
        // [attached propery] AsyncSourceEx
        //==========================================================================================
        public static readonly DependencyProperty AsyncSourceExProperty =
            DependencyProperty.RegisterAttached(
                "AsyncSourceEx",
                typeof(Uri),
                typeof(AsyncImageBehavior),
                new PropertyMetadata(null, AsyncSource_Changed));

        /// <summary>
        /// Same handler as AsyncSource, but the property name makes it pass true for extended
        /// loading.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static Uri GetAsyncSourceEx(Image element)
        {
            return (Uri)element.GetValue(AsyncSourceExProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetAsyncSourceEx(Image element, Uri value)
        {
            element.SetValue(AsyncSourceExProperty, value);
        }

        //==========================================================================================
        // [attached propery] AsyncThumbnailSource
        //==========================================================================================
        public static readonly DependencyProperty AsyncThumbnailSourceProperty =
            DependencyProperty.RegisterAttached(
                "AsyncThumbnailSource",
                typeof(Uri),
                typeof(AsyncImageBehavior),
                new PropertyMetadata(null, AsyncSource_Changed));

        /// <summary>
        /// Same handler again, but it passes ImageUtil.ThumbnailDecodePixelWidth as the decode
        /// width instead of 0.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static Uri GetAsyncThumbnailSource(Image element)
        {
            return (Uri)element.GetValue(AsyncThumbnailSourceProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetAsyncThumbnailSource(Image element, Uri value)
        {
            element.SetValue(AsyncThumbnailSourceProperty, value);
        }

        //==========================================================================================
        // [attached propery] AsyncTag
        //==========================================================================================
        public static readonly DependencyProperty AsyncTagProperty =
            DependencyProperty.RegisterAttached(
                "AsyncTag",
                typeof(object),
                typeof(AsyncImageBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// AsyncTag holds the GUID string of the most recent change, so a pending load can tell
        /// whether it is still current.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Image))]
        private static object GetAsyncTag(Image element)
        {
            return element.GetValue(AsyncTagProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(object))]
        private static void SetAsyncTag(Image element, object value)
        {
            element.SetValue(AsyncTagProperty, value);
        }

        //==========================================================================================
        // attached propery Changed
        //==========================================================================================
        private static AsyncSemaphore _semaphore = new AsyncSemaphore(ImageUtil.AsyncImageThreadNum);

        /// <summary>
        /// Runs as async void: the property system gets control back at the first await, and later
        /// steps resume on the captured dispatcher context. Every WaitAsync here is matched by the
        /// Release in finally.
        /// </summary>
        private static async void AsyncSource_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Image image = sender as Image;
            if (image == null)
                return;

            // Reset before waiting, so a true flag from an earlier Uri does not linger while the
            // new one is queued.
            ImageExtension.SetIsLoadError(image, false);

            // タグに識別子をセットしておく
            var guid = Guid.NewGuid().ToString();
            // Example: if Uri A and then Uri B are set quickly, A's call later reads B's GUID and
            // returns without touching Source.
            SetAsyncTag(image, guid);

            await _semaphore.WaitAsync();
            try
            {
                // (アニメーションフレームを切り替えた時にこのコードが実行されてしまった場合の対策)
                // タグを識別子をチェックし、異なっている場合は無視する
                if ((string)GetAsyncTag(image) != guid)
                    return;

                if (e.NewValue != null)
                {
                    Window window = VisualUtil.FindVisualParent<Window>(image);
                    // When no Window ancestor is found, Source is cleared and the error flag stays
                    // false.
                    if (window == null)
                    {
                        // この属性を設定したウィンドウ以外のウィンドウが呼ばれた場合は、nullを設定して終了する
                        image.Source = null;
                        return;
                    }

                    // Only AsyncSourceEx sets the extended flag, and only AsyncThumbnailSource
                    // gets a nonzero decode width. A plain AsyncSource change gets false and 0.
                    bool isExtendedLoad = e.Property.Name.Equals(AsyncSourceExProperty.Name); // 拡張読み込みするか
                    int thumbnailDatodePixelWidth = e.Property.Name.Equals(AsyncThumbnailSourceProperty.Name) ? ImageUtil.ThumbnailDecodePixelWidth : 0;

                    // 実際に読み込む
                    BitmapImage result = await ImageUtil.GetBitmapImageAsync(e.NewValue as Uri, isExtendedLoad, thumbnailDatodePixelWidth);
                    // Checked again because the load itself awaited; a change made during it wins.
                    if ((string)GetAsyncTag(image) != guid)
                        return;
                    // A null result keeps whatever Source the Image already had. The error flag is
                    // set only when no image is shown at all.
                    if (result != null)
                    {
                        image.Source = result;
                    }

                    // 読み込めたかチェック
                    ImageExtension.SetIsLoadError(image, image.Source == null);
                }
                else
                {
                    // A null Uri clears the picture without loading anything.
                    image.Source = null;
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
