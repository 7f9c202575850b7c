/*
 * Shows a photo's capture date and time as outlined text over an image frame. CreateTextBlock
 * builds the text from PhotoDateTime and the application's date/time settings, then wraps it in a
 * filling Viewbox inside ImageDockPanel, so the text stretches to the item's size.
 * InitializeEditView adopts a TemplateImageDateTime, places the view by its centre and size, and
 * derives the resize limits from its scale. During editing the item can only move and resize with
 * a fixed aspect ratio. Each resize writes a new scale into the same TemplateImageDateTime and
 * rebuilds the text; each move writes the new centre. PhotoDateTime must be set before the text is
 * built, otherwise it formats the default DateTime.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 写真の撮影日時 Viewクラス(画像枠の写真に付く)
    /// </summary>
    internal class DateTimeEditView : EditViewItemBase
    {
        /// <summary>
        /// 日時の表示・非表示(編集画面の日時表示の設定と結ぶ)
        /// </summary>
        public static readonly DependencyProperty IsViewVisibleProperty = DependencyProperty.Register("IsViewVisible", typeof(bool), typeof(DateTimeEditView),
            new FrameworkPropertyMetadata(true, OnIsViewVisibleChanged));

        /// <summary>
        /// Bound to the editor's date display setting. The change callback switches Visibility, so
        /// the default true leaves the view visible.
        /// </summary>
        public bool IsViewVisible
        {
            get { return (bool)GetValue(IsViewVisibleProperty); }
            set { SetValue(IsViewVisibleProperty, value); }
        }

        private static void OnIsViewVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var view = obj as DateTimeEditView;
            // Collapsed also removes the view from layout, not only from sight.
            view.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The same object passed to InitializeEditView. The UpdateTemplateData* overrides write
        /// into it directly.
        /// </summary>
        private TemplateImageDateTime _dateInfo;

        /// <summary>
        /// 写真の撮影日時
        /// </summary>
        public DateTime PhotoDateTime { get; set; }

        /// <summary>
        /// 置いている文字の大きさ(作り直した文字を置くまでは前の文字の大きさ)
        /// </summary>
        public Size LastSize { get; private set; }

        public static DateTimeEditView CreateEditView(TemplateDataManager templateDataManager, TemplateImageDateTime info, Canvas parentCanvas)
        {
            return new DateTimeEditView(templateDataManager, info, parentCanvas);
        }

        public DateTimeEditView(TemplateDataManager templateDataManager, TemplateImageDateTime info, Canvas parentCanvas)
            : base(templateDataManager, info, parentCanvas)
        {
            InitializeComponent();
            _dateInfo = info;
            // With the aspect ratio kept, a base-class resize scales width and height together;
            // rotation is disabled and its thumb hidden.
            IsMaintainAspectRatio = true;
            IsSelectable = true;
            CanMove = true;
            CanDetileSetting = false;
            CanRotate = false;
            CanMultiSelect = false;
            CanMoveWorkSpace = false;
            CanMoveCenter = false;
            RotateThumbVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 日時の文字を作り直し、その大きさを返す
        /// </summary>
        public Size CreateTextBlock()
        {
            // Rebuilds the text using the info last passed to the constructor or
            // InitializeEditView.
            return CreateTextBlock(_dateInfo);
        }

        public Size CreateTextBlock(TemplateImageDateTime info)
        {
            var config = AppConfig.GetInstance();
            string format = config.DateTimeFormat;
            if (config.TimeDisplays)
            {
                // The time part is appended to the configured date format after a space.
                format += " HH:mm";
            }

            // A missing info or non-positive scale counts as 1.
            double scale = (info != null && info.scale > 0) ? info.scale : 1;
            var text = new OutlinedTextBlock
            {
                Text = PhotoDateTime.ToString(format, CultureInfo.InvariantCulture),
                FontFamily = new FontFamily(config.DateTimeFontFamily),
                FontSize = ScreenUtil.PT2PX(config.DateTimeFontSize) * scale,
                Fill = new SolidColorBrush(config.DateTimeColor),
                Stroke = config.IsDateTimeEdge ? new SolidColorBrush(config.DateTimeEdgeColor) : null,
            };
            // The outline is a tenth of the font size but at least 1: FontSize 40 gives 4,
            // FontSize 5 gives 1; it is 0 without an edge.
            text.StrokeThickness = config.IsDateTimeEdge ? Math.Max(1, text.FontSize / 10) : 0;
            // Measuring with unlimited space yields the text's natural size, which is returned as
            // DesiredSize.
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            ImageDockPanel.Children.Clear();
            // Earlier content is discarded. Stretch.Fill lets the text follow the item's width and
            // height independently.
            ImageDockPanel.Children.Add(new Viewbox { Child = text, Stretch = Stretch.Fill });

            return text.DesiredSize;
        }

        /// <summary>
        /// 日時情報の位置と大きさで配置する
        /// </summary>
        public void InitializeEditView(TemplateImageDateTime info)
        {
            // Later scale and centre updates are written into this info.
            _dateInfo = info;
            UpdateTemplateItem(info);
            // Text is created only if none exists yet; existing text is kept as it is.
            if (ImageDockPanel.Children.Count == 0)
            {
                CreateTextBlock(info);
            }
            // ここで置く文字(CreateTextBlockで作った文字)の大きさを、次に置き直すまで持つ
            LastSize = ((Viewbox)ImageDockPanel.Children[0]).Child.DesiredSize;
            // Width and Height come from the info; the centre is in template centre coordinates.
            SetPositionByCenter(this, info.CenterX, info.CenterY, info.Width, info.Height);
            // info.Width / scale is the size at scale 1. The minimum is half that and the maximum
            // four times that, e.g. Width 200 at scale 2 gives a base of 100, a minimum of 50 and
            // a maximum of 400. The scale is floored at 0.01 to avoid dividing by zero.
            MinItemSize = new Size(info.Width / Math.Max(0.01, info.scale) * 0.5, info.Height / Math.Max(0.01, info.scale) * 0.5);
            MaxItemSize = new Size(info.Width / Math.Max(0.01, info.scale) * 4, info.Height / Math.Max(0.01, info.scale) * 4);
            ItemId = info.itemId;
        }

        protected override void UpdateTemplate(bool isUndo = true)
        {
            // Only the centre is written and isUndo is ignored, so no undo entry is made here.
            UpdateTemplateDataCenter();
        }

        protected override void UpdateTemplateDataCenter()
        {
            // The canvas centre of the item is converted to template centre coordinates before
            // storing.
            Point center = GetCenterPointInCenterCordinate();
            _dateInfo.CenterX = (float)center.X;
            _dateInfo.CenterY = (float)center.Y;
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            // 大きさは文字の倍率として持つ
            double baseWidth = _dateInfo.Width / Math.Max(0.01, _dateInfo.scale);
            // The new scale is the current width over the width at scale 1; a base of 100 and
            // Width 150 give 1.5.
            _dateInfo.scale = (float)(Width / baseWidth);
            // Stores the pixel size truncated to integers.
            _dateInfo.size = new int[] { (int)Width, (int)Height };
            // 置き直すかどうかは新しい倍率の文字の大きさと比べる
            LastSize = CreateTextBlock();
            UpdateTemplateDataCenter();
        }
    }
}
