/*
 * Refreshes the item-editing panel's child controls so they match the current selection.
 * UpdateControl updates the detail, align, text-decoration toolbar and same-photo parts in that
 * order, and the constructor runs it once. The same-photo button is shown only when template data
 * exists, exactly one item is selected, that item is an image, and the template reports the IP
 * function.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EPPlus.Util;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for ItemEditControl.xaml
    /// </summary>
    public partial class ItemEditControl : UserControl
    {
        public ItemEditControl()
        {
            InitializeComponent();
            UpdateControl();
        }
        /// <summary>
        /// Called again whenever the selection or its properties change. Each part reads the
        /// selection from ItemSelectManager itself.
        /// </summary>
        public void UpdateControl()
        {
            // EditDetileControlのコントロールを更新
            UpdateEditDetileControl();
            // Align周りのコントロール更新
            UpdateEditAlignControl();
            // プロパティ
            UpdateEditContentToolBarControl();
            // 同一画像
            UpdateEditPhotoControl();
        }

        public void UpdateEditDetileControl()
        {
            EditDetileControl.UpdateTargetItem();
        }

        /// <summary>
        /// Align周りのコントロール更新
        /// </summary>
        public void UpdateEditAlignControl()
        {
            EditAlignControl.UpdateEditAlignControl();
        }

        /// <summary>
        /// 文字装飾フォームで設定できるコントロール更新
        /// </summary>
        public void UpdateEditContentToolBarControl()
        {
            EditContentToolBarControl.UpdateEditContentToolBarControl();
        }
        /// <summary>
        /// ApplySamePhotoButton更新
        /// </summary>
        private void UpdateEditPhotoControl()
        {
            // 顔タイリングボタンはこちらで設定。プロパティ詳細ウィンドウを開いている場合は更新しないので、都度UpdateEditPhotoControlを呼ぶ。
            ApplySamePhotoGrid.Visibility = ApplySamePhotoButtonVisibility();
        }

        /// <summary>
        /// ApplySamePhotoButtonの表示を設定する。
        /// </summary>
        /// <returns></returns>
        private Visibility ApplySamePhotoButtonVisibility()
        {
            //ApplySamePhotoButtonの表示/非表示の条件
            //1:選択したアイテムが画像
            //2:テンプレートプロパティのUsingIP-Functionが 0: 未使用 1: IP-FW

            //FFのテンプレートの場合、手動配置画像が無いため、ボタン非表示。
            if (ProjectManager.GetInstance().TemplateDataManager == null)
            {
                // Without template data there is nothing to apply the photo to, so the button
                // stays hidden.
                return Visibility.Hidden;
            }
            List<EditViewItemBase> selectedItems = ItemSelectManager.GetInstance().GetSelectedItems();
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return Visibility.Hidden;
            }
            // Several selected items also hide the button, even if all of them are images.
            if (selectedItems.Count > 1)
            {
                return Visibility.Hidden;
            }
            // The image check and the IP-function flag must both hold; otherwise the button is
            // hidden.
            bool ipFunctionFlag = ProjectManager.GetInstance().TemplateDataManager.IsIPFunction();
            //1:選択したアイテムが画像
            if (selectedItems[0] is ImageEditView && ipFunctionFlag)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }
    }
}
