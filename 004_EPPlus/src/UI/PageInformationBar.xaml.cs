/*
 * Shows the selected edit item's position, size and rotation in millimetres, and ID-card info
 * icons, in a WPF user control. Assigning TargetEditViewItem detaches from the previous item,
 * recomputes the values in UpdateItemInfo and subscribes to TemplateItemUpdated so later edits
 * refresh them. UpdateItemInfo first clears the five nullable values, then fills them by the
 * template item's runtime type, converting pixels with ScreenUtil.PX2MM. The three info icons
 * start collapsed and SetInfoIcon shows them only in ID-card mode. PageInformationValueConverter
 * turns the nullable values into one-decimal text.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.Util;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace EPPlus.UI {
    /// <summary>
    /// PageInformationBar.xaml の相互作用ロジック
    /// </summary>
    public partial class PageInformationBar : UserControl {
        /// <summary>
        /// Text the converter returns for a null value, so a missing measurement shows as a
        /// placeholder instead of a number.
        /// </summary>
        static public readonly string PAGE_INFORMATION_EMPTY_VALUE_TEXT = "-";

        /// <summary>
        /// Page number with a default of 1; nothing in this class writes it or PageCount.
        /// </summary>
        static public readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(int), typeof(PageInformationBar),
                                                            new FrameworkPropertyMetadata(1));

        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        static public readonly DependencyProperty PageCountProperty =
        DependencyProperty.Register("PageCount", typeof(int), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(1));

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        /// <summary>
        /// Left edge of the item in millimetres (centre minus half the width); null when no item is
        /// set or the item type matches no branch.
        /// </summary>
        static public readonly DependencyProperty ItemPositionXProperty =
        DependencyProperty.Register("ItemPositionX", typeof(double?), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(null));

        public double? ItemPositionX
        {
            get { return (double?) GetValue(ItemPositionXProperty); }
            set { SetValue(ItemPositionXProperty, value); }
        }

        static public readonly DependencyProperty ItemPositionYProperty =
        DependencyProperty.Register("ItemPositionY", typeof(double?), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(null));

        public double? ItemPositionY
        {
            get { return (double?)GetValue(ItemPositionYProperty); }
            set { SetValue(ItemPositionYProperty, value); }
        }

        static public readonly DependencyProperty ItemWidthProperty =
        DependencyProperty.Register("ItemWidth", typeof(double?), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(null));

        public double? ItemWidth
        {
            get { return (double?)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        static public readonly DependencyProperty ItemHeightProperty =
        DependencyProperty.Register("ItemHeight", typeof(double?), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(null));

        public double? ItemHeight
        {
            get { return (double?)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        static public readonly DependencyProperty ItemRotateAngleProperty =
        DependencyProperty.Register("ItemRotateAngle", typeof(double?), typeof(PageInformationBar),
                                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Stays null for TemplateSender and TemplateSendee items, because those branches never set
        /// an angle.
        /// </summary>
        public double? ItemRotateAngle
        {
            get { return (double?)GetValue(ItemRotateAngleProperty); }
            set { SetValue(ItemRotateAngleProperty, value); }
        }

        /// <summary>
        /// Changed only through SetTargetEditViewItem and UnsetTargetEditViewItem, so the
        /// TemplateItemUpdated subscription always matches the stored item.
        /// </summary>
        private EditViewItemBase _targetEditViewItem;
        public EditViewItemBase TargetEditViewItem
        {
            get { return _targetEditViewItem; }
            set { SetTargetEditViewItem(value); }
        }

        public PageInformationBar() {
            InitializeComponent();
            InitInfo();
        }

        /// <summary>
        /// Unsubscribes before replacing so the old item's events stop refreshing this bar.
        /// Assigning the same item again removes and re-adds the handler, so it is never attached
        /// twice. Assigning null leaves every value null.
        /// </summary>
        void SetTargetEditViewItem(EditViewItemBase item) {
            UnsetTargetEditViewItem();
            this._targetEditViewItem = item;
            this.UpdateItemInfo();
            if (item != null) {
                this._targetEditViewItem.TemplateItemUpdated += new EventHandler(this.TargetItem_TemplateItemUpdated);
            }
        }

        private void TargetItem_TemplateItemUpdated(object sender, EventArgs e) {
            this.UpdateItemInfo();
        }

        void UnsetTargetEditViewItem() {
            if (this._targetEditViewItem != null) {
                // A new delegate instance still removes the handler, because delegate equality
                // compares target and method.
                this._targetEditViewItem.TemplateItemUpdated -= new EventHandler(this.TargetItem_TemplateItemUpdated);
                this._targetEditViewItem = null;
            }
        }

        /// <summary>
        /// Values are reset first so stale numbers from the previous item never remain. The type
        /// checks are separate if statements, so a later matching branch overwrites an earlier one.
        /// </summary>
        private void UpdateItemInfo() {
            ItemPositionX = null;
            ItemPositionY = null;
            ItemWidth = null;
            ItemHeight = null;
            ItemRotateAngle = null;

            if (_targetEditViewItem == null) {
                return;
            }

            var itemBase = _targetEditViewItem.TemplateItem;

            //　画像の場合
            if (itemBase is TemplatePhoto) {
                var photo = itemBase as TemplatePhoto;
                // For ImageEditView the size is scaled by 96 divided by the bitmap's DPI. For
                // example, OriginalWidth 1000, scale 1 and 192 DPI give 500 px before PX2MM. With
                // no BitmapImage the DPI falls back to 96, making the factor 1.
                if (_targetEditViewItem is ImageEditView) {
                    double dpiX = 0.0;
                    double dpiY = 0.0;
                    Image image = null;

                    BitmapImage imageSource = null;

                    // Requires ImageDockPanel to have at least one child; otherwise the indexer
                    // throws. A first child that is not an Image gives null.
                    image = _targetEditViewItem.ImageDockPanel.Children[0] as Image;

                    if (image != null)
                        imageSource = image.Source as BitmapImage;

                    dpiX = (imageSource == null) ? (double)96 : imageSource.DpiX;
                    dpiY = (imageSource == null) ? (double)96 : imageSource.DpiY;

                    // Position is the centre minus half the scaled size. For example, CenterX 400,
                    // OriginalWidth 200, scale 0.5 at 96 DPI gives 400 - 50 = 350 px.
                    ItemPositionX = ScreenUtil.PX2MM(photo.CenterX - photo.OriginalWidth * photo.scale / 2 * (96.0f / dpiX));
                    ItemPositionY = ScreenUtil.PX2MM(photo.CenterY - photo.OriginalHeight * photo.scale / 2 * (96.0f / dpiY));
                    ItemWidth = ScreenUtil.PX2MM(photo.OriginalWidth * photo.scale * (96.0f / dpiX));
                    ItemHeight = ScreenUtil.PX2MM(photo.OriginalHeight * photo.scale * (96.0f / dpiY));
                    ItemRotateAngle = photo.angle;
                } else if (_targetEditViewItem is PhotoEditView) {
                    // A non-empty crop rectangle replaces the original size. For example, a 300 px
                    // wide crop with DecodeScale 0.5 and scale 2 gives a width of 300 px.
                    int iImgWidth = (photo?.crop == null || photo.crop.Rect.IsEmpty) ? photo.OriginalWidth : photo.crop.Rect.Width;
                    int iImgHeight = (photo?.crop == null || photo.crop.Rect.IsEmpty) ? photo.OriginalHeight : photo.crop.Rect.Height;

                    ItemPositionX = ScreenUtil.PX2MM(photo.CenterX - iImgWidth * photo.DecodeScale * photo.scale / 2.0);
                    ItemPositionY = ScreenUtil.PX2MM(photo.CenterY - iImgHeight * photo.DecodeScale * photo.scale / 2.0);
                    ItemWidth = ScreenUtil.PX2MM(iImgWidth * photo.DecodeScale * photo.scale);
                    ItemHeight = ScreenUtil.PX2MM(iImgHeight * photo.DecodeScale * photo.scale);
                    ItemRotateAngle = photo.angle;
                }
            }

            if (itemBase is TemplateClipart) {
                var clipart = itemBase as TemplateClipart;
                // Clipart scales Width and Height by its scale, whereas the message branch below
                // uses Width and Height unscaled.
                ItemPositionX = ScreenUtil.PX2MM((double)(clipart.CenterX - clipart.Width * clipart.scale / 2));
                ItemPositionY = ScreenUtil.PX2MM((double)(clipart.CenterY - clipart.Height * clipart.scale / 2));
                ItemWidth = ScreenUtil.PX2MM((double)(clipart.Width * clipart.scale));
                ItemHeight = ScreenUtil.PX2MM((double)(clipart.Height * clipart.scale));
                ItemRotateAngle = clipart.angle;
            }

            if (itemBase is TemplateMessage) {
                var message = itemBase as TemplateMessage;
                ItemPositionX = ScreenUtil.PX2MM((double)(message.CenterX - message.Width / 2));
                ItemPositionY = ScreenUtil.PX2MM((double)(message.CenterY - message.Height / 2));
                ItemWidth = ScreenUtil.PX2MM((double)message.Width);
                ItemHeight = ScreenUtil.PX2MM((double)message.Height);
                ItemRotateAngle = message.angle;
            }

            if (itemBase is TemplateSender) {
                var sender = itemBase as TemplateSender;
                ItemPositionX = ScreenUtil.PX2MM((double)(sender.CenterX - sender.Width * sender.Scale / 2));
                ItemPositionY = ScreenUtil.PX2MM((double)(sender.CenterY - sender.Height * sender.Scale / 2));
                ItemWidth = ScreenUtil.PX2MM((double)(sender.Width * sender.Scale));
                ItemHeight = ScreenUtil.PX2MM((double)(sender.Height * sender.Scale));
            }

            if (itemBase is TemplateSendee) {
                var sendee = itemBase as TemplateSendee;
                // Without an edited paper size the method returns with every value still null.
                // This return also skips the TemplateShape check below.
                var paperRect = ProjectManager.GetInstance().TemplateDataManager?.DataRoot?.editedPaperSize;
                if (paperRect == null) {
                    return;
                }

                // EditViewのZIndex 上, 左、下、右を壊す対策したコードです。
                Point point = new Point(sendee.Left + sendee.Width / 2.0 - paperRect.Width / 2.0, sendee.Top + sendee.Height / 2.0 - paperRect.Height / 2.0);

                // point.X is the item's centre measured from the paper's centre, so subtracting
                // half the width yields Left minus half the paper width. For example, Left 100,
                // Width 50 and paper width 600 give 125 - 300 - 25 = -200 px.
                ItemPositionX = ScreenUtil.PX2MM(point.X - sendee.Width / 2.0);
                ItemPositionY = ScreenUtil.PX2MM(point.Y - sendee.Height / 2.0);
                ItemWidth = ScreenUtil.PX2MM((double)sendee.Width);
                ItemHeight = ScreenUtil.PX2MM((double)sendee.Height);
            }

            if (itemBase is TemplateShape) {
                var shape = itemBase as TemplateShape;
                switch (shape.type) {
                    // A line's height is its stroke thickness, converted from points to pixels and
                    // then to millimetres. The vertical position centres that thickness on
                    // CenterY.
                    case TemplateShape.Kind.line:
                        ItemPositionX = ScreenUtil.PX2MM(shape.CenterX - shape.Width / 2.0);
                        ItemPositionY = ScreenUtil.PX2MM(shape.CenterY - ScreenUtil.PT2PX(shape.lineWidth) / 2);
                        ItemWidth = ScreenUtil.PX2MM((double)shape.Width);
                        ItemHeight = ScreenUtil.PX2MM(ScreenUtil.PT2PX(shape.lineWidth));
                        break;
                    default:
                        ItemPositionX = ScreenUtil.PX2MM(shape.CenterX - shape.Width / 2.0);
                        ItemPositionY = ScreenUtil.PX2MM(shape.CenterY - shape.Height / 2.0);
                        ItemWidth = ScreenUtil.PX2MM((double)shape.Width);
                        ItemHeight = ScreenUtil.PX2MM((double)shape.Height);
                        break;
                }

                // Set for both line and other shapes after the switch.
                ItemRotateAngle = shape.Angle;
            }
        }

        /// <summary>
        /// Hides the icons first, so they stay collapsed unless SetInfoIcon finds ID-card mode.
        /// </summary>
        private void InitInfo() {
            InitInfoIcon();
            SetInfoIcon();
        }

        /// <summary>
        /// Re-evaluates the icons after project state changes. It only ever makes them visible; if
        /// ID-card mode is off, icons already shown stay shown.
        /// </summary>
        public void UpdateInfoIcon() {
            this.SetInfoIcon();
        }

        private void InitInfoIcon() {
            PaperCountInfo.Visibility = Visibility.Collapsed;
            PaperSideInfo.Visibility = Visibility.Collapsed;
            OrientationInfo.Visibility = Visibility.Collapsed;
        }

        private void SetInfoIcon() {
            ProjectManager project = ProjectManager.GetInstance();
            // Icons appear only when IsIDCardFunction returns true (a null TemplateDataManager
            // counts as false) and cardEditInfo is set.
            if (project.TemplateDataManager?.IsIDCardFunction() != true ||
                project.ProjectInfo.editInfo.cardEditInfo == null)
                return;

            PaperCountInfo.Visibility = Visibility.Visible;
            PaperSideInfo.Visibility = Visibility.Visible;
            OrientationInfo.Visibility = Visibility.Visible;
            // Vertical selects the vertical icon; any other orientation value selects the
            // landscape icon.
            TemplateDataManager.PaperOrientation pageType = (TemplateDataManager.PaperOrientation)project.TemplateDataManager.Data.orientation;
            ProjectManager.EnableWorkSpaceName spaceName = project.EnableWorkSpacesName;

            // 用紙の向きアイコンパスを取得
            var orientationIconPath = pageType == TemplateDataManager.PaperOrientation.Vertical ? "IconPath_SetVertical" : "IconPath_SetLandscape";
            
            // カード数情報アイコンを変更
            var cardInfoIconPath = "IconPath_SetCardCount1and2";
            // No1Card and No2Card get their own icons; every other workspace value falls back to
            // the combined one-and-two icon.
            if (spaceName == ProjectManager.EnableWorkSpaceName.No1Card) {
                cardInfoIconPath = "IconPath_SetCardCount1";
            } else if(spaceName == ProjectManager.EnableWorkSpaceName.No2Card) {
                cardInfoIconPath = "IconPath_SetCardCount2";
            } else {
                cardInfoIconPath = "IconPath_SetCardCount1and2";
            }

            // 両面印刷情報アイコンを変更
            var twoSideInfoIconPath = "IconPath_SetCardOneSide";
            var isTwoMode = project.IsIdCardTwoSideMode();
            twoSideInfoIconPath = isTwoMode ? "IconPath_SetCardTwoSide" : "IconPath_SetCardOneSide";

            // FindResource throws if a key is not found, and the as-cast yields null if the
            // resource is not a Geometry.
            this.OrientationInfo.Data = this.FindResource(orientationIconPath) as System.Windows.Media.Geometry;
            this.PaperCountInfo.Data = this.FindResource(cardInfoIconPath) as System.Windows.Media.Geometry;
            this.PaperSideInfo.Data = this.FindResource(twoSideInfoIconPath) as System.Windows.Media.Geometry;
        }
    }

    /// <summary>
    /// One-way converter from the nullable measurement values to display text, with the binding
    /// parameter choosing length or angle handling.
    /// </summary>
    class PageInformationValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return PageInformationBar.PAGE_INFORMATION_EMPTY_VALUE_TEXT;
            }

            // "Width" and "Height" turn on the small-length clamp; "Angle" appends the rotation
            // unit. Any other or null parameter gets plain formatting.
            bool isLength = parameter != null && (parameter.ToString() == "Width" || parameter.ToString() == "Height");
            bool isAngle = parameter != null && parameter.ToString() == "Angle" ;

            // Unboxing requires the value to be a boxed double; a boxed non-null double? arrives
            // as a double.
            double convertedValue = (double)value;
            // A positive length below 0.1, such as 0.04, becomes 0.1, so a tiny but real size
            // never shows as 0.0. Zero and negative values are left as they are.
            if (isLength && convertedValue > 0 && convertedValue < 0.1)
                convertedValue = 0.1;

            // AwayFromZero rounds a midpoint like 2.25 up to 2.3 and -1.25 to -1.3, instead of to
            // the even digit.
            convertedValue = Math.Round((double)convertedValue, 1, MidpointRounding.AwayFromZero);

            if (!isAngle)
            {
                // string.Format uses the current thread culture, not the culture argument, for the
                // decimal separator.
                return string.Format("{0:f1}", convertedValue);
            }
            else
            {
                return string.Format("{0:f1}", convertedValue) + Resources.IDS_PAGE_INFORMATION_ROTATE_ANGLE_UNIT;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display only; converting text back to a value is not supported.
            throw new NotSupportedException();
        }
    }
}
