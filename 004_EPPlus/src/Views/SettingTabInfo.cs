/*
 * Describes one settings-panel tab: its id, a fixed display name chosen in GetSettingTabInfo, and
 * a visibility that notifies bound items when it changes. ToString returns the name, so a list
 * without an item template shows it.
 */
using System.ComponentModel;
using System.Windows;

namespace EPPlus.Views
{
    /// <summary>
    /// 設定パネルのタブ情報
    /// </summary>
    public class SettingTabInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// One shared args instance serves every change notification, because it carries only the
        /// property name.
        /// </summary>
        private static readonly PropertyChangedEventArgs ItemVisibilityChangedEventArgs = new PropertyChangedEventArgs(nameof(ItemVisibility));

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingTabIds TabId { get; }

        public string TabName { get; }

        private Visibility _itemVisibility = Visibility.Visible;

        /// <summary>
        /// タブの表示/非表示（タブ一覧の項目がバインドする）
        /// </summary>
        public Visibility ItemVisibility
        {
            get { return _itemVisibility; }
            set
            {
                // Setting the same value raises no PropertyChanged.
                if (_itemVisibility != value)
                {
                    _itemVisibility = value;
                    PropertyChanged?.Invoke(this, ItemVisibilityChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Private, so instances come only from GetSettingTabInfo.
        /// </summary>
        private SettingTabInfo(SettingTabIds tabId, string tabName)
        {
            TabId = tabId;
            TabName = tabName;
        }

        /// <summary>
        /// タブIDに対応するタブ情報を作る
        /// </summary>
        public static SettingTabInfo GetSettingTabInfo(SettingTabIds tabId)
        {
            switch (tabId)
            {
                case SettingTabIds.Correction:
                    return new SettingTabInfo(tabId, "補正");
                case SettingTabIds.Effect:
                    return new SettingTabInfo(tabId, "加工");
                case SettingTabIds.Font:
                    return new SettingTabInfo(tabId, "フォント");
                case SettingTabIds.Shape:
                    return new SettingTabInfo(tabId, "図形");
                // Edit, and any value outside the enum's named ids, gets the edit tab's name.
                default:
                    return new SettingTabInfo(tabId, "編集");
            }
        }

        /// <summary>
        /// タブ一覧はテンプレートなしで項目を表示するので、タブ名を返す
        /// </summary>
        public override string ToString()
        {
            return TabName;
        }
    }
}
