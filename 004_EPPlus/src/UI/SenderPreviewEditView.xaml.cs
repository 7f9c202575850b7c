/*
 * Shows a scaled, editable preview of a sender block (addresses, names, joint names, phone, email)
 * and lets the user pick one item, drag it or nudge it with arrow commands, and change its font
 * size through a combo box. The constructor fits the preview to the template's aspect ratio,
 * builds a SenderViewInfo and binds it as the DataContext of a SenderAddressInfoView, and can
 * place a cropped background image beneath it. The selected rectangle in _hitItem is the shared
 * routing key: SetHitTarget sets it, UnsetAllHitTarget clears it, and TargetFontSize and
 * SetSelectedItemPosition use it to reach the matching font size or rectangle in SenderViewInfo.
 * ResultSenderEditInfo reads the edited positions and sizes back into a TemplateSenderEditInfo.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for SenderPreviewEditView.xaml
    /// </summary>
    public partial class SenderPreviewEditView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Child view drawn inside PreviewArea. Its hit-target rectangles are the instances that
        /// _hitItem is compared against by reference throughout this class.
        /// </summary>
        private SenderAddressInfoView _senderAddressInfoView;
        /// <summary>
        /// Bound as the child view's DataContext. It holds every item's rectangle and font size in
        /// template units, and every edit made here is written into it.
        /// </summary>
        private SenderViewInfo _senderViewInfo;

        /// <summary>
        /// Current sender template. Its Width and Height define the coordinate space used for
        /// clamping and for converting preview pixels to template units. The Update methods replace
        /// it.
        /// </summary>
        protected EPPlus.Data.TemplateSender _templateSender;
        /// <summary>
        /// Shrinks the fitted preview to 80%. For example, a fitted width of 500 becomes 400.
        /// </summary>
        private const double PREVIEW_SCALE = 0.8;

        /// <summary>
        /// Preview size in pixels. These values are the divisors in MouseMove and KeyMoveItem that
        /// turn screen movement into template units.
        /// </summary>
        private double _previewWidth;
        private double _previewHeight;
        private bool _fontSizeIsEnable;
        /// <summary>
        /// Last accepted font size text. It changes only when the text parses as a double.
        /// </summary>
        private string _selectedFontSize;

        /// <summary>
        /// Currently selected hit-target rectangle, or null when nothing is selected.
        /// TargetFontSize and SetSelectedItemPosition do nothing useful while it is null.
        /// </summary>
        private System.Windows.Shapes.Rectangle _hitItem;
        /// <summary>
        /// Anchor for drag deltas. MouseMove resets it after each applied step, so each offset
        /// covers only the movement since the previous event, not the whole drag.
        /// </summary>
        private System.Windows.Point _startPoint;
        private System.Windows.Point _currentPoint;
        /// <summary>
        /// True only from a mouse down on a hit target until the next button up or mouse leave.
        /// MouseMove ignores motion while it is false.
        /// </summary>
        private bool _mouseDown = false;

        /// <summary>
        /// Created on first access to KeyboardInputCommand and reused afterwards.
        /// </summary>
        private ICommand _keyboardInputCommand;

        /// <summary>
        /// Fraction of an item's width or height that the validate methods keep inside the sender
        /// area. With 0.25, at least a quarter of the item stays visible on either side.
        /// </summary>
        static private double _moveOffsetRatio = 0.25;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for bindings in the XAML. It does nothing when no handler is
        /// attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The order matters: InitializeComponent must run first so that FontSizeComboBox and
        /// PreviewOperationArea exist before handlers are attached and before their Max sizes are
        /// read.
        /// </summary>
        public SenderPreviewEditView(EPPlus.Data.TemplateSender templateSender, Window ownerWindow)
        {
            InitializeComponent();

            _templateSender = templateSender;
            _senderViewInfo = new SenderViewInfo(_templateSender);

            FontSizeComboBox.LostFocus += FontSizeComboBoxLostFocus;
            FontSizeComboBox.SelectionChanged += FontSizeComboBoxSelectionChanged;

            _senderAddressInfoView = new SenderAddressInfoView();
            // Starts with the font size box disabled and blank, because nothing is selected yet.
            FontSizeInvalid();

            // Fits the template into the operation area. A portrait template uses MaxHeight; a
            // landscape or square template uses MaxWidth, and the other side follows the ratio.
            // Example: Width 100, Height 200, MaxHeight 600 gives 300 x 600, then 240 x 480 after
            // scaling. Width 200, Height 100, MaxWidth 600 gives 600 x 300, then 480 x 240.
            PreviewWidth = templateSender.Height > templateSender.Width ? PreviewOperationArea.MaxHeight * templateSender.Width / templateSender.Height : PreviewOperationArea.MaxWidth;
            PreviewHeight = templateSender.Height > templateSender.Width ? PreviewOperationArea.MaxHeight : PreviewOperationArea.MaxWidth * templateSender.Height / templateSender.Width;
            // Scaling is applied after fitting, so the aspect ratio is kept and both sides shrink
            // by the same factor.
            PreviewWidth *= PREVIEW_SCALE;
            PreviewHeight *= PREVIEW_SCALE;

            // The scale factors come from the owner window's DPI measured against
            // EditViewItemBase.PRINT_DPI, and they are stored on the view model before any of the
            // initialisation calls below run.
            _senderViewInfo.ScaleX = EditViewItemBase.GetDPIScaleX(ownerWindow, EditViewItemBase.PRINT_DPI);
            _senderViewInfo.ScaleY = EditViewItemBase.GetDPIScaleY(ownerWindow, EditViewItemBase.PRINT_DPI);

            // Sequence: name set, then font sizes, then restore. ResetButton_Click and
            // UpdateTemplateSender reuse the same Initialize pair but never call
            // RestoreSenderEditItemInfo.
            _senderViewInfo.InitializeNameSet();
            _senderViewInfo.InitializeFontSize();

            _senderViewInfo.RestoreSenderEditItemInfo();

            // The DataContext is set before Measure so that bindings are in place when layout
            // runs.
            _senderAddressInfoView.DataContext = _senderViewInfo;
            // The child view is not yet in the visual tree, so Measure and Arrange at the
            // template's own size force it to lay out in template units before it is added to
            // PreviewArea below.
            _senderAddressInfoView.Measure(new Size(templateSender.Width, templateSender.Height));

            _senderAddressInfoView.Arrange(new Rect(new Size(templateSender.Width, templateSender.Height)));
            _senderAddressInfoView.UpdateLayout();


            // The background image is used only in the IsPAFunction mode, and only when a
            // background file name is set and that file exists under the template data directory.
            // Otherwise the preview shows the sender view alone.
            EPPlus.Data.TemplateDataManager templateDataManager = EPPlus.Data.ProjectManager.GetInstance().TemplateDataManager;
            EPPlus.Data.TemplateData templateData = templateDataManager.Data;
            string templateDataDirPath = templateDataManager.TemplateDataDirPath;
            if (templateDataManager.IsPAFunction())    //背景画像あると見やすいという意見がでた　
            {
                //今回は背景も入れるが印字してはだめ
                if (!string.IsNullOrEmpty(templateData.backgroundData?.backgroundImage) && System.IO.File.Exists(System.IO.Path.Combine(templateDataDirPath, templateData.backgroundData.backgroundImage)))
                {
                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                    BitmapImage backImage = new BitmapImage();
                    backImage.BeginInit();
                    // OnLoad reads all of the pixels when EndInit runs, so the image file is not
                    // kept open after loading.
                    backImage.CacheOption = BitmapCacheOption.OnLoad;
                    backImage.UriSource = new Uri(System.IO.Path.Combine(templateDataDirPath, templateData.backgroundData.backgroundImage));
                    backImage.EndInit();
                    // The image is stretched to the full preview size, and its source is cut down
                    // to the sender's part of the background below.
                    image.Width = PreviewWidth;
                    image.Height = PreviewHeight;
                    //背景イメージは全体のサイズを加味して小さくなっている。
                    int cropX = (int)(templateData.sender.CenterX + templateData.Width / 2 - templateData.sender.Width / 2) * backImage.PixelWidth / templateData.Width + 1;
                    // The sender's centre is measured from the template's centre. Adding half the
                    // template size and subtracting half the sender size gives the sender's
                    // top-left corner, which is then scaled to bitmap pixels and shifted by 1.
                    // Example for X: template Width 1000, CenterX 200, sender Width 300 gives 200
                    // + 500 - 150 = 550. With PixelWidth 2000 that is 1100, then 1101.
                    int cropY = (int)(templateData.sender.CenterY + templateData.Height / 2 - templateData.sender.Height / 2) * backImage.PixelHeight / templateData.Height + 1;
                    // The crop size scales in the same way. Example: sender Width 450 * 2000 /
                    // 1000 = 900 pixels wide.
                    int cropWidth = templateData.sender.Width * backImage.PixelWidth / templateData.Width;
                    int cropHeight = templateData.sender.Height * backImage.PixelHeight / templateData.Height;
                    // Shrinks the crop until it ends inside the bitmap, so the Int32Rect passed to
                    // CroppedBitmap stays within the pixel bounds. Example: cropX 1101 + cropWidth
                    // 900 = 2001 > 2000, so cropWidth becomes 899.
                    while (cropX + cropWidth > backImage.PixelWidth)
                    {
                        cropWidth--;
                    }
                    while (cropY + cropHeight > backImage.PixelHeight)
                    {
                        cropHeight--;
                    }
                    // The cropped bitmap becomes the image source, so only the sender's slice of
                    // the background is shown.
                    CroppedBitmap croppedBitmap = new CroppedBitmap(backImage, new System.Windows.Int32Rect(cropX, cropY, cropWidth, cropHeight));
                    image.Source = croppedBitmap;
                    // Added before the sender view, so it sits beneath it; later children of a
                    // panel render on top of earlier ones.
                    PreviewArea.Children.Add(image);
                }
            }

            PreviewArea.Children.Add(_senderAddressInfoView);
        }

        /// <summary>
        /// Builds the saved edit result from the current view model. It returns an empty
        /// TemplateSenderEditInfo with all fields at their defaults when there is no project
        /// manager, no template data manager, or a blank layout id. Items whose text is blank stay
        /// null because GetSenderEditItemInfo returns null for them.
        /// </summary>
        public EPPlus.Data.TemplateSenderEditInfo ResultSenderEditInfo()
        {
            EPPlus.Data.TemplateSenderEditInfo templateSenderEditInfo = new EPPlus.Data.TemplateSenderEditInfo();


            string copySenderNameLayout = null;
            EPPlus.Data.ProjectManager projectManager = EPPlus.Data.ProjectManager.GetInstance();
            if (projectManager == null)
            {
                return templateSenderEditInfo;
            }
            EPPlus.Data.TemplateDataManager templateDataManager = projectManager.TemplateDataManager;
            if (templateDataManager == null)
            {
                return templateSenderEditInfo;
            }
            // In the IsPAFunction mode, the id of the template's data root is used as dataRootID.
            // Otherwise the sender's name set layout string is used.
            if (templateDataManager.IsPAFunction())
            {
                copySenderNameLayout = templateDataManager.DataRoot?.id;
            }
            else
            {
                copySenderNameLayout = _templateSender.addressGroup.nameSet.layout;
            }

            if (!string.IsNullOrWhiteSpace(copySenderNameLayout))
            {
                templateSenderEditInfo.dataRootID = copySenderNameLayout;
            }
            else
            {
                return templateSenderEditInfo;
            }
            // fontName is null when the template has no fontInfo.
            templateSenderEditInfo.fontName = _templateSender.fontInfo?.fontName;

            // Each item stores its text together with the rectangle and font size currently held
            // by SenderViewInfo, so drags and font size changes made in this view end up here.
            templateSenderEditInfo.address1 = GetSenderEditItemInfo(_senderViewInfo.Address1, _senderViewInfo.Address1TextRect, _senderViewInfo.Address1FontSize);
            templateSenderEditInfo.address2 = GetSenderEditItemInfo(_senderViewInfo.Address2, _senderViewInfo.Address2TextRect, _senderViewInfo.Address2FontSize);

            templateSenderEditInfo.firstName = GetSenderEditItemInfo(_senderViewInfo.FirstName, _senderViewInfo.FirstNameRect, _senderViewInfo.FirstNameFontSize);
            templateSenderEditInfo.familyName = GetSenderEditItemInfo(_senderViewInfo.FamilyName, _senderViewInfo.FamilyNameRect, _senderViewInfo.FamilyNameFontSize);

            // Joint names come in pairs of list entry and numbered rectangle or font size. Each
            // index is read only when the list is long enough and the entry is not blank. Example:
            // with two joint first names, jointFirstName1 and jointFirstName2 are filled and
            // jointFirstName3 to jointFirstName5 stay null.
            if (_senderViewInfo.JointFirstNameList.Count > 0 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFirstNameList[0]))
            {
                string content = _senderViewInfo.JointFirstNameList[0];
                System.Windows.Rect rect = _senderViewInfo.JointFirstName1Rect;
                double fontSize = _senderViewInfo.JointFirstName1FontSize;
                templateSenderEditInfo.jointFirstName1 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFamilyNameList.Count > 0 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFamilyNameList[0]))
            {
                string content = _senderViewInfo.JointFamilyNameList[0];
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName1Rect;
                double fontSize = _senderViewInfo.JointFamilyName1FontSize;
                templateSenderEditInfo.jointFamilyName1 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFirstNameList.Count > 1 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFirstNameList[1]))
            {
                string content = _senderViewInfo.JointFirstNameList[1];
                System.Windows.Rect rect = _senderViewInfo.JointFirstName2Rect;
                double fontSize = _senderViewInfo.JointFirstName2FontSize;
                templateSenderEditInfo.jointFirstName2 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFamilyNameList.Count > 1 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFamilyNameList[1]))
            {
                string content = _senderViewInfo.JointFamilyNameList[1];
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName2Rect;
                double fontSize = _senderViewInfo.JointFamilyName2FontSize;
                templateSenderEditInfo.jointFamilyName2 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFirstNameList.Count > 2 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFirstNameList[2]))
            {
                string content = _senderViewInfo.JointFirstNameList[2];
                System.Windows.Rect rect = _senderViewInfo.JointFirstName3Rect;
                double fontSize = _senderViewInfo.JointFirstName3FontSize;
                templateSenderEditInfo.jointFirstName3 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFamilyNameList.Count > 2 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFamilyNameList[2]))
            {
                string content = _senderViewInfo.JointFamilyNameList[2];
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName3Rect;
                double fontSize = _senderViewInfo.JointFamilyName3FontSize;
                templateSenderEditInfo.jointFamilyName3 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFirstNameList.Count > 3 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFirstNameList[3]))
            {
                string content = _senderViewInfo.JointFirstNameList[3];
                System.Windows.Rect rect = _senderViewInfo.JointFirstName4Rect;
                double fontSize = _senderViewInfo.JointFirstName4FontSize;
                templateSenderEditInfo.jointFirstName4 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFamilyNameList.Count > 3 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFamilyNameList[3]))
            {
                string content = _senderViewInfo.JointFamilyNameList[3];
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName4Rect;
                double fontSize = _senderViewInfo.JointFamilyName4FontSize;
                templateSenderEditInfo.jointFamilyName4 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFirstNameList.Count > 4 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFirstNameList[4]))
            {
                string content = _senderViewInfo.JointFirstNameList[4];
                System.Windows.Rect rect = _senderViewInfo.JointFirstName5Rect;
                double fontSize = _senderViewInfo.JointFirstName5FontSize;
                templateSenderEditInfo.jointFirstName5 = GetSenderEditItemInfo(content, rect, fontSize);
            }
            if (_senderViewInfo.JointFamilyNameList.Count > 4 && !string.IsNullOrWhiteSpace(_senderViewInfo.JointFamilyNameList[4]))
            {
                string content = _senderViewInfo.JointFamilyNameList[4];
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName5Rect;
                double fontSize = _senderViewInfo.JointFamilyName5FontSize;
                templateSenderEditInfo.jointFamilyName5 = GetSenderEditItemInfo(content, rect, fontSize);
            }

            templateSenderEditInfo.phone = GetSenderEditItemInfo(_senderViewInfo.Phone, _senderViewInfo.PhoneTextRect, _senderViewInfo.PhoneFontSize);
            templateSenderEditInfo.email = GetSenderEditItemInfo(_senderViewInfo.Email, _senderViewInfo.EmailTextRect, _senderViewInfo.EmailFontSize);
            return templateSenderEditInfo;
        }
        /// <summary>
        /// Returns null for null, empty or whitespace content. Otherwise it copies the rectangle's
        /// Left, Top, Width and Height and the font size unchanged, in whatever units
        /// SenderViewInfo holds them.
        /// </summary>
        private EPPlus.Data.TemplateSenderEditItemInfo GetSenderEditItemInfo(string content, System.Windows.Rect rect, double fontSize)
        {
            EPPlus.Data.TemplateSenderEditItemInfo templateSenderEditItemInfo = null;
            if (!string.IsNullOrWhiteSpace(content))
            {
                templateSenderEditItemInfo = new EPPlus.Data.TemplateSenderEditItemInfo();
                templateSenderEditItemInfo.content = content;
                templateSenderEditItemInfo.left = rect.Left;
                templateSenderEditItemInfo.top = rect.Top;
                templateSenderEditItemInfo.width = rect.Width;
                templateSenderEditItemInfo.height = rect.Height;
                templateSenderEditItemInfo.fontSize = fontSize;
            }
            return templateSenderEditItemInfo;
        }

        private void OutputCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Portrait templates (Height greater than Width) are aligned to the bottom; landscape and
        /// square ones are centred. The value is read from _templateSender on each get, and no
        /// change notification is raised for it.
        /// </summary>
        public VerticalAlignment PreviewVerticalAlignment
        {
            get
            {
                if (_templateSender.Height <= _templateSender.Width)
                {
                    return VerticalAlignment.Center;
                }
                else
                {
                    return VerticalAlignment.Bottom;
                }
            }
        }

        /// <summary>
        /// The setter notifies bindings. Besides sizing the preview, this value converts horizontal
        /// pixel movement into template units during drags and key moves.
        /// </summary>
        public double PreviewWidth
        {
            set
            {
                _previewWidth = value;
                NotifyPropertyChanged("PreviewWidth");
            }
            get
            {
                return _previewWidth;
            }
        }

        /// <summary>
        /// The vertical counterpart of PreviewWidth, used for the Y conversion.
        /// </summary>
        public double PreviewHeight
        {
            set
            {
                _previewHeight = value;
                NotifyPropertyChanged("PreviewHeight");
            }
            get
            {
                return _previewHeight;
            }
        }

        /// <summary>
        /// Becomes true when an item is selected in SetHitTarget. FontSizeInvalid sets it back to
        /// false.
        /// </summary>
        public bool FontSizeIsEnable
        {
            set
            {
                _fontSizeIsEnable = value;
                NotifyPropertyChanged("FontSizeIsEnable");
            }
            get
            {
                return _fontSizeIsEnable;
            }
        }

        /// <summary>
        /// Ignores null, empty or unparseable text. On success it stores the string, writes the
        /// number to the selected item through TargetFontSize, and echoes the text into the combo
        /// box. No PropertyChanged is raised for this property.
        /// </summary>
        public string SelectedFontSize
        {
            set
            {
                if(value != null && value.Length>0)
                {
                    double newFontSize;
                    // TryParse here uses the current culture, while the combo box handlers format
                    // their text with the invariant culture before calling this setter.
                    if (double.TryParse(value, out newFontSize))
                    {
                        _selectedFontSize = value;
                        // When no item is selected, this assignment matches no branch and changes
                        // nothing, but _selectedFontSize has already been updated.
                        TargetFontSize = newFontSize;
                        FontSizeComboBox.Text = value;
                    }
                }
            }
            get
            {
                return _selectedFontSize;
            }
        }

        /// <summary>
        /// Maps the selected rectangle to its font size property on SenderViewInfo. The getter
        /// returns 0 when _hitItem is null or matches no target, and SetHitTarget shows that 0 as
        /// blank text. The setter ignores unmatched cases. Any new item must also be added here, in
        /// SetSelectedItemPosition, IsHitTarget, UnsetAllHitTarget and ResultSenderEditInfo.
        /// </summary>
        public double TargetFontSize
        {
            get
            {
                if (_hitItem == _senderAddressInfoView.addressNameSetView.FamilyNameHitTarget)
                {
                    return _senderViewInfo.FamilyNameFontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.FirstNameHitTarget)
                {
                    return _senderViewInfo.FirstNameFontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName1HitTarget)
                {
                    return _senderViewInfo.JointFamilyName1FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName1HitTarget)
                {
                    return _senderViewInfo.JointFirstName1FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName2HitTarget)
                {
                    return _senderViewInfo.JointFamilyName2FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName2HitTarget)
                {
                    return _senderViewInfo.JointFirstName2FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName3HitTarget)
                {
                    return _senderViewInfo.JointFamilyName3FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName3HitTarget)
                {
                    return _senderViewInfo.JointFirstName3FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName4HitTarget)
                {
                    return _senderViewInfo.JointFamilyName4FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName4HitTarget)
                {
                    return _senderViewInfo.JointFirstName4FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName5HitTarget)
                {
                    return _senderViewInfo.JointFamilyName5FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName5HitTarget)
                {
                    return _senderViewInfo.JointFirstName5FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.Address1HitTarget)
                {
                    return _senderViewInfo.Address1FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.Address2HitTarget)
                {
                    return _senderViewInfo.Address2FontSize;
                }
                else if (_hitItem == _senderAddressInfoView.PhoneHitTarget)
                {
                    return _senderViewInfo.PhoneFontSize;
                }
                else if (_hitItem == _senderAddressInfoView.EmailHitTarget)
                {
                    return _senderViewInfo.EmailFontSize;
                }

                return 0;
            }
            set
            {
                // The branch order mirrors the getter so that reads and writes always reach the
                // same property for a given rectangle.
                if (_hitItem == _senderAddressInfoView.addressNameSetView.FamilyNameHitTarget)
                {
                    _senderViewInfo.FamilyNameFontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.FirstNameHitTarget)
                {
                    _senderViewInfo.FirstNameFontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName1HitTarget)
                {
                    _senderViewInfo.JointFamilyName1FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName1HitTarget)
                {
                    _senderViewInfo.JointFirstName1FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName2HitTarget)
                {
                    _senderViewInfo.JointFamilyName2FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName2HitTarget)
                {
                    _senderViewInfo.JointFirstName2FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName3HitTarget)
                {
                    _senderViewInfo.JointFamilyName3FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName3HitTarget)
                {
                    _senderViewInfo.JointFirstName3FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName4HitTarget)
                {
                    _senderViewInfo.JointFamilyName4FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName4HitTarget)
                {
                    _senderViewInfo.JointFirstName4FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName5HitTarget)
                {
                    _senderViewInfo.JointFamilyName5FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName5HitTarget)
                {
                    _senderViewInfo.JointFirstName5FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.Address1HitTarget)
                {
                    _senderViewInfo.Address1FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.Address2HitTarget)
                {
                    _senderViewInfo.Address2FontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.PhoneHitTarget)
                {
                    _senderViewInfo.PhoneFontSize = value;
                }
                else if (_hitItem == _senderAddressInfoView.EmailHitTarget)
                {
                    _senderViewInfo.EmailFontSize = value;
                }
            }
        }

        /// <summary>
        /// Takes offsets in template units, adds them to the selected item's rectangle, clamps the
        /// result, and writes it back to SenderViewInfo. Name items are clamped relative to the
        /// name set, addresses by the address rule, and phone and email by their own rule. Nothing
        /// happens when no item is selected.
        /// </summary>
        private void SetSelectedItemPosition(double offsetX, double offsetY)
        {

            if(_hitItem == _senderAddressInfoView.addressNameSetView.FamilyNameHitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.FamilyNameRect;
                // The rectangle is read, moved and written back as a whole, because a Rect taken
                // from a property is a copy and changing that copy would not reach the view model.
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.FamilyNameRect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.FirstNameHitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.FirstNameRect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.FirstNameRect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName1HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName1Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFamilyName1Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName1HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFirstName1Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFirstName1Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName2HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName2Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFamilyName2Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName2HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFirstName2Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFirstName2Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName3HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName3Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFamilyName3Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName3HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFirstName3Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFirstName3Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName4HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName4Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFamilyName4Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName4HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFirstName4Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFirstName4Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFamilyName5HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFamilyName5Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFamilyName5Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.addressNameSetView.JointFirstName5HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.JointFirstName5Rect;
                System.Windows.Rect newRect = validateNewNameRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.JointFirstName5Rect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.Address1HitTarget)
            {
                // The address lines use validateNewAddressRect, which has no name-set offset and
                // no orientation handling.
                System.Windows.Rect rect = _senderViewInfo.Address1TextRect;
                System.Windows.Rect newRect = validateNewAddressRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.Address1TextRect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.Address2HitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.Address2TextRect;
                System.Windows.Rect newRect = validateNewAddressRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.Address2TextRect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.PhoneHitTarget)
            {
                // Phone and email share validateNewPhoneAndEmailRect, which swaps the axes when
                // address1 is laid out vertically.
                System.Windows.Rect rect = _senderViewInfo.PhoneTextRect;
                System.Windows.Rect newRect = validateNewPhoneAndEmailRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.PhoneTextRect = newRect;
            }
            else if (_hitItem == _senderAddressInfoView.EmailHitTarget)
            {
                System.Windows.Rect rect = _senderViewInfo.EmailTextRect;
                System.Windows.Rect newRect = validateNewPhoneAndEmailRect(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
                _senderViewInfo.EmailTextRect = newRect;
            }
        }

        /// <summary>
        /// Keeps an address item in bounds. The address group's relativeCoordinates (index 0 for X,
        /// index 1 for Y) move the check into sender-area coordinates, so that array needs at least
        /// two entries. Only X and Y change; the rectangle keeps its width and height.
        /// </summary>
        private System.Windows.Rect validateNewAddressRect(double x, double y, double width, double height)
        {
            double adjustX = _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[0];
            double adjustY = _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[1];
            double newX = x;
            double newY = y;
            double newWidth = width;
            double newHeight = height;

            // Right or bottom overflow moves the item back so exactly a quarter of it stays
            // inside. Example: template Width 1000, adjustX 100, width 400, x 850 gives 850 + 100
            // + 100 = 1050 > 1000, so newX = 1000 - 100 - 100 = 800.
            if ((newX + (newWidth * _moveOffsetRatio) + adjustX) > _templateSender.Width)
            {
                newX = (_templateSender.Width - (newWidth * _moveOffsetRatio) - adjustX);
            }
            else if ((newX + (newWidth * (1 - _moveOffsetRatio)) + adjustX) < 0)
            {
                // Left or top overflow keeps the last quarter inside. Example: width 400, adjustX
                // 100, x -450 gives -450 + 300 + 100 = -50 < 0, so newX = -300 - 100 = -400, which
                // puts the three-quarter point exactly at 0.
                newX = (-1 * newWidth * (1 - _moveOffsetRatio)) - adjustX;
            }

            if (newY + (newHeight * _moveOffsetRatio) + adjustY > _templateSender.Height)
            {
                newY = (_templateSender.Height - (newHeight * _moveOffsetRatio) - adjustY);
            }
            else if ((newY + (newHeight * (1 - _moveOffsetRatio)) + adjustY) < 0)
            {
                newY = (-1 * newHeight * (1 - _moveOffsetRatio)) - adjustY;
            }
            return new System.Windows.Rect(newX, newY, width, height);
        }
        /// <summary>
        /// Same clamping rule as for addresses, but name rectangles are positioned inside the name
        /// set. The NameRect origin is therefore added to the group offset before the result is
        /// compared with the template bounds.
        /// </summary>
        private System.Windows.Rect validateNewNameRect(double x, double y, double width, double height)
        {
            System.Windows.Rect parentRect = _senderViewInfo.NameRect;
            double adjustX = parentRect.X + _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[0];
            double adjustY = parentRect.Y + _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[1];
            double newX = x;
            double newY = y;
            double newWidth = width;
            double newHeight = height;

            // For a vertical name layout, the height used in the check is scaled by the item's
            // width over the selected rectangle's rendered width. Example: width 60 against an
            // ActualWidth of 30 doubles the height used. This relies on _hitItem being set, which
            // holds because only SetSelectedItemPosition calls this method after matching it.
            if (_templateSender.addressGroup.nameSet.layout == "vertical")
            {
                newHeight *= width / _hitItem.ActualWidth;
            }
            if ((newX + (newWidth * _moveOffsetRatio) + adjustX) > _templateSender.Width)
            {
                newX = (_templateSender.Width - (newWidth * _moveOffsetRatio) - adjustX);
            }
            else if ((newX + (newWidth * (1 - _moveOffsetRatio)) + adjustX) < 0)
            {
                newX = (-1 * newWidth * (1 - _moveOffsetRatio)) - adjustX;
            }

            if (newY + (newHeight * _moveOffsetRatio) + adjustY > _templateSender.Height)
            {
                newY = (_templateSender.Height - (newHeight * _moveOffsetRatio) - adjustY);
            }
            else if ((newY + (newHeight * (1 - _moveOffsetRatio)) + adjustY) < 0)
            {
                newY = (-1 * newHeight * (1 - _moveOffsetRatio)) - adjustY;
            }

            // Only the clamped position is new; the width and height passed in are returned
            // unchanged, whatever newHeight became.
            return new System.Windows.Rect(newX, newY, width, height);
        }
        /// <summary>
        /// Same clamping rule as for addresses, but when address1 is laid out vertically the width
        /// and height are swapped for the bounds test, so the test uses the rotated extent. The
        /// returned rectangle still has the original width and height.
        /// </summary>
        private System.Windows.Rect validateNewPhoneAndEmailRect(double x, double y, double width, double height)
        {
            double adjustX = _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[0];
            double adjustY = _senderViewInfo.CurLayout.addressGroup.relativeCoordinates[1];
            double newX = x;
            double newY = y;
            double newWidth = width;
            double newHeight = height;

            if (_templateSender.addressGroup.address1.layout == "vertical")
            {
                newWidth = height;
                newHeight = width;
            }

            if ((newX + (newWidth * _moveOffsetRatio) + adjustX) > _templateSender.Width)
            {
                newX = (_templateSender.Width - (newWidth * _moveOffsetRatio) - adjustX);
            }
            else if ((newX + (newWidth * (1 - _moveOffsetRatio)) + adjustX) < 0)
            {
                newX = (-1 * newWidth * (1 - _moveOffsetRatio)) - adjustX;
            }

            if (newY + (newHeight * _moveOffsetRatio) + adjustY > _templateSender.Height)
            {
                newY = (_templateSender.Height - (newHeight * _moveOffsetRatio) - adjustY);
            }
            else if ((newY + (newHeight * (1 - _moveOffsetRatio)) + adjustY) < 0)
            {
                newY = (-1 * newHeight * (1 - _moveOffsetRatio)) - adjustY;
            }
            return new System.Windows.Rect(newX, newY, width, height);
        }

        /// <summary>
        /// Starts a selection and a drag. The hit test returns the topmost visual under the cursor.
        /// If it is a known hit-target rectangle, the item is selected and the drag begins; any
        /// other click clears the selection and the keyboard focus. Marking the event handled stops
        /// it from bubbling further.
        /// </summary>
        public void PreviewOperationArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(PreviewOperationArea);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(PreviewOperationArea, p);
            System.Windows.DependencyObject item = hitTestResult.VisualHit;
            if (SetHitTarget(item))
            {
                _startPoint = p;
                _mouseDown = true;
            }
            else
            {
                UnsetAllHitTarget();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Accepts only an object whose exact type is Rectangle (subclasses fail the GetType test)
        /// and which is one of the known hit-target instances.
        /// </summary>
        private bool SetHitTarget(System.Windows.DependencyObject item)
        {
            if (item == null)
            {
                return false;
            }
            if (item.GetType() == typeof(System.Windows.Shapes.Rectangle) && IsHitTarget(item))
            {
                // The previous selection is cleared first, so only one rectangle carries the
                // selected tag at a time.
                UnsetAllHitTarget();
                _hitItem = item as System.Windows.Shapes.Rectangle;
                // The tag string comes from the child view's resources. The rectangle's style is
                // expected to react to it to show the selection.
                _hitItem.Tag = _senderAddressInfoView.Resources["HitTargetStyleTag.Selected"] as string;

                FontSizeIsEnable = true;
                double updateValue = TargetFontSize;
                // A stored size of 0 means no size is known, so the box is left blank instead of
                // showing 0.
                FontSizeComboBox.Text = updateValue > 0 ? updateValue.ToString() : "";

                // UnsetAllHitTarget has just cleared the keyboard focus, so focus is put back on
                // the operation area afterwards, keeping keyboard input directed at this view.
                PreviewOperationArea.Focus();

                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears the selection and disables the font size box. clearFocus defaults to true for
        /// mouse deselection and reset; the Update methods pass false, which keeps the current
        /// keyboard focus.
        /// </summary>
        private void UnsetAllHitTarget(bool clearFocus = true)
        {
            _hitItem = null;
            if(clearFocus)
            { 
                Keyboard.ClearFocus();
            }
            FontSizeInvalid();
            // Each target's tag is reset to the unselected marker from the child view's resources
            // when it differs, so whichever item was highlighted loses its selected style.
            string unselectedTag = _senderAddressInfoView.Resources["HitTargetStyleTag.Unselected"] as string;
            if (_senderAddressInfoView?.Address1HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.Address1HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.Address2HitTarget?.Tag is string)
            {
                _senderAddressInfoView.Address2HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.PhoneHitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.PhoneHitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.EmailHitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.EmailHitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.FamilyNameHitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.FamilyNameHitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.FirstNameHitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.FirstNameHitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFamilyName1HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFamilyName1HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFirstName1HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFirstName1HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFamilyName2HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFamilyName2HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFirstName2HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFirstName2HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFamilyName3HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFamilyName3HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFirstName3HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFirstName3HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFamilyName4HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFamilyName4HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFirstName4HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFirstName4HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFamilyName5HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFamilyName5HitTarget.Tag = unselectedTag;
            }
            if (_senderAddressInfoView?.addressNameSetView?.JointFirstName5HitTarget?.Tag as string != unselectedTag)
            {
                _senderAddressInfoView.addressNameSetView.JointFirstName5HitTarget.Tag = unselectedTag;
            }
        }
        /// <summary>
        /// Compares by reference against every hit-target rectangle from the child view and the
        /// name set view. Any other rectangle, even one with the same style, is not selectable.
        /// </summary>
        private bool IsHitTarget(System.Windows.DependencyObject item)
        { 
            if (item == _senderAddressInfoView.Address1HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.Address2HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.PhoneHitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.EmailHitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.FamilyNameHitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.FirstNameHitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFamilyName1HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFirstName1HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFamilyName2HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFirstName2HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFamilyName3HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFirstName3HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFamilyName4HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFirstName4HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFamilyName5HitTarget)
            {
                return true;
            }
            if (item == _senderAddressInfoView.addressNameSetView.JointFirstName5HitTarget)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends the drag but keeps the selection, so arrow commands and font size changes still
        /// apply to the item.
        /// </summary>
        public void PreviewOperationArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            e.Handled = true;
        }
        /// <summary>
        /// Leaving the area also ends the drag, so moving back in does not resume it without a new
        /// mouse down.
        /// </summary>
        private void PreviewOperationArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseDown = false;
            e.Handled = true;
        }
        /// <summary>
        /// Moves the selected item by the distance since the last event, converted from preview
        /// pixels to template units.
        /// </summary>
        public void PreviewOperationArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDown)
            {
                _currentPoint = e.GetPosition(PreviewOperationArea);
                // Positions on or outside the area's edges are skipped without moving the anchor,
                // so a drag past the edge pauses until the cursor comes back inside.
                if (_currentPoint.X > 0 && _currentPoint.X < PreviewOperationArea.ActualWidth && _currentPoint.Y > 0 && _currentPoint.Y < PreviewOperationArea.ActualHeight)
                {
                    // Example: template Width 1000 and PreviewWidth 400 turn a 10-pixel move into
                    // 25 template units.
                    double offsetX = (_currentPoint.X - _startPoint.X) * _templateSender.Width / PreviewWidth;
                    double offsetY = (_currentPoint.Y - _startPoint.Y) * _templateSender.Height / PreviewHeight;
                    SetSelectedItemPosition(offsetX, offsetY);
                    _startPoint = _currentPoint;
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Applies a font size picked from the list. The items are expected to be strings, because
        /// SelectedItem is cast straight to string, and a null selection is ignored.
        /// </summary>
        public void FontSizeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender.GetType() == typeof(System.Windows.Controls.ComboBox))
            {
                if((string)((System.Windows.Controls.ComboBox)sender).SelectedItem != null)
                {
                    SelectedFontSize = (string)((System.Windows.Controls.ComboBox)sender).SelectedItem;
                }
            }
        }
        /// <summary>
        /// Clamps typed text to FontUtil's minimum and maximum, rewrites it in invariant format,
        /// and applies it. For example, with a minimum of 6, typing 3 replaces the text with 6.
        /// Text that does not parse is left as typed.
        /// </summary>
        private void FontSizeComboBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            double newFontSize;
            if (FontSizeComboBox.Text != null && double.TryParse(FontSizeComboBox.Text, out newFontSize))
            {
                if (newFontSize < EPPlus.Util.FontUtil.GetMinFontSize())
                {
                    FontSizeComboBox.Text = EPPlus.Util.FontUtil.GetMinFontSize().ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (newFontSize > EPPlus.Util.FontUtil.GetMaxFontSize())
                {
                    FontSizeComboBox.Text = EPPlus.Util.FontUtil.GetMaxFontSize().ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    FontSizeComboBox.Text = newFontSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                SelectedFontSize = FontSizeComboBox.Text;
            }
        }
        /// <summary>
        /// Same clamping as the text handler, run when the box loses focus. Here, text that does
        /// not parse is cleared instead of being left in place.
        /// </summary>
        private void FontSizeComboBoxLostFocus(object sender, RoutedEventArgs e)
        {
            double newFontSize;
            if (double.TryParse(FontSizeComboBox.Text, out newFontSize))
            {
                if (newFontSize < EPPlus.Util.FontUtil.GetMinFontSize())
                {
                    FontSizeComboBox.Text = EPPlus.Util.FontUtil.GetMinFontSize().ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (newFontSize > EPPlus.Util.FontUtil.GetMaxFontSize())
                {
                    FontSizeComboBox.Text = EPPlus.Util.FontUtil.GetMaxFontSize().ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    FontSizeComboBox.Text = newFontSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                SelectedFontSize = FontSizeComboBox.Text;
            }
            else
            {
                FontSizeComboBox.Text = "";
            }
        }
        /// <summary>
        /// Reinitialises the layout and font sizes without restoring any saved edit info, refreshes
        /// the child layout, and deselects with the focus cleared.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            _senderViewInfo.InitializeNameSet();
            _senderViewInfo.InitializeFontSize();
            _senderAddressInfoView.UpdateLayout();

            UnsetAllHitTarget();
        }

        /// <summary>
        /// Swaps in the new template and raises only the font colour notifications. Positions and
        /// sizes stay as they are; the selection is dropped but the keyboard focus is kept.
        /// </summary>
        public void UpdateFontColor(EPPlus.Data.TemplateSender templateSender)
        {
            _templateSender = templateSender;
            _senderViewInfo.UpdateTemplateSender(templateSender);
            _senderViewInfo.NotifyPropertyChangedFontColorProperty();
            _senderAddressInfoView.UpdateLayout();

            UnsetAllHitTarget(false);
        }
        /// <summary>
        /// The same pattern as UpdateFontColor, but it raises only the post code notifications.
        /// </summary>
        public void UpdatePostCode(EPPlus.Data.TemplateSender templateSender)
        {
            _templateSender = templateSender;
            _senderViewInfo.UpdateTemplateSender(templateSender);
            _senderViewInfo.NotifyPropertyChangedPostCodeProperty();
            _senderAddressInfoView.UpdateLayout();

            UnsetAllHitTarget(false);
        }
        /// <summary>
        /// Full refresh for a new template: the layout and font sizes are reinitialised and the
        /// address, name, post code, font name and font colour notifications are all raised. The
        /// preview size, alignment and background image set in the constructor are not recomputed
        /// here.
        /// </summary>
        public void UpdateTemplateSender(EPPlus.Data.TemplateSender templateSender)
        {
            _templateSender = templateSender;
            _senderViewInfo.UpdateTemplateSender(templateSender);
            _senderViewInfo.InitializeNameSet();
            _senderViewInfo.InitializeFontSize();
            _senderViewInfo.NotifyPropertyChangedAddressProperty();
            _senderViewInfo.NotifyPropertyChangedNameProperty();
            _senderViewInfo.NotifyPropertyChangedPostCodeProperty();
            _senderViewInfo.NotifyPropertyChangedFontNameProperty();
            _senderViewInfo.NotifyPropertyChangedFontColorProperty();
            _senderAddressInfoView.UpdateLayout();

            UnsetAllHitTarget(false);
        }

        /// <summary>
        /// Disables the font size box and clears its text. The constructor calls it before any
        /// selection exists, and UnsetAllHitTarget calls it on every deselection.
        /// </summary>
        private void FontSizeInvalid()
        {
            FontSizeIsEnable = false;
            FontSizeComboBox.Text = "";
        }

        /// <summary>
        /// Public entry points used by KeyboardInputCommand. Each one moves the selection by one
        /// preview pixel.
        /// </summary>
        public void KeyMoveUp()
        {
            KeyMoveItem(MoveDirection.Up);
        }
        public void KeyMoveDown()
        {
            KeyMoveItem(MoveDirection.Down);
        }
        public void KeyMoveLeft()
        {
            KeyMoveItem(MoveDirection.Left);
        }
        public void KeyMoveRight()
        {
            KeyMoveItem(MoveDirection.Right);
        }

        private enum MoveDirection { Left, Up, Right, Down }
        /// <summary>
        /// Moves the selected item by one preview pixel's worth of template units in the given
        /// direction, clamped like a drag. Example: template Width 1000 and PreviewWidth 400 give a
        /// step of 2.5. Nothing happens when no item is selected.
        /// </summary>
        private void KeyMoveItem(MoveDirection direction)
        {
            if(_hitItem != null)
            {
                double offsetX = 0;
                double offsetY = 0;

                if(direction == MoveDirection.Left)
                {
                    offsetX = (-1) * _templateSender.Width / PreviewWidth;
                }
                else if (direction == MoveDirection.Up)
                {
                    offsetY = (-1) * _templateSender.Height / PreviewHeight;
                }
                else if (direction == MoveDirection.Right)
                {
                    offsetX = _templateSender.Width / PreviewWidth;
                }
                else if (direction == MoveDirection.Down)
                {
                    offsetY = _templateSender.Height / PreviewHeight;
                }
                SetSelectedItemPosition(offsetX, offsetY);
            }
        }

        /// <summary>
        /// Created once, on first access. The string parameter is compared case-sensitively against
        /// "Up", "Down", "Left" and "Right", and any other value does nothing.
        /// </summary>
        public ICommand KeyboardInputCommand
        {
            get
            {
                if (_keyboardInputCommand == null)
                {
                    _keyboardInputCommand = new EPPlus.Util.DelegateCommand<string>((key) => {
                        if (key.Equals("Up"))
                        {
                            KeyMoveUp();
                        }
                        else if (key.Equals("Down"))
                        {
                            KeyMoveDown();
                        }
                        else if (key.Equals("Left"))
                        {
                            KeyMoveLeft();
                        }
                        else if (key.Equals("Right"))
                        {
                            KeyMoveRight();
                        }
                    });
                }
                return _keyboardInputCommand;
            }
        }
    }
}
