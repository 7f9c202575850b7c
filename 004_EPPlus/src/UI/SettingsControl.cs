/*
 * Lists the settings panels the edit screen can show, plus None.
 */
namespace EPPlus.UI
{
    /// <summary>
    /// 編集画面に表示する設定パネル
    /// </summary>
    public enum SettingsControl
    {
        None,
        StanderdSettings,
        TextSettings,
        ImageSettings,
        StampEditSettings,
        ShapeSettings,
    }
}
