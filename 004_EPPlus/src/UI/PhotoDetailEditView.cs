/*
 * Builds a fixed, non-editable canvas item that shows details of a photo frame as text: its
 * capture date and time and its file name. The constructor loads the XAML, then InitializeEditView
 * takes the item data and looks up the frame's photo. It stacks one TextBlock per enabled detail,
 * each styled from the item's font info by CreateTextBlock. It then places and sizes the view from
 * the item's coordinates and sets the allowed scale range from the font size limits. Finally
 * SetDependencyProperty switches off all the editing abilities it sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Globalization;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// 写真詳細の編集ビューのコードビハインド
    /// </summary>
    class PhotoDetailEditView : EditViewItemBase
    {
        #region 定数
        /// <summary>
        /// The minimum scale is the smallest font size divided by the largest, so the item can
        /// shrink only as far as its text can.
        /// </summary>
        public float TEXT_SCALE_MIN { get { return (float)(EPPlus.Util.FontUtil.GetMinFontSize() / EPPlus.Util.FontUtil.GetMaxFontSize()); } }
        public float TEXT_SCALE_MAX { get { return 1.0f; } }
        #endregion

        #region type: TemplateType
        /// <summary>
        /// No member has the value 0, so default(TemplateType) is not a named member.
        /// </summary>
        public enum TemplateType
        {
            Load = 1,
            Copy = 2
        }
        #endregion

        #region プロパティ
        #region プロパティ：ItemSize
        /// <summary>
        /// The field is public, so it can be changed without going through ItemSize.
        /// InitializeEditView sets it from the view's width and height.
        /// </summary>
        public System.Windows.Size _itemSize;
        public System.Windows.Size ItemSize
        {
            set
            {
                _itemSize = value;
            }
            get
            {
                return _itemSize;
            }
        }
        #endregion

        #region プロパティ：TemplatePhotoDetails
        private TemplatePhotoDetails _templatePhotodetails;
        public TemplatePhotoDetails TemplatePhotoDetails
        {
            set
            {
                _templatePhotodetails = value;
            }
            get
            {
                return _templatePhotodetails;
            }
        }
        #endregion
        #endregion

        #region 編集ビューを作成する
        /// <summary>
        /// 編集ビューを作成する
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="templateItem"></param>
        /// <param name="parentCanvas"></param>
        /// <returns></returns>
        public static PhotoDetailEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
        {
            // Only forwards to the constructor, which builds and initializes the view.
            return new PhotoDetailEditView(templateDataManager, templateItem, parentCanvas);
        }
        #endregion

        #region コンストラクタ
        public PhotoDetailEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
            : base(templateDataManager, templateItem, parentCanvas)
        {
            // Must run before InitializeEditView, which clears and fills ImageDockPanel, an
            // element created here.
            InitializeComponent();
            //初期化処理
            InitializeEditView(templateDataManager, templateItem);
        }
        #endregion

        #region 初期化処理
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="templateItemBase"></param>
        private void InitializeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItemBase)
        {
            //パラメータのコピー
            _templatePhotodetails = templateItemBase as TemplatePhotoDetails;

            // Passes the base class a new TemplatePhotoDetails built from the item, so the base
            // holds a separate instance from _templatePhotodetails.
            UpdateTemplateItem(new EPPlus.Data.TemplatePhotoDetails(_templatePhotodetails));

            // Removes earlier text blocks so that only the details enabled now are shown.
            ImageDockPanel.Children.Clear();

            EPPlus.Data.TemplatePhoto photo = TemplateDataManager.Data.GetFramePhoto(_templatePhotodetails.frameIndex);
            if (photo == null)
            {
                // With no photo for the frame, no text is added, and the placement, scale limits
                // and permission flags below are not applied.
                return;
            }

            //　撮影日時
            if (TemplatePhotoDetails.details.date)
            {
                TextBlock textBlock = CreateTextBlock();

                //日付フォーマットを取得して、HH:mmを連結して文字列化する
                string datetimeFormat = EPPlus.Util.AppConfig.GetInstance().DateTimeFormat;
                // When times are enabled, a configured format F becomes F followed by a space and
                // 24-hour hours and minutes.
                if (EPPlus.Util.AppConfig.GetInstance().TimeDisplays)
                {
                    datetimeFormat += " HH:mm";
                }

                //写真の撮影日時を取得する
                DateTime dateTimeOriginal = EPPlus.Util.ImageUtil.GetDateTime(System.IO.Path.Combine(TemplateDataManager.TemplateDataDirPath, photo.CachePath));
                // The invariant culture keeps the output the same whatever the user's regional
                // settings are.
                textBlock.Text = dateTimeOriginal.ToString(datetimeFormat, CultureInfo.InvariantCulture);
                // Docking to the top stacks the blocks in the order they are added, so the date
                // line sits above the file name line.
                DockPanel.SetDock(textBlock, Dock.Top);
                ImageDockPanel.Children.Add(textBlock);
            }

            // 　画像名
            if (TemplatePhotoDetails.details.name)
            {
                TextBlock textBlock = CreateTextBlock();
                // Only the file name is shown; the directory part of imagepath is dropped.
                textBlock.Text = System.IO.Path.GetFileName(photo.imagepath);
                DockPanel.SetDock(textBlock, Dock.Top);
                ImageDockPanel.Children.Add(textBlock);
            }
            // topleft holds x then y, and size holds width then height, in canvas units.
            Canvas.SetLeft(this, _templatePhotodetails.topleft[0]);
            Canvas.SetTop(this, _templatePhotodetails.topleft[1]);
            this.Width = _templatePhotodetails.size[0];
            this.Height = _templatePhotodetails.size[1];
            RotateAngle = _templatePhotodetails.angle;
            ZOrderIndex = _templatePhotodetails.zindex;
            _itemSize = new System.Windows.Size(this.Width, this.Height);
            // Both limits scale the initial size. For example, a 200×50 item with a minimum scale
            // of 0.25 gets a MinItemSize of 50×12.5, while the MaxItemSize stays at 200×50 because
            // the maximum scale is 1.0.
            MinItemSize = new System.Windows.Size(_itemSize.Width * TEXT_SCALE_MIN, _itemSize.Height * TEXT_SCALE_MIN);
            MaxItemSize = new System.Windows.Size(_itemSize.Width * TEXT_SCALE_MAX, _itemSize.Height * TEXT_SCALE_MAX);
            ScaleMin = TEXT_SCALE_MIN;
            ScaleMax = TEXT_SCALE_MAX;
            ItemId = _templatePhotodetails.itemId;
            //依存性プロパティのセット
            SetDependencyProperty();
        }
        #endregion

        #region 写真の添付ファイル情報を作成
        private TextBlock CreateTextBlock()
        {
            // The owner window supplies the screen DPI used below to scale the text against
            // PRINT_DPI.
            Window mainWindow = GetOwnerWindow();
            TextBlock textBlock = new TextBlock
            {
                TextWrapping = TextWrapping.NoWrap,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };

            //編集ビューの出力プロパティ構築
            EPPlus.Data.TemplateFontInfo fontInfo = _templatePhotodetails.fontInfo;
            // The color array is read as red, green, blue, alpha, while FromArgb takes alpha
            // first; for example {255, 0, 0, 128} gives half-transparent red.
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb((byte)(fontInfo.color[3]),
                                                              (byte)(fontInfo.color[0]),
                                                              (byte)(fontInfo.color[1]),
                                                              (byte)(fontInfo.color[2]));
            textBlock.Foreground = new SolidColorBrush(color);
            textBlock.FontFamily = new System.Windows.Media.FontFamily(fontInfo.fontName);

            // The stored font size is multiplied by the factor from FontUtil.GetDIP. The layout
            // transform then scales the block by the DPI ratio computed against PRINT_DPI.
            textBlock.FontSize = Convert.ToDouble(fontInfo.size) * EPPlus.Util.FontUtil.GetDIP();
            textBlock.FontWeight = FontWeights.Normal;
            // With NoWrap, long text is cut at a character with an ellipsis instead of running
            // onto more lines.
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlock.TextAlignment = TextAlignment.Left;
            textBlock.LayoutTransform = new ScaleTransform(GetDPIScaleX(mainWindow, PRINT_DPI), GetDPIScaleY(mainWindow, PRINT_DPI));
            return textBlock;
        }
        #endregion

        #region 依存性プロパティのセット
        /// <summary>
        /// Runs last in InitializeEditView, after the size and scale limits are set. Every flag
        /// below, including IsSelectable, is set to false.
        /// </summary>
        public void SetDependencyProperty()
        {
            //依存性プロパティセット
            IsSelectable = false;
            IsRemovable = false;    //印刷テキストのため削除不可
            CanMove = false;        //印刷テキストのため移動不可
            CanDetileSetting = false;   //印刷テキストのため詳細設定不可
            CanAlign = false;       //印刷テキストのため整列不可
            CanChangeMovableState = false;  //印刷テキストのため移動状況変更不可
            CanScaleUp = false;             //印刷テキストのため拡大不可
            CanScaleDown = false;           //印刷テキストのため縮小不可
            CanRotate = false;      //印刷テキストのため回転不可
            CanZIndexUp = false;    //印刷テキストのため重なり調整不可
            CanZIndexDown = false;  //印刷テキストのため重なり調整不可
        }
        #endregion
    }
}
