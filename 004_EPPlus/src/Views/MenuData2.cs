/*
 * Holds the data for one item in a menu or item list. An item is either filled in by hand or built
 * from a TemplateCategoryData, in which case tapping it runs the layout-selection command with the
 * item's category id. Six properties (IsEnabled, ToolTip, Visible, Margin and the two icon border
 * margins) raise PropertyChanged when their value changes. The others are plain auto-properties,
 * so bindings see only the values present when they first read them. Both constructors set the
 * icon border margins to suit the current text direction.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EPPlus.Views
{
    /// <summary>
    /// 大機能／アイテム一覧のひとつのアイテム。
    /// </summary>
    public class MenuData2 : INotifyPropertyChanged
    {
        /// <summary>
        /// One cached args instance per notifying property is reused on every raise, instead of a
        /// new one being allocated each time.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsEnabledChangedEventArgs = new PropertyChangedEventArgs(nameof(IsEnabled));
        private static readonly PropertyChangedEventArgs ToolTipChangedEventArgs = new PropertyChangedEventArgs(nameof(ToolTip));
        private static readonly PropertyChangedEventArgs VisibleChangedEventArgs = new PropertyChangedEventArgs(nameof(Visible));
        private static readonly PropertyChangedEventArgs MarginChangedEventArgs = new PropertyChangedEventArgs(nameof(Margin));
        private static readonly PropertyChangedEventArgs LargeIconBorderMarginChangedEventArgs = new PropertyChangedEventArgs(nameof(LargeIconBorderMargin));
        private static readonly PropertyChangedEventArgs SmallIconBorderMarginChangedEventArgs = new PropertyChangedEventArgs(nameof(SmallIconBorderMargin));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Items start enabled, and _visible starts at Visibility.Visible, which is the enum's
        /// default value.
        /// </summary>
        private bool _isEnabled = true;
        private ToolTip _toopTip;
        private Visibility _visible;
        private Thickness margin;
        private Thickness _largeIconBorderMargin;
        private Thickness _smallIconBorderMargin;

        public MenuData2()
        {
            // This runs before anyone can subscribe, so the margin setters find PropertyChanged
            // null and raise nothing.
            SetIconBorderMargin();
        }

        public MenuData2(TemplateCategoryData category, IEnumerable<string> paperSizeIds)
        {
            Function = category.Function;
            Text = category.CategoryName;
            Thumbnail = category.ImageSource;
            SampleImage = category.SampleImageSource;
            // The command and its parameter are fixed here, so executing the item passes the
            // category id to MainWindow.NavigationSelectLayoutPageCommand.
            Command = MainWindow.NavigationSelectLayoutPageCommand;
            CommandParameter = category.CategoryId;
            CategoryId = category.CategoryId;
            // The sequence is stored as given rather than materialized, so a lazily evaluated
            // source is re-evaluated each time it is enumerated.
            PaperSizeIds = paperSizeIds;
            Priority = category.Priority;
            SetIconBorderMargin();
        }

        /// <summary>
        /// Bindable
        /// メニューのタグ文字列を渡します。
        /// </summary>
        public string Function { get; set;  }

        /// <summary>
        /// Bindable
        /// アイテムに表示される文字列を渡します。
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Bindable
        /// サムネイルの画像を渡します。
        /// </summary>
        public ImageSource Thumbnail { get; set; }
        /// <summary>
        /// Bindable
        /// サンプル画像を渡します。
        /// </summary>
        public ImageSource SampleImage { get; set; }
        /// <summary>
        /// Bindable
        /// このメニューがタップされたときに実行するコマンド
        /// </summary>
        public ICommand Command { get; set; }
        /// <summary>
        /// Bindable
        /// コマンドの実行に合わせてパラメータを渡します。
        /// </summary>
        public object CommandParameter { get; set; }

        public string CategoryId { get; set; }
        
        /// <summary>
        /// 対応する用紙のリスト
        /// </summary>
        public IEnumerable<string> PaperSizeIds { get; set; }

 
        public int Priority { get; set; }


        /// <summary>
        /// Bindable
        /// アイテムの有効／無効状態設定
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, IsEnabledChangedEventArgs);
                }
            }
        }

        public ToolTip ToolTip
        {
            get { return _toopTip; }
            set
            {
                // The comparison is by reference, so assigning a different ToolTip instance raises
                // the event even when its content is identical.
                if (!object.ReferenceEquals(_toopTip, value))
                {
                    _toopTip = value;
                    PropertyChanged?.Invoke(this, ToolTipChangedEventArgs);
                }
            }
        }

        /// <summary>サムネイル、テキスト、ツールチップ、ボタンの状態などの状態をまとめて可視／不可視のみで制御するためのプロパティ</summary>
        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    PropertyChanged?.Invoke(this, VisibleChangedEventArgs);
                }
            }
        }

        public Thickness Margin
        {
            get { return margin; }
            set
            {
                // Thickness compares all four sides by value, so reassigning an equal margin
                // raises nothing.
                if (margin != value)
                {
                    margin = value;
                    PropertyChanged?.Invoke(this, MarginChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Thickness arguments are ordered left, top, right, bottom. For right-to-left languages
        /// the wider side gap moves to the left: for example, the large border changes from
        /// (7,101,14,14) to (14,101,7,14). The top offsets of 101 and 66 stay the same in both
        /// directions.
        /// </summary>
        private void SetIconBorderMargin()
        {
            if (LanguageUtil.isRtlLanguage)
            {
                LargeIconBorderMargin = new Thickness(14, 101, 7, 14);
                SmallIconBorderMargin = new Thickness(13, 66, 6, 12);
            }
            else
            {
                LargeIconBorderMargin = new Thickness(7, 101, 14, 14);
                SmallIconBorderMargin = new Thickness(7, 66, 13, 11.8);
            }
        }


        public Thickness LargeIconBorderMargin
        {
            get { return _largeIconBorderMargin; }
            set
            {
                // This is set once by SetIconBorderMargin in each constructor, and any later
                // assignment of a different value notifies bound views.
                if (_largeIconBorderMargin != value)
                {
                    _largeIconBorderMargin = value;
                    PropertyChanged?.Invoke(this, LargeIconBorderMarginChangedEventArgs);
                }
            }
        }

        public Thickness SmallIconBorderMargin
        {
            get { return _smallIconBorderMargin; }
            set
            {
                if (_smallIconBorderMargin != value)
                {
                    _smallIconBorderMargin = value;
                    PropertyChanged?.Invoke(this, SmallIconBorderMarginChangedEventArgs);
                }
            }
        }
    }
}
