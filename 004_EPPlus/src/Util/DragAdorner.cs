/*
 * Draws a half-transparent copy of a dragged ImageEditView's cached photo on the adorner layer of
 * a given visual. The caller moves the image by setting CurrentPoint and Offset. Both properties
 * are registered with AffectsRender, so each change triggers a fresh OnRender. Attach and Detach
 * add it to or remove it from the layer at most once, tracked by _isAttached, and the constructor
 * attaches immediately. Rendering draws nothing unless the adorned element is an ImageEditView
 * whose photo has a cache path.
 */
using EPPlus.Data;
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Util
{
    class DragAdorner : Adorner
    {
        // Coordinates for the left-top corner of the adorner.
        public static readonly DependencyProperty CurrentPointProperty = DependencyProperty.Register(
            "CurrentPoint", 
            typeof(Point),
            typeof(DragAdorner),
            new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender));

        // Offset represent differences between CurrentPoint and coordinates for the left-top corner.
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset",
            typeof(Point),
            typeof(DragAdorner),
            new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender));

        private AdornerLayer _layer;

        private ImageBrush imageBrush = new ImageBrush();

        private bool _isAttached;

        public DragAdorner(Visual visual, UIElement adornedElement, Point point, Point offset) : base(adornedElement)
        {
            // The layer comes from the visual argument, not from the adorned element. It can be
            // null, in which case Attach and Detach do nothing.
            _layer = AdornerLayer.GetAdornerLayer(visual);
            CurrentPoint = point;
            Offset = offset;
            Attach();
        }

        public Point CurrentPoint
        {
            get { return (Point)GetValue(CurrentPointProperty); }
            set { SetValue(CurrentPointProperty, value); }
        }

        public Point Offset
        {
            get { return (Point)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public void Attach()
        {
            if (_layer != null && !_isAttached)
            {
                _layer.Add(this);
                _isAttached = true;
            }
        }

        public void Detach()
        {
            if (_layer != null && _isAttached)
            {
                _layer.Remove(this);
                _isAttached = false;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing origin is CurrentPoint plus Offset, for example (100,50) + (-10,-5) =
            // (90,45).
            var p = new Point(CurrentPoint.X + Offset.X, CurrentPoint.Y + Offset.Y);

            // DragAdornerになるものは、ImageEditViewに限定
            if (!(AdornedElement is UI.ImageEditView imageEditView) || imageEditView.TemplatePhoto?.CachePath == null)
                return;
            var filePath = Path.Combine(ProjectManager.GetInstance().TemplateDataManager.WorkingBaseDirPath, imageEditView.TemplatePhoto.CachePath);

            // The bitmap is loaded on the first render and reused afterwards. A later change to
            // the photo's cache path is not picked up by this adorner.
            if (imageBrush.ImageSource == null)
            {
                imageBrush.ImageSource = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                imageBrush.Opacity = 0.5;
            }
            // The rectangle's top-left is p shifted by half the adorned element's rendered size,
            // and its size is the view's MinItemSize. Example: p (90,45) with a rendered size of
            // 200x100 gives a top-left of (190,95).
            var adornerRect = new Rect(
                p.X + AdornedElement.RenderSize.Width / 2, 
                p.Y + AdornedElement.RenderSize.Height / 2, 
                imageEditView.MinItemSize.Width, 
                imageEditView.MinItemSize.Height);

            drawingContext.DrawRectangle(imageBrush, null, adornerRect);
        }
    }
}
