/*
 * Edit settings panel for stamps: it binds its XAML to itself and feeds its tab strip a single
 * Edit tab, which it selects at construction.
 */
using EPPlus.Views;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PropertyMetadata = System.Windows.PropertyMetadata;

namespace EPPlus.UI
{
    public partial class StampEditSettingsControl : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty SelectedTabIdProperty =
            DependencyProperty.Register(nameof(SelectedTabId), typeof(SettingTabIds), typeof(StampEditSettingsControl),
                new FrameworkPropertyMetadata(SettingTabIds.Edit));

        private SettingTabIds SelectedTabId
        {
            get => (SettingTabIds)GetValue(SelectedTabIdProperty);
            set => SetValue(SelectedTabIdProperty, value);
        }

        private ObservableCollection<SettingTabInfo> _tabListCollection = new ObservableCollection<SettingTabInfo>
        {
            SettingTabInfo.GetSettingTabInfo(SettingTabIds.Edit)
        };

        public StampEditSettingsControl()
        {
            InitializeComponent();

            DataContext = this;

            StampTabView.ItemsSource = _tabListCollection;
            // The list holds the Edit entry at this point, so FirstOrDefault is not null here.
            SelectedTabId = _tabListCollection.FirstOrDefault().TabId;
        }
    }
}
