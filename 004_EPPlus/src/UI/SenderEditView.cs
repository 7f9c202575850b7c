/*
 * Shows the sender block as one canvas item drawn from a working TemplateSender, and edits it
 * through a dialog on double click. ShowSender turns the working copy into a SenderViewInfo scaled
 * for print DPI and hosts it in a SenderAddressInfoView. A confirmed dialog records undo, replaces
 * the stored item and raises SenderInfoChanged with it. SetVisualPropertyWithoutUndo redraws from
 * a given sender without recording undo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.Dialog;

namespace EPPlus.UI
{
    /// <summary>
    /// 差出人(郵便番号・住所・名前・電話・メール) Viewクラス。ダブルクリックで差出人を編集する
    /// </summary>
    internal class SenderEditView : EditViewItemBase
    {
        public class SenderInfoChangedEventArgs : EventArgs
        {
            public TemplateSender TemplateSender { get; private set; }

            public SenderInfoChangedEventArgs(TemplateSender templateSender)
            {
                TemplateSender = templateSender;
            }
        }

        /// <summary>
        /// 差出人の情報が編集された
        /// </summary>
        public event EventHandler<SenderInfoChangedEventArgs> SenderInfoChanged;

        /// <summary>
        /// Working copy that ShowSender draws from; DoubleClickEditView and
        /// SetVisualPropertyWithoutUndo replace it with a new object rather than change its fields.
        /// </summary>
        private TemplateSender _templateSender;

        public SenderEditView(TemplateDataManager templateDataManager, TemplateSender templateSender, Canvas parentCanvas)
            : base(templateDataManager, templateSender, parentCanvas)
        {
            InitializeComponent();

            _templateSender = new TemplateSender(templateSender);
            ItemId = _templateSender.itemId;
            ShowSender();

            SetFixedArea();
        }

        /// <summary>
        /// 差出人を、ダイアログのプレビューと同じくテンプレートの配置とダイアログで保存した位置・大きさで表示する
        /// </summary>
        private void ShowSender()
        {
            SetPositionByCenter(this, _templateSender.CenterX, _templateSender.CenterY, _templateSender.ScaledWidth, _templateSender.ScaledHeight);

            // Order matters here: name rectangles must exist before font sizes are fitted into
            // them, and saved user positions are restored last so they override the computed
            // layout.
            var senderViewInfo = new SenderViewInfo(_templateSender);
            senderViewInfo.ScaleX = GetDPIScaleX(null, PRINT_DPI);
            senderViewInfo.ScaleY = GetDPIScaleY(null, PRINT_DPI);
            senderViewInfo.InitializeNameSet();
            senderViewInfo.InitializeFontSize();
            senderViewInfo.RestoreSenderEditItemInfo();

            ImageDockPanel.Children.Clear();
            // The DataContext is set only after every value is final, so the new view reads them
            // on its first binding; Clear keeps a single content view.
            ImageDockPanel.Children.Add(new SenderAddressInfoView { DataContext = senderViewInfo });
        }

        public override void DoubleClickEditView(Window ownerWindow)
        {
            // The dialog edits a separate TemplateSender, so cancelling leaves this item and its
            // undo history untouched.
            var dialog = new SenderEditDialog(new TemplateSender(_templateSender)) { Owner = ownerWindow };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Undo is registered before UpdateTemplateItem, so the snapshot holds the item as it
            // was before the edit.
            RegisterUndoChange();
            var result = dialog.ResultTemplateSender;
            // 位置と大きさはこのアイテムのものを保つ
            result.center = _templateSender.center;
            result.size = _templateSender.size;
            result.scale = _templateSender.scale;
            result.zindex = _templateSender.zindex;
            result.itemId = _templateSender.itemId;
            _templateSender = new TemplateSender(result);
            UpdateTemplateItem(_templateSender);
            ShowSender();

            SenderInfoChanged?.Invoke(this, new SenderInfoChangedEventArgs(TemplateItem as TemplateSender));
        }

        public override void RegisterUndoChange()
        {
            if (TemplateItem is TemplateSender current)
            {
                RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, new TemplateSender(current));
            }
        }

        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
            var sender = templateItem as TemplateSender;
            if (sender == null)
            {
                return;
            }
            _templateSender = new TemplateSender(sender);
            UpdateTemplateItem(_templateSender);
            ShowSender();
        }
    }
}
