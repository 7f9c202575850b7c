/*
 * Identifies the tabs of the editing screen's settings panel.
 */
namespace EPPlus.Views
{
    /// <summary>
    /// 編集画面の設定パネルのタブID
    /// </summary>
    public enum SettingTabIds
    {
        Edit,
        Correction,
        Effect,
        Font,
        Shape,
    }
}
