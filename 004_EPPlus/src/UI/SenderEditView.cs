using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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

        private TemplateSender _templateSender;

        public SenderEditView(TemplateDataManager templateDataManager, TemplateSender templateSender, Canvas parentCanvas)
            : base(templateDataManager, templateSender, parentCanvas)
        {
            InitializeComponent();

            _templateSender = new TemplateSender(templateSender);
            ItemId = _templateSender.itemId;
            ShowSender();

            IsSelectable = true;
            IsRemovable = false;
            CanMove = false;
            CanChangeMovableState = false;
            CanDetileSetting = false;
            CanAlign = false;
            CanRotate = false;
            CanMultiSelect = false;
            CanMoveWorkSpace = false;
            CanMoveCenter = false;
            RotateThumbVisibility = Visibility.Collapsed;
            ResizeThumbVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 差出人の情報を行ごとに表示する
        /// </summary>
        private void ShowSender()
        {
            SetPositionByCenter(this, _templateSender.CenterX, _templateSender.CenterY, _templateSender.ScaledWidth, _templateSender.ScaledHeight);

            var info = _templateSender.senderInfo;
            var lines = new List<string>();
            if (info != null)
            {
                if (!string.IsNullOrWhiteSpace(info.addressInfo?.post))
                {
                    lines.Add("〒" + info.addressInfo.post);
                }
                lines.Add(info.addressInfo?.address1);
                lines.Add(info.addressInfo?.address2);
                lines.Add(string.Join(" ", new[] { info.nameInfo?.familyName, info.nameInfo?.firstName }.Where(s => !string.IsNullOrWhiteSpace(s))));
                if (info.familyInfo != null)
                {
                    lines.AddRange(info.familyInfo.Select(f => string.Join(" ", new[] { f.familyName, f.name }.Where(s => !string.IsNullOrWhiteSpace(s)))));
                }
                if (info.phone != null)
                {
                    lines.AddRange(info.phone);
                }
                if (info.email != null)
                {
                    lines.AddRange(info.email);
                }
            }

            var fontInfo = _templateSender.fontInfo ?? info?.fontInfo;
            var panel = new StackPanel();
            foreach (var line in lines.Where(s => !string.IsNullOrWhiteSpace(s)))
            {
                var text = new TextBlock { Text = line };
                if (fontInfo != null)
                {
                    if (!string.IsNullOrEmpty(fontInfo.fontName))
                    {
                        text.FontFamily = new FontFamily(fontInfo.fontName);
                    }
                    text.Foreground = new SolidColorBrush(fontInfo.Color);
                }
                panel.Children.Add(text);
            }

            ImageDockPanel.Children.Clear();
            ImageDockPanel.Children.Add(new Viewbox { Child = panel, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top });
        }

        public override void DoubleClickEditView(Window ownerWindow)
        {
            var dialog = new SenderEditDialog(new TemplateSender(_templateSender)) { Owner = ownerWindow };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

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
