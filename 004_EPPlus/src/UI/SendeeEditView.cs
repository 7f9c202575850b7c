/*
 * Canvas edit item for a recipient block. It keeps its own TemplateSendee built from the one
 * passed in and takes its size and position from it. ShowAddressInfo creates a
 * SendeeAddressInfoView bound to a new SendeeViewInfo, fills the postcode digits, the address
 * lines and the name parts from that info's rectangles and font sizes, and then forces a layout
 * pass. Double-click raises EditSendeeEvent. EditSendeeDatabase edits the linked address record,
 * saves it, updates the template item and rebuilds the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Dialog;
using Newtonsoft.Json;

namespace EPPlus.UI
{
    /// <summary>
    /// 宛先(郵便番号と住所・宛名の配置) Viewクラス。
    /// 住所と宛名の文字は、ここで測った大きさから自動配置したテキストとして置かれる
    /// </summary>
    internal class SendeeEditView : EditViewItemBase
    {
        /// <summary>
        /// The working sendee that every display and update in this class reads from.
        /// </summary>
        private TemplateSendee _templateSendee;

        /// <summary>
        /// 宛先の編集を求める(ダブルクリック)
        /// </summary>
        public event EventHandler EditSendeeEvent;

        public SendeeAddressInfoView AddressInfoView { get; private set; }

        public SendeeViewInfo SendeeViewInfo { get; private set; }

        /// <summary>
        /// 保存されていた宛名の文字(利用者が動かした位置・大きさ)。一度当てはめたら空にする
        /// </summary>
        public List<TemplateMessage> SavedTemplateMessages { get; set; }

        /// <summary>
        /// Empty when no sendee is held or the sendee reports itself empty. ShowAddressInfo then
        /// stops after placing the blank view.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _templateSendee == null || _templateSendee.IsEmpty; }
        }

        public SendeeEditView(TemplateDataManager templateDataManager, TemplateSendee templateSendee, Canvas parentCanvas)
            : base(templateDataManager, templateSendee, parentCanvas)
        {
            // Must run before ShowAddressInfo touches ImageDockPanel.
            InitializeComponent();

            _templateSendee = new TemplateSendee(templateSendee);
            // Saved name texts are restored only when JSON is present. Otherwise
            // SavedTemplateMessages stays null.
            if (!string.IsNullOrEmpty(templateSendee.savedTemplateMessagesJson))
            {
                SavedTemplateMessages = JsonConvert.DeserializeObject<List<TemplateMessage>>(templateSendee.savedTemplateMessagesJson);
            }

            Width = _templateSendee.Width;
            Height = _templateSendee.Height;
            Canvas.SetLeft(this, _templateSendee.Left);
            Canvas.SetTop(this, _templateSendee.Top);
            ItemId = _templateSendee.itemId;

            ShowAddressInfo();

            SetFixedArea();
        }

        /// <summary>
        /// 宛先の情報で郵便番号・住所・宛名を表示する
        /// </summary>
        private void ShowAddressInfo()
        {
            // A fresh info object is built on each rebuild, with scales taken from PRINT_DPI.
            SendeeViewInfo = new SendeeViewInfo(_templateSendee);
            SendeeViewInfo.ScaleX = GetDPIScaleX(null, PRINT_DPI);
            SendeeViewInfo.ScaleY = GetDPIScaleY(null, PRINT_DPI);

            // Clearing first makes a rebuild replace the previous view instead of stacking another
            // one.
            ImageDockPanel.Children.Clear();
            AddressInfoView = new SendeeAddressInfoView { DataContext = SendeeViewInfo };
            AddressInfoView.sendeeCanvas.Width = _templateSendee.Width;
            AddressInfoView.sendeeCanvas.Height = _templateSendee.Height;
            AddressInfoView.addressNameSetView.Width = _templateSendee.Width;
            AddressInfoView.addressNameSetView.Height = _templateSendee.Height;
            ImageDockPanel.Children.Add(AddressInfoView);
            if (IsEmpty)
            {
                return;
            }

            // Both are called before any rectangle or font size below is read.
            SendeeViewInfo.InitializeNameSet();
            SendeeViewInfo.InitializeFontSize();

            // One font and one brush are shared by every part.
            var fontFamily = new FontFamily(SendeeViewInfo.FontName);
            var foreground = new SolidColorBrush(SendeeViewInfo.FontColor);

            ShowPostcode(fontFamily, foreground);

            var addressGroup = _templateSendee.addressGroup;
            // Each address part gets its own rectangle, font size and layout string.
            SetAddressText(AddressInfoView.Address1Grid, AddressInfoView.Address1TextBlockH, AddressInfoView.Address1TextBlockV, SendeeViewInfo.Address1, SendeeViewInfo.Address1Rect, SendeeViewInfo.Address1FontSize, addressGroup.address1.layout, fontFamily, foreground);
            SetAddressText(AddressInfoView.Address2Grid, AddressInfoView.Address2TextBlockH, AddressInfoView.Address2TextBlockV, SendeeViewInfo.Address2, SendeeViewInfo.Address2Rect, SendeeViewInfo.Address2FontSize, addressGroup.address2.layout, fontFamily, foreground);
            SetAddressText(AddressInfoView.CompanyGrid, AddressInfoView.CompanyTextBlockH, AddressInfoView.CompanyTextBlockV, SendeeViewInfo.CompanyName, SendeeViewInfo.CompanyRect, SendeeViewInfo.CompanyFontSize, addressGroup.company.layout, fontFamily, foreground);
            SetAddressText(AddressInfoView.DepartmentGrid, AddressInfoView.DepartmentTextBlockH, AddressInfoView.DepartmentTextBlockV, SendeeViewInfo.DepartmentName, SendeeViewInfo.DepartmentRect, SendeeViewInfo.DepartmentFontSize, addressGroup.department.layout, fontFamily, foreground);
            SetAddressText(AddressInfoView.TittleGrid, AddressInfoView.TittleTextBlockH, AddressInfoView.TittleTextBlockV, SendeeViewInfo.PositionName, SendeeViewInfo.TitleRect, SendeeViewInfo.TitleFontSize, addressGroup.title.layout, fontFamily, foreground);
            // relativeCoordinates[0] and [1] are the x and y offsets of the whole address group.
            Canvas.SetLeft(AddressInfoView.addressGroupCanvas, addressGroup.relativeCoordinates[0]);
            Canvas.SetTop(AddressInfoView.addressGroupCanvas, addressGroup.relativeCoordinates[1]);

            // 宛名(姓・名・敬称と連名)
            var nameSet = AddressInfoView.addressNameSetView;
            // Only "vertical" gives a vertical layout. Any other value, including null, gives a
            // horizontal one.
            var layout = addressGroup.nameSet.layout == "vertical" ? SendeeNameLayoutDirection.Vertical : SendeeNameLayoutDirection.Horizontal;
            Rect nameRect = SendeeViewInfo.NameRect;
            // The name block sits at the group offset plus the name rectangle's origin. An offset
            // of (10,20) and a rectangle at (30,5) give (40,25).
            Canvas.SetLeft(nameSet, addressGroup.relativeCoordinates[0] + nameRect.Left);
            Canvas.SetTop(nameSet, addressGroup.relativeCoordinates[1] + nameRect.Top);
            SetNameText(nameSet.familyNameTextView, SendeeViewInfo.FamilyName, SendeeViewInfo.FamilyNameRect, layout, fontFamily, foreground);
            SetNameText(nameSet.firstNameTextView, SendeeViewInfo.FirstName, SendeeViewInfo.FirstNameRect, layout, fontFamily, foreground);
            SetNameText(nameSet.honorificTextView, SendeeViewInfo.Honorific, SendeeViewInfo.HonorificRect, layout, fontFamily, foreground);
            // Bounded by both the number of joint names and the number of text views, so names
            // beyond the views are not shown. The other joint lists are read at the same index and
            // need at least as many entries.
            for (int i = 0; i < SendeeViewInfo.JointFirstNameList.Count && i < nameSet.JointFirstNameTextViews.Count; i++)
            {
                SetNameText(nameSet.JointFamilyNameTextViews[i], SendeeViewInfo.JointFamilyNameList[i], SendeeViewInfo.JointFamilyNameRectList[i], layout, fontFamily, foreground);
                SetNameText(nameSet.JointFirstNameTextViews[i], SendeeViewInfo.JointFirstNameList[i], SendeeViewInfo.JointFirstNameRectList[i], layout, fontFamily, foreground);
                SetNameText(nameSet.HonorificTextView[i], SendeeViewInfo.HonorificList[i], SendeeViewInfo.HonorificRectList[i], layout, fontFamily, foreground);
            }

            // 文字の大きさを測れるように配置を済ませておく
            AddressInfoView.Measure(new Size(_templateSendee.Width, _templateSendee.Height));
            AddressInfoView.Arrange(new Rect(new Size(_templateSendee.Width, _templateSendee.Height)));
            AddressInfoView.UpdateLayout();
        }

        /// <summary>
        /// 郵便番号を1文字ずつ横に並べる
        /// </summary>
        private void ShowPostcode(FontFamily fontFamily, Brush foreground)
        {
            var canvas = AddressInfoView.postcodeCanvas;
            canvas.Children.Clear();
            // Seven digit fields. Null ones are skipped, so the remaining digits close up.
            string[] digits = { SendeeViewInfo.PostCode1, SendeeViewInfo.PostCode2, SendeeViewInfo.PostCode3, SendeeViewInfo.PostCode4, SendeeViewInfo.PostCode5, SendeeViewInfo.PostCode6, SendeeViewInfo.PostCode7 };
            double fontSize = SendeeViewInfo.PostcodeFontSize;
            double left = 0;
            double height = 0;
            foreach (var digit in digits.Where(d => d != null))
            {
                var text = new TextBlock { Text = digit, FontFamily = fontFamily, FontSize = fontSize, Foreground = foreground };
                // An infinite size gives the digit's natural width.
                text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(text, left);
                canvas.Children.Add(text);
                // Each digit advances by 1.5 times its width. A width of 10 puts the next digit at
                // 15, leaving a gap of 5.
                left += text.DesiredSize.Width * 1.5;
                height = Math.Max(height, text.DesiredSize.Height);
            }
            canvas.Width = _templateSendee.Width;
            // With no digits the height stays 0, and the canvas falls back to the full sendee
            // height.
            canvas.Height = height > 0 ? height : _templateSendee.Height;
            // 項目の高さは郵便番号の行になるので、Viewboxが縮めないよう全体も同じ高さにする
            AddressInfoView.sendeeCanvas.Height = canvas.Height;
        }

        /// <summary>
        /// Fills both the horizontal TextBlock and the vertical text, and shows only the one
        /// matching the layout. The font size is clamped to at least 1 because WPF rejects a size
        /// of zero or less.
        /// </summary>
        private static void SetAddressText(Grid grid, TextBlock horizontal, Tategaki.TategakiText vertical, string text, Rect rect, double fontSize, string layout, FontFamily fontFamily, Brush foreground)
        {
            bool isVertical = layout == "vertical";
            Canvas.SetLeft(grid, rect.Left);
            Canvas.SetTop(grid, rect.Top);
            grid.Width = rect.Width;
            grid.Height = rect.Height;

            horizontal.Text = text;
            horizontal.FontFamily = fontFamily;
            horizontal.FontSize = Math.Max(1, fontSize);
            horizontal.Foreground = foreground;
            horizontal.Visibility = isVertical ? Visibility.Collapsed : Visibility.Visible;

            // The vertical text goes through VerticalSenderTextConverter, while the horizontal
            // text gets the raw string.
            vertical.Text = new VerticalSenderTextConverter().Convert(text, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
            vertical.FontFamily = fontFamily;
            vertical.FontSize = Math.Max(1, fontSize);
            vertical.Foreground = foreground;
            vertical.Visibility = isVertical ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every name part uses the same ScaledSendeeFontSize. The rectangle supplies only position
        /// and requested size.
        /// </summary>
        private void SetNameText(SendeeNameTextView view, string text, Rect rect, SendeeNameLayoutDirection layout, FontFamily fontFamily, Brush foreground)
        {
            Canvas.SetLeft(view, rect.Left);
            Canvas.SetTop(view, rect.Top);
            view.RequestWidth = rect.Width;
            view.RequestHeight = rect.Height;
            view.Layout = layout;
            view.FontFamily = fontFamily;
            view.FontSize = Math.Max(1, SendeeViewInfo.ScaledSendeeFontSize);
            view.Foreground = foreground;
            view.Text = text;
        }

        public override void DoubleClickEditView(Window ownerWindow)
        {
            // ownerWindow is not used here. The subscriber decides how to edit.
            EditSendeeEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 宛名録の宛先を編集する。変更したらテンプレートと表示を更新してtrueを返す
        /// </summary>
        public bool EditSendeeDatabase(Window ownerWindow)
        {
            // The context is disposed on every return path.
            using (var context = AddressContext3.Create())
            {
                // No matching address means false and no change.
                var address = context.GetAddresses().FirstOrDefault(a => a.DatabaseAddress3Id == _templateSendee.addressId);
                if (address == null)
                {
                    return false;
                }

                var dialog = new SendeeEditDialog { Owner = ownerWindow };
                dialog.AddressDatas = new ObservableCollection<AddressData> { new AddressData { Address = address } };
                dialog.AddressId = address.DatabaseAddress3Id;
                // Returns false when the dialog is cancelled or has no update recorded for this
                // address.
                if (dialog.ShowDialog() != true || !dialog.UpdatedAddresses.ContainsKey(address.DatabaseAddress3Id))
                {
                    return false;
                }

                var updated = dialog.UpdatedAddresses[address.DatabaseAddress3Id];
                // The database is saved first, then the template copy and the template item are
                // updated. Saved name texts are cleared so that old user placements are not
                // applied to the new content, and then the view is rebuilt.
                context.UpdateAddress(address.DatabaseAddress3Id, updated);
                context.SaveChanges();

                _templateSendee.SetDatabaseAddress(updated);
                UpdateTemplateItem(_templateSendee);
                SavedTemplateMessages = null;
                ShowAddressInfo();
                return true;
            }
        }
    }
}
