/*
 * Code-behind that only loads the control's XAML content through InitializeComponent.
 */
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// 編集ビューの表示倍率パネル
    /// </summary>
    public partial class EditCanvasControlPanel : UserControl
    {
        public EditCanvasControlPanel()
        {
            InitializeComponent();
        }
    }
}
