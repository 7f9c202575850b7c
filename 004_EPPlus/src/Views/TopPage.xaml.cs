/*
 * Builds the top page's menu from two built-in entries plus one entry per template root category
 * that has content, then filters it by the selected printer and category group. The page is its
 * own DataContext and raises PropertyChanged for the slots and collections the XAML binds to.
 * InitTopPageContents creates MenuDatas, loads the group master file and fills the web-content
 * list, then runs UpdateCategoryGroupDatas, InitSelectedCategoryGroup and UpdateMenuDisplay in
 * that order, because group filtering needs MenuDatas and the menu filter reads the selected group
 * from the list box. Printer changes, page activation and list selections rerun parts of this
 * chain.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Port;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static EPPlus.Data.PrintManager;


namespace EPPlus.Views
{
    /// <summary>
    /// TopPage.xaml の相互作用ロジック
    /// </summary>
    public partial class TopPage : PageBase, INotifyPropertyChanged
    {
        /// <summary>
        /// One cached event-args instance per bindable property, so each setter reuses it instead
        /// of allocating on every change.
        /// </summary>
        private static readonly PropertyChangedEventArgs MenuDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(MenuDatas));
        private static readonly PropertyChangedEventArgs BigMenuData1ChangedEventArgs = new PropertyChangedEventArgs(nameof(BigMenuData1));
        private static readonly PropertyChangedEventArgs BigMenuData2ChangedEventArgs = new PropertyChangedEventArgs(nameof(BigMenuData2));
        private static readonly PropertyChangedEventArgs BigMenuData3ChangedEventArgs = new PropertyChangedEventArgs(nameof(BigMenuData3));
        private static readonly PropertyChangedEventArgs SmallMenuDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(SmallMenuDatas));
        private static readonly PropertyChangedEventArgs CategoryGroupDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(CategoryGroupDatas));
        private static readonly PropertyChangedEventArgs WebContentGroupDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(WebContentGroupDatas));

        private ObservableCollection<MenuData2> _MenuDatas;

        /// <summary>
        /// Number of large menu slots: UpdateMenuDisplay puts the first three visible entries into
        /// BigMenuData1 to 3 and every later visible entry into SmallMenuDatas.
        /// </summary>
        public const int BIG_MENU_DATA_NUM = 3;
        private MenuData2 _bigMenuData1;
        private MenuData2 _bigMenuData2;
        private MenuData2 _bigMenuData3;
        private ObservableCollection<MenuData2> _smallMenuDatas;
        /// <summary>
        /// Raw groups read from the master JSON; null when the file is missing or yields no groups,
        /// which stops InitTopPageContents before group and menu setup.
        /// </summary>
        private ObservableCollection<CategoryGroup> _categoryGroupMasterData;
        /// <summary>
        /// Only the master groups that pass IsSuportedCategoryGroup; rebuilt as a new collection on
        /// each printer change, load and page activation.
        /// </summary>
        private ObservableCollection<CategoryGroupData> _categoryGroupDatas;
        /// <summary>
        /// Holds at most the single Create+ entry, added only when that feature is supported.
        /// </summary>
        private ObservableCollection<CategoryGroupData> _webContentGroupDatas;

        public event PropertyChangedEventHandler PropertyChanged;

        public PrintManager PrintManager { get; } = PrintManager.GetInstance();

        private LogUtil _logUtil = LogUtil.GetInstance();

        public TopPage()
        {
            InitializeComponent();

            // Binding to the page itself lets the XAML reach MenuDatas, the big-menu slots and
            // PrintManager directly.
            DataContext = this;

            // Fills the printer combo box at construction; Page_Loaded repeats this each time the
            // page is loaded.
            InitializePrinterComboBox();
        }

        /// <summary>
        /// メニューデータ
        /// </summary>
        public ObservableCollection<MenuData2> MenuDatas
        {
            get
            {
                return _MenuDatas;
            }
            set
            {
                // The check is by reference, so assigning the same collection raises no
                // notification; changes inside the collection are reported by the collection
                // itself.
                if (_MenuDatas != value)
                {
                    _MenuDatas = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, MenuDatasChangedEventArgs);
                }
            }
        }

        public MenuData2 BigMenuData1
        {
            get
            {
                return _bigMenuData1;
            }
            set
            {
                // After a full run of UpdateMenuDisplay this slot is never null: it holds either a
                // visible entry or a collapsed placeholder.
                if (_bigMenuData1 != value)
                {
                    _bigMenuData1 = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, BigMenuData1ChangedEventArgs);
                }
            }
        }

        public MenuData2 BigMenuData2
        {
            get
            {
                return _bigMenuData2;
            }
            set
            {
                if (_bigMenuData2 != value)
                {
                    _bigMenuData2 = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, BigMenuData2ChangedEventArgs);
                }
            }
        }

        public MenuData2 BigMenuData3
        {
            get
            {
                return _bigMenuData3;
            }
            set
            {
                if (_bigMenuData3 != value)
                {
                    _bigMenuData3 = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, BigMenuData3ChangedEventArgs);
                }
            }
        }

        public ObservableCollection<MenuData2> SmallMenuDatas
        {
            get
            {
                return _smallMenuDatas;
            }
            set
            {
                if (_smallMenuDatas != value)
                {
                    _smallMenuDatas = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, SmallMenuDatasChangedEventArgs);
                }
            }
        }

        public ObservableCollection<CategoryGroupData> CategoryGroupDatas
        {
            get
            {
                return _categoryGroupDatas;
            }
            set
            {
                if (_categoryGroupDatas != value)
                {
                    _categoryGroupDatas = value;
                    // プロパティに変化があったことを通知する
                    PropertyChanged?.Invoke(this, CategoryGroupDatasChangedEventArgs);
                }
            }
        }

        public ObservableCollection<CategoryGroupData> WebContentGroupDatas
        {
            get
            {
                return _webContentGroupDatas;
            }

            set
            {
                if (_webContentGroupDatas != value)
                {
                    _webContentGroupDatas = value;
                    PropertyChanged?.Invoke(this, WebContentGroupDatasChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// プリンター選択コンボボックスを初期化する
        /// </summary>
        private void InitializePrinterComboBox()
        {
            _logUtil.I("S");

            // Setting SelectedValue here can raise the combo box's SelectionChanged event, which
            // runs the printer checks below.
            PrinterComboBox.ItemsSource = PrintManager.PrinterTypes;
            PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;

            _logUtil.I("E");
        }

        /// <summary>
        /// プリンター選択が変更されたら実行される
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">SelectionChangedEventArgsのインスタンス</param>
        private void PrinterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The wait cursor is reset on each return path below, so any new early exit must also
            // set Mouse.OverrideCursor back to null.
            Mouse.OverrideCursor = Cursors.Wait;

            // When the selection is cleared AddedItems is empty, so the name becomes null and is
            // passed to the PrintManager checks as is.
            PrinterType selectedPrinterType = e.AddedItems.Cast<PrinterType>().FirstOrDefault();
            string selectedComputerName = selectedPrinterType?.Name;

            // 未サポートドライバの場合
            if (!PrintManager.IsPrintDriverEnabled(selectedComputerName))
            {
                // アラートを表示する
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);

                // An unsupported driver only raises an alert; unlike the two cases below, the
                // combo box keeps the new selection and the stored printer stays unchanged.
                Mouse.OverrideCursor = null;
                return;
            }

            // プリンタが変更されていたら印刷管理情報を更新する
            if (PrintManager.IsPrinterTypeChanged(selectedComputerName))
            {
                // シンプルドライバはサポート対象外の旨を通知して、処理を中断する
                if (PrintManager.IsSimpleDriver(selectedComputerName))
                {
                    // メッセージを表示する
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E07);

                    // 選択値を戻す
                    if (PrintManager.PrinterTypeValue != null)
                        PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;

                    // Simple drivers and drivers without dot printing are both refused: the combo
                    // box is set back to the stored printer, and groups and menu are not
                    // refreshed.
                    Mouse.OverrideCursor = null;
                    return;
                }
                // ドット印刷機能がサポートされていなかったら、サポート対象外の旨を通知して、処理を中断する
                else if (!PrintManager.IsPicSupportedDriver(selectedComputerName))
                {
                    // メッセージを表示する
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E08);

                    // 選択値を戻す
                    if (PrintManager.PrinterTypeValue != null)
                        PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;

                    Mouse.OverrideCursor = null;
                    return;
                }

                // 選択したプリンター名で更新する
                PrintManager.PrinterTypeValue = selectedComputerName;

                // プリンターに応じて選択可能なカテゴリグループを更新する
                UpdateCategoryGroupDatas();

                // 選択去れていたカテゴリグループを初期化する
                InitSelectedCategoryGroup();

                // トップページのメニュー表示を更新する
                UpdateMenuDisplay();
            }

            // Also reached when IsPrinterTypeChanged reports no change, in which case groups,
            // selection and menu are left untouched.
            Mouse.OverrideCursor = null;
        }

        private ObservableCollection<MenuData2> CreateMenuDatas()
        {
            _logUtil.I("S");

            var menuDatas = new ObservableCollection<MenuData2>();

            AddBuiltInMenuData(menuDatas);
            AddLoadMenuData(menuDatas);

            // OrderBy is stable, so entries with equal Priority keep the order they were added in,
            // built-ins first; for example a template entry with Priority 5 sorts between the
            // photo entry (1) and free layout (15).
            var sortedData = new ObservableCollection<MenuData2>(menuDatas.OrderBy(n => n.Priority));

            _logUtil.I("E");

            return sortedData;
        }

        /// <summary>
        /// カテゴリグループマスタファイルを読み込む
        /// </summary>
        /// <returns>カテゴリグループクラス</returns>
        private ObservableCollection<CategoryGroup> LoadCategoryGroups()
        {
            _logUtil.I("S");
            // The master file is looked up in the folder returned by
            // TemplateCategoryManager.GetTemplatePath.
            string filePath = Path.Combine(TemplateCategoryManager.GetTemplatePath(), PathUtil.CategoryGroupInfoJson);
            CategoryGroupInfo info = null;

            if (File.Exists(filePath))
            {
                info = JsonUtil.ParseJsonContents<CategoryGroupInfo>(filePath);
            }

            // A missing file, a null parse result and a missing categoryGroups array all return
            // null to InitTopPageContents.
            if (info == null)
            {
                return null;
            }

            if (info.categoryGroups == null)
            {
                return null;
            }

            var cagegoryGroups = new ObservableCollection<CategoryGroup>(info.categoryGroups);
            _logUtil.I("E");

            return cagegoryGroups;
        }

        /// <summary>
        /// マスタデータからカテゴリグループデータを作成する
        /// </summary>
        private void UpdateCategoryGroupDatas()
        {
            _logUtil.I("S");

            // Needs MenuDatas built first, because IsSuportedCategoryGroup rejects every group
            // while MenuDatas is null or empty; with no master data the new list stays empty.
            CategoryGroupDatas = new ObservableCollection<CategoryGroupData>();
            if (_categoryGroupMasterData != null)
            {
                foreach (var group in _categoryGroupMasterData)
                {
                    // Each call wraps the master groups in new CategoryGroupData objects, so a
                    // previous selection cannot carry over by reference; InitSelectedCategoryGroup
                    // restores it by key instead.
                    var groupData = new CategoryGroupData(group);

                    // サポートされるカテゴリグループのみ追加する
                    if (IsSuportedCategoryGroup(groupData))
                    {
                        CategoryGroupDatas.Add(groupData);
                    }
                }
            }

            _logUtil.I("E");
        }

        private void InitWebContentGroupDatas()
        {
            _logUtil.I("S");

            WebContentGroupDatas = new ObservableCollection<CategoryGroupData>();

            if (CreatePlus.IsCreatePlusSupported())
            {
                // Synthetic group with key "CreatePlus", an empty country list and null
                // categories; WebContentListBox_SelectionChanged recognises it by that key.
                CategoryGroupData createPlusData = new CategoryGroupData(new CategoryGroup
                {
                    priority = 0,
                    names = new List<CategoryGroupName>
                    {
                        new CategoryGroupName{
                            lang = "EN",
                            name = "Create+"
                        }
                    },
                    countries = new List<string>
                    {
                    },
                    categories = null,
                    key = "CreatePlus"
                });
                WebContentGroupDatas.Add(createPlusData);
            }
            // Hides the web content heading when there is nothing to list; this class never sets
            // it back to Visible.
            if(WebContentGroupDatas.Count <= 0)
            {
                WebContentTitle.Visibility = Visibility.Collapsed;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 選択されたカテゴリグループに応じてトップページのメニュー表示を更新する
        /// </summary>
        private void UpdateMenuDisplay()
        {
            _logUtil.I("S");

            // With no MenuDatas yet, or no group selected, the method returns before touching any
            // entry or slot, so the previous display remains.
            if (MenuDatas == null)
            {
                return;
            }

            // 選択されたカテゴリグループのデータを取得する
            var groupData = GetSelectedCategoryGroupData();
            if (groupData == null)
            {
                return;
            }

            CategoryGroupTitle.Text = groupData.Name;

            // メニューを更新する
            foreach (MenuData2 data in MenuDatas)
            {
                // メニューの表示をプリンタ機能の有無で切り替える
                UpdateMenuVisibility(data);
                // メニューの活性をプリンタの面設定で切り替える
                UpdateMenuEnable(data);
            }
            // Visibility and enabled state were just recomputed for every entry; the slots are now
            // rebuilt from scratch in MenuDatas order, which is Priority order.
            SmallMenuDatas = new ObservableCollection<MenuData2>();
            BigMenuData1 = null;
            BigMenuData2 = null;
            BigMenuData3 = null;

            int cnt = 0;
            foreach (MenuData2 data in MenuDatas)
            {
                if (data.Visible == Visibility.Visible)
                {
                    // Example: with five visible entries A to E, A, B and C fill BigMenuData1 to 3
                    // and D and E go to SmallMenuDatas; collapsed entries are skipped and use no
                    // slot.
                    if (cnt < BIG_MENU_DATA_NUM)
                    {
                        switch (cnt)
                        {
                            case 0:
                                BigMenuData1 = data;
                                break;
                            case 1:
                                BigMenuData2 = data;
                                break;
                            case 2:
                                BigMenuData3 = data;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        SmallMenuDatas.Add(data);
                    }
                    ++cnt;
                }
            }

            // Unfilled slots get a collapsed placeholder instead of null, so with one visible
            // entry BigMenuData2 and BigMenuData3 are invisible dummies.
            if (BigMenuData1 == null)
            {
                BigMenuData1 = new MenuData2 { Visible = Visibility.Collapsed };
            }
            if (BigMenuData2 == null)
            {
                BigMenuData2 = new MenuData2 { Visible = Visibility.Collapsed };
            }
            if (BigMenuData3 == null)
            {
                BigMenuData3 = new MenuData2 { Visible = Visibility.Collapsed };
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// ビルトインメニューデータを追加する
        /// </summary>
        /// <param name="menuDatas">追加先のメニュー項目リスト</param>
        private void AddBuiltInMenuData(ObservableCollection<MenuData2> menuDatas)
        {
            _logUtil.I("S");

            // Both built-ins navigate through MainWindow.NavigationSelectLayoutPageCommand with
            // their CategoryId as parameter and set no PaperSizeIds, and when that is null or
            // empty UpdateMenuVisibility treats paper size as supported and UpdateMenuEnable
            // leaves IsEnabled as it is.
            if (menuDatas == null)
            {
                return;
            }

            // 「フォトサイズ」
            menuDatas.Add(new MenuData2
            {
                Function = "LA",
                Text = Properties.Resources.IDS_PHOTO,
                Command = MainWindow.NavigationSelectLayoutPageCommand,
                CommandParameter = "LA_SP",
                CategoryId = "LA_SP",
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_photo.png")),
                SampleImage = new BitmapImage(new Uri("pack://application:,,,/Resources/img_popup_photo.png")),
                Priority = 1
            });

            // 「フリーレイアウト」
            menuDatas.Add(new MenuData2
            {
                Function = "LA",
                Text = Properties.Resources.IDS_FREE_LAYOUT,
                Command = MainWindow.NavigationSelectLayoutPageCommand,
                CommandParameter = "LA_FL",
                CategoryId = "LA_FL",
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_free.png")),
                SampleImage = new BitmapImage(new Uri("pack://application:,,,/Resources/img_popup_free.png")),
                Priority = 15
            });

            _logUtil.I("E");
        }

        /// <summary>
        /// テンプレートカテゴリ内にあるデータを追加する
        /// </summary>
        /// <param name="menuDatas">追加先のメニュー項目リスト</param>
        private void AddLoadMenuData(ObservableCollection<MenuData2> menuDatas)
        {
            _logUtil.I("S");

            if (menuDatas == null)
            {
                return;
            }

            TemplateCategoryManager tclm = TemplateCategoryManager.GetInstance();
            // LoadTemplate is called on every run, so the rebuild after a template download works
            // from the current template data.
            tclm.LoadTemplate();

            // ルートカテゴリ取得
            foreach (TemplateCategoryData parentData in tclm.GetRootCategories())
            {
                List<TemplateContentInfo> contentInfos = new List<TemplateContentInfo>();

                // A root with subcategories gathers the content infos of all its children,
                // otherwise its own; a root with no content infos at all gets no menu entry.
                if (parentData.HasSubCategories)
                {
                    foreach (TemplateCategoryData childData in tclm.GetSubCategories(parentData.CategoryId))
                    {
                        contentInfos.AddRange(tclm.TemplateCategories.GetTemplatesContentInfo(childData.CategoryId));
                    }
                }
                else
                {
                    contentInfos.AddRange(tclm.TemplateCategories.GetTemplatesContentInfo(parentData.CategoryId));
                }

                if (contentInfos.Any() == false)
                {
                    continue;
                }

                // Example: content infos listing sizes {A, B} and {B, C} give the entry the sizes
                // A, B, C, which UpdateMenuVisibility and UpdateMenuEnable later test against the
                // printer.
                IEnumerable<string> paperSizeIds = contentInfos.SelectMany(info => info.paperSizeIds).Distinct();

                menuDatas.Add(new MenuData2(parentData, paperSizeIds));
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// メニューの表示をプリンタの非対応機能に応じて切り替える
        /// </summary>
        /// <param name="data">メニューアイテムデータ</param>
        private void UpdateMenuVisibility(MenuData2 data)
        {
            if (data == null)
            {
                return;
            }

            // Starts collapsed so every early return leaves the entry hidden; it turns Visible
            // only when the function, category group and paper size checks all pass.
            data.Visible = Visibility.Collapsed;

            // 対象機能のサポートがなければ処理終了
            bool supportMenu = PrintManager.IsPrinterSupportFunction(data.Function);
            if (supportMenu == false)
            {
                return;
            }

            // 選択したカテゴリグループに対象メニューが含まれるか判定する
            bool supportCategoryGroup = CheckIncludeCategoryGroup(data.CategoryId);

            // 対応紙サイズがあれば、対応用紙サイズか判定する
            bool supportPaperSize = false;
            // One supported paper size is enough to show the entry, and an entry that lists no
            // sizes passes this check unconditionally.
            if (data.PaperSizeIds?.Any() == true)
            {
                supportPaperSize = data.PaperSizeIds.Any(size => PrintManager.IsSupportedPaperSize(size));
            }
            // 対応紙サイズがないならサポート対象とする
            else
            {
                supportPaperSize = true;
            }

            // サポートされるなら表示を切り替える
            if (supportMenu && supportCategoryGroup && supportPaperSize)
            {
                data.Visible = Visibility.Visible;
            }
        }

        /// <summary>
        /// メニューの活性をプリンタの面有無に応じて切り替える
        /// </summary>
        /// <param name="data">メニューアイテムデータ</param>
        private void UpdateMenuEnable(MenuData2 data)
        {
            if (data == null)
            {
                return;
            }

            // Entries without paper sizes keep their current IsEnabled and ToolTip; entries with
            // sizes are enabled with no tooltip if any size is supported, otherwise disabled with
            // a cannot-print tooltip.
            if (data.PaperSizeIds?.Any() == true)
            {
                if (data.PaperSizeIds.Any(size => PrintManager.IsSupportedPaperSize(size)))
                {
                    data.IsEnabled = true;
                    data.ToolTip = null;
                }
                else
                {
                    data.IsEnabled = false;
                    data.ToolTip = new ToolTip { Content = Properties.Resources.IDS_CANNOT_PRINT };
                }
            }
        }

        /// <summary>
        /// カテゴリグループデータが表示可能か判定する
        /// </summary>
        /// <param name="data">判定したいカテゴリグループデータ</param>
        /// <returns>true: 表示可能, false: それ以外</returns>
        private bool IsSuportedCategoryGroup(CategoryGroupData data)
        {
            if (data == null)
            {
                return false;
            }

            // オブザーバブルコレクションのNull及び要素数0は表示しない
            if (MenuDatas == null || MenuDatas.Count == 0)
            {
                return false;
            }

            // カテゴリグループに対象になるカテゴリが含まれるか
            bool canonical = false;

            // A group with an empty Categories list covers every menu; otherwise at least one menu
            // entry's CategoryId must be in the list, for example a group listing "LA_FL" matches
            // through the free layout built-in.
            if (data.Categories.Count == 0)
            {
                canonical = true;
            }
            else
            {
                foreach (MenuData2 menu in MenuDatas)
                {
                    if (data.Categories.Contains(menu.CategoryId))
                    {
                        canonical = true;
                    }
                }
            }

            // 国制限の判定
            bool supportCountry = IsSuportedCountryCategoryGroup(data.Countries);

            // The category match and the country check must both hold, so a group whose Countries
            // is null is always rejected.
            if (canonical && supportCountry)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// カテゴリグループで制限される国であるかどうか確認する
        /// </summary>
        /// <param name="countries">カテゴリグループに指定されている制限される国名のリスト</param>
        /// <returns>true: カテゴリグループを表示すべき, false: それ以外</returns>
        private bool IsSuportedCountryCategoryGroup(List<string> countries)
        {
            // カテゴリグループに国情報がない場合はnullなのでfalse
            if (countries == null)
            {
                return false;
            }

            // 国の制限がなければ無条件で表示すべき
            if (countries.Count == 0)
            {
                return true;
            }

            // Each listed country is compared with the OS country string ignoring case, so values
            // differing only in letter case match.
            string countryOS = OsUtil.GetCountryString();

            foreach (string country in countries)
            {
                if (String.Compare(country, countryOS, ignoreCase: true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 選択中カテゴリグループにメニュー項目が含まれているかを判定する
        /// </summary>
        /// <param name="categoryId">メニューのカテゴリID</param>
        /// <returns>true:表示する, false:表示しない</returns>
        private bool CheckIncludeCategoryGroup(string categoryId)
        {
            var groupData = GetSelectedCategoryGroupData();

            // No selection or null Categories hides the entry and an empty list accepts every
            // entry; otherwise the entry's CategoryId must be listed.
            if (groupData == null)
            {
                return false;
            }

            if (groupData.Categories == null)
            {
                return false;
            }

            if (groupData.Categories.Count == 0)
            {
                return true;
            }

            return groupData.Categories.Contains(categoryId);
        }

        /// <summary>
        /// 選択しているカテゴリグループを取得する
        /// </summary>
        /// <returns>選択中のカテゴリグループデータ</returns>
        private CategoryGroupData GetSelectedCategoryGroupData()
        {
            // A direct cast of the list box selection, which yields null when nothing is selected.
            return (CategoryGroupData)CategoryGroupListBox.SelectedItem;
        }

        private CategoryGroupData GetSelectedWebContentGroupData()
        {
            return (CategoryGroupData)WebContentListBox.SelectedItem;
        }

        /// <summary>
        /// 選択されていたカテゴリグループを初期化する
        /// -記録されているカテゴリグループが選択できない場合、デフォルトグループを選択する
        /// </summary>
        private void InitSelectedCategoryGroup()
        {
            // 一旦選択をクリアする
            CategoryGroupListBox.UnselectAll();
            // Both lists are cleared first so the selection is rebuilt only from the saved key or
            // the fallback below.
            WebContentListBox.UnselectAll();

            // 前回選択したカテゴリグループを取得する
            string selectedGroup = Settings.Default.SelectedCategoryGroup;

            // 前回選択したカテゴリグループがあれば、それを選択する
            int index = 0;
            // The saved key is searched among category groups first, then among web content
            // groups; setting SelectedIndex raises that list box's SelectionChanged event.
            foreach (CategoryGroupData groupData in CategoryGroupListBox.Items)
            {
                if (groupData.Key.Equals(selectedGroup))
                {
                    CategoryGroupListBox.SelectedIndex = index;
                    return;
                }
                index++;
            }

            index = 0;
            foreach (CategoryGroupData groupData in WebContentListBox.Items)
            {
                if (groupData.Key.Equals(selectedGroup))
                {
                    WebContentListBox.SelectedIndex = index;
                    return;
                }
                index++;
            }

            // Fallback to the first category group when the saved key matches neither list, for
            // example after a failed Create+ launch saved an empty string.
            CategoryGroupListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// トップページの内容を読み込む
        /// </summary>
        private void InitTopPageContents()
        {
            // メニューを生成
            MenuDatas = CreateMenuDatas();

            // カテゴリグループ一覧を取得
            _categoryGroupMasterData = LoadCategoryGroups();

            // Web content groups are filled before the null check, so the Create+ entry is listed
            // even when the master file is missing.
            InitWebContentGroupDatas();

            // カテゴリグループ一覧がなければ、処理終了
            if (_categoryGroupMasterData == null)
            {
                // Without master data the group list, selection and menu slots keep their previous
                // state, including on the rerun after a download.
                return;
            }

            // データを初期化
            UpdateCategoryGroupDatas();

            // 選択されていたカテゴリグループを初期化する
            InitSelectedCategoryGroup();

            // 選択されたカテゴリグループに応じて表示を更新する
            UpdateMenuDisplay();
        }

        //===============================
        // override
        //===============================

        /// <summary>
        /// ページの初回ロード時内容を切り替える
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">RoutedEventArgsのインスタンス</param>
        protected override async void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // 親クラスのイベントを呼ぶ
            base.Page_FirstLoaded(sender, e);

            // NOTE: 地域が切り替わった直後は、タッチパネルのテーマが切り替わらないため、1ms待つ
            await TaskUtil.Delay(1);
            // InitializeAsync is not awaited, so WebView2 starts initializing while the page
            // contents and launch dialogs below are set up.
            if (WebContentManager.CheckWebView2Runtime())
            {
                //WebView2の初期化相対的に時間がかかるので、先にWebView2の初期化をしておく
                WebContentManager.GetInstance().InitializeAsync(WebContentManager.WebContents.CreatePlus);
            }

            InitTopPageContents();

            InformationManager iManager = InformationManager.GetInstance();
            iManager.NewDisplayInformation(GetOwnerWindow());

            // テンプレートの新規ダウンロード、更新判定を行う
            UpdateInfoManager uManager = UpdateInfoManager.GetInstance();
            // TemplateUpdate runs before InitNeedDownloadCategoriesFlag and
            // InitNeedDownloadPostcodeFlag, so it reads the download flags as they stood before
            // those calls; it returns true only after a completed download dialog.
            bool bRefresh = TemplateUpdate();
            uManager.InitNeedDownloadCategoriesFlag();
            uManager.InitNeedDownloadPostcodeFlag();

            // アプリケーション更新判定を行う
            AppUpdate();
            uManager.InitNeedUpdateAppFlag();

            // 一時ファイルを削除する
            uManager.DeleteTempFile();

            // テンプレートのダウンロードを行ったら、更新判定を行い再表示する
            if (bRefresh)
            {
                // After a download the whole build runs again so the menu and groups use the new
                // template files.
                InitTopPageContents();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 本アプリ画面が活性化された時に実行されるイベント
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">RoutedEventArgsのインスタンス</param>
        protected override void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // プリンターコンボボックスのセレクトを更新する
            InitializePrinterComboBox();

            // The same update chain as after a printer change runs on every load, in the order
            // groups, saved selection, then menu.
            UpdateCategoryGroupDatas();
            InitSelectedCategoryGroup();
            UpdateMenuDisplay();
        }

        /// <summary>
        /// カテゴリグループの選択が変更されたら実行される
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">SelectionChangedEventArgsのインスタンス</param>
        private void CategoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection, such as the UnselectAll calls elsewhere in this class, is ignored; only
            // an actual choice hides the web view, clears the web list, saves the key and
            // refreshes the menu.
            if (CategoryGroupListBox.SelectedItem != null)
            {
                // カテゴリグループ選択時に、WebContentが表示されていた場合は非表示にする
                WebContent.Visibility = Visibility.Collapsed;
                WebContentListBox.UnselectAll();
                var group = GetSelectedCategoryGroupData();
                if (group != null)
                {
                    SaveSelectedCategoryGroup(group.Key);
                }
                UpdateMenuDisplay();
            }
        }

        private void WebContentListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if(WebContentListBox.SelectedItem == null){
                return;
            }
            // result stays true for any key other than CreatePlus, so such a selection is saved
            // directly.
            bool result = true;
            CategoryGroupData group = GetSelectedWebContentGroupData();
            if (group.Key.Equals("CreatePlus"))
            {
                result = Execute_CreatPlus();
            }
            if (group == null)
            {
                return;
            }
            string setKey = group.Key;
            // A successful launch saves the web content key; on failure, if that key was the saved
            // one, it is replaced with an empty string and InitSelectedCategoryGroup then falls
            // back to the first category group.
            if (result)
            {
                SaveSelectedCategoryGroup(setKey);
                return;
            }
            if (Settings.Default.SelectedCategoryGroup.Equals(setKey))
            {
                SaveSelectedCategoryGroup(string.Empty);
                InitSelectedCategoryGroup();
            }
        }

        private void SaveSelectedCategoryGroup(string key)
        {
            // Saved at once, so the choice outlives a restart and is what
            // InitSelectedCategoryGroup reads next time.
            Settings.Default.SelectedCategoryGroup = key;
            Settings.Default.Save();
        }
        private bool Execute_CreatPlus()
        {
            // インターネット接続チェック
            if (!NetworkUtil.NetworkIsConnect())
            {
                // Without a network connection the web selection is dropped and false is returned,
                // which lets the caller clear a saved CreatePlus choice.
                WebContentListBox.UnselectAll();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                return false;
            }
            // With the WebView2 runtime the web content is shown in the page and any category
            // selection is cleared, and the redirect runs only if a category was selected; without
            // it the URL is handed to Process.Start and false is returned, so the choice is not
            // kept.
            if (WebContentManager.CheckWebView2Runtime())
            {
                WebContent.Visibility = Visibility.Visible;
                if (CategoryGroupListBox.SelectedItem != null)
                {
                    CategoryGroupListBox.UnselectAll();
                    WebContentManager.GetInstance().RedirectTopPage();
                }
            }
            else
            {
                Process.Start(CreatePlus.GetCreatePlusURL());
                return false;
            }

            return true;
        }

        /// <summary>
        /// テンプレートの新規ダウンロード、更新判定
        /// </summary>
        /// <returns>true: 表示内容を更新する false: それ以外</returns>
        private bool TemplateUpdate()
        {
            UpdateInfoManager uManager = UpdateInfoManager.GetInstance();

            // テンプレートの新規ダウンロード、更新実施前の表示確認が有効であるか判定する
            bool bValid = AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch;
            // Nothing is offered when the launch-time confirmation is turned off in the config or
            // neither download flag is set.
            if (!bValid)
            {
                return false;
            }

            if (!(uManager.NeedsDownload || uManager.IsNeedsDownload))
            {
                return false;
            }

            // ダウンロード確認ダイアログの表示
            var dialog = new TemplateDLConfirmationDialog() { Owner = GetOwnerWindow() };

            // テンプレートの更新有無
            long totalCategoryFileSize = uManager.GetUpdateCategoriesTotalSize();
            // The total size of the categories to update is formatted into the first message and
            // the per-category details go into the second.
            dialog.Message1 = String.Format(Properties.Resources.IDS_CONFIRM_DOWNLOAD_LATEST_TEMPLATES, totalCategoryFileSize);
            dialog.Message2 = uManager.GetUpdateCategoriesMessage();
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // テンプレートのダウンロードを行い、正常終了していたら、表示を更新する
                var conDialog = new CommonProgressDialog(ExecDownloadAsync);
                conDialog.Owner = GetOwnerWindow();
                conDialog.Message = Properties.Resources.IDS_TEMPLATES_LIST_UPDATING;
                // The progress dialog runs ExecDownloadAsync, and its dialog result is returned as
                // whether Page_FirstLoaded should rebuild the page.
                return (bool)conDialog.ShowDialog();
            }

            return false;
        }

        /// <summary>
        /// データのダウンロード、更新を行う
        /// </summary>
        /// <param name="progress">プログレスバー</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>true: 処理成功, false: それ以外</returns>
        private async Task<bool> ExecDownloadAsync(EPPlus.Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            UpdateInfoManager uManager = UpdateInfoManager.GetInstance();

            try
            {
                // ダウンロードキャンセルされていたらキャンセル例外を発生させる
                cancellationToken.ThrowIfCancellationRequested();
                // Contents download before postcodes, and both local JSON files are refreshed only
                // after both downloads finish; an exception in either download skips both
                // refreshes.
                await uManager.DownloadUpdateContentAsync(progress, cancellationToken);
                await uManager.DownloadUpdatePostcodeAsync(progress, cancellationToken);
                uManager.RefreshUpdateInfoJson();
                uManager.RefreshUpdatePostcodeJson();
            }
            catch (OperationCanceledException e)
            {
                // Token cancellation and the manager's own cancel exception return false with only
                // a log entry; any other exception also shows a download error alert.
                _logUtil.I(e.ToString());
                return false;
            }
            catch (UpdateInfoManager.DownloadCancelException e)
            {
                _logUtil.I(e.ToString());
                return false;
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
                // ダウンロードエラーアラートを表示する
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A25);
                return false;
            }
            finally
            {
                // This wait runs on every path, so each result, including a cancellation or
                // failure, is delivered only after the three-second delay and the flag reset.
                await TaskUtil.Run(async () =>
                {
                    // コンテンツを確認するTimerが使われているので、3秒間待つ
                    await TaskUtil.Delay(3000);
                    uManager.InitNeedDownloadCategoriesFlag();
                });
            }

            return true;
        }

        /// <summary>
        /// アプリケーションの更新検知、更新URLを開く
        /// </summary>
        private void AppUpdate()
        {
            UpdateInfoManager updateInfoManager = UpdateInfoManager.GetInstance();
            // An update is offered only when the server reports an unsupported version for the
            // update info JSON or the postcode JSON and an update URL is cached.
            if ((updateInfoManager.IsServerUpdateInfoJsonVersionUnsupported && updateInfoManager.IsAppUpdateUrlCached) ||
                (updateInfoManager.IsServerUpdatePostcodeJsonVersionUnsupported && updateInfoManager.IsAppUpdateUrlCached))
            {
                // 「アプリケーションを更新しますか」スイッチダイアログの表示
                var dialog = new ApplicationDLConfirmationDialog();
                dialog.Owner = GetOwnerWindow();
                dialog.Message1 = Properties.Resources.IDS_CONFIRM_UPDATE_APPLICATION;
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    string currentUrl = null;
                    if (updateInfoManager.IsAppUpdateUrlCached)
                    {
                        // IsAppUpdateUrlCached was already required by the outer condition, so
                        // currentUrl is filled from AppUpdateUri before it is opened.
                        currentUrl = updateInfoManager.AppUpdateUri.AbsoluteUri;
                    }
                    Process.Start(currentUrl);
                }
            }
        }

        /// <summary>
        /// WebContentListBox の PreviewMouseDown
        /// </summary>
        /// <param name="sender">Event発生元</param>
        /// <param name="e">MouseButtonEventArgsのインスタンス</param>
        private void WebContentListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press on the list while an entry is selected sends the web view back to
            // its top page; this includes re-clicking the selected entry, which raises no
            // SelectionChanged.
            if(GetSelectedWebContentGroupData() != null)
            {
                WebContentManager.GetInstance().RedirectTopPage();
            }
        }
    }
}
