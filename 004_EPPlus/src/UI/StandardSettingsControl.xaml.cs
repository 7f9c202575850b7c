/*
 * Code-behind for a settings panel user control; construction only loads its XAML content.
 */
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// 複数選択や差出人など、共通の編集だけを行う設定パネル
    /// </summary>
    public partial class StandardSettingsControl : UserControl
    {
        public StandardSettingsControl()
        {
            InitializeComponent();
        }
    }
}
