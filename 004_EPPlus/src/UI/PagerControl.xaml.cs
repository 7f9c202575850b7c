/*
 * Shows a front/back side switcher for a card layout and an optional card-change button. Clicking
 * the front or back button calls ChangeSideTabView. That method swaps the bottom tab image,
 * disables the button for the side already shown and dims the other side's label. The constructor
 * does not choose a starting side. Initialize must be called after construction to decide, from
 * the ProjectManager singleton, whether the card-change button is shown; until then the dependency
 * property keeps its Collapsed default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EPPlus.UI
{
    public partial class PagerControl : UserControl
    {
        #region プロパティ
        #region カード変更ボタン表示
        /// <summary>
        /// Wraps CardChangeButtonVisibilityProperty, so values set here go through the dependency
        /// property system and bindings on it see the change.
        /// </summary>
        public Visibility CardChangeButtonVisibility
        {
            get { return (Visibility)GetValue(CardChangeButtonVisibilityProperty); }
            set { SetValue(CardChangeButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// The default is Collapsed, so the button stays hidden unless Initialize finds both ID
        /// card conditions true.
        /// </summary>
        public static readonly DependencyProperty CardChangeButtonVisibilityProperty =
            DependencyProperty.Register("CardChangeButtonVisibility", typeof(Visibility), typeof(PagerControl), new FrameworkPropertyMetadata(Visibility.Collapsed));
        #endregion

        #region カード変更ボタン押下時のコマンド
        public System.Windows.Input.ICommand CardChangeButtonCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(CardChangeButtonCommandProperty); }
            set { SetValue(CardChangeButtonCommandProperty, value); }
        }

        /// <summary>
        /// The default is null, meaning no command is attached until a caller or binding supplies
        /// one.
        /// </summary>
        public static readonly DependencyProperty CardChangeButtonCommandProperty =
            DependencyProperty.Register("CardChangeButtonCommand", typeof(System.Windows.Input.ICommand), typeof(PagerControl), new FrameworkPropertyMetadata(null));
        #endregion
        #endregion

        #region イベント処理
        #region 表面への切り替えボタン
        /// <summary>
        /// 表面への切り替えボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FrontChangeButtonClick(object sender, RoutedEventArgs e)
        {
            //表面レイヤへ表示
            ChangeSideTabView(PaperSide.Front);
        }
        #endregion

        #region 裏面への切り替えボタン
        /// <summary>
        /// 裏面への切り替えボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BackChangeButtonClick(object sender, RoutedEventArgs e)
        {
            //裏面レイヤへ表示
            ChangeSideTabView(PaperSide.Back);
        }
        #endregion
        #endregion

        #region public メソッド
        #region type: PaperSide
        /// <summary>
        /// The explicit values fix Front at 0 and Back at 1.
        /// </summary>
        public enum PaperSide
        {
            Front = 0,
            Back = 1,
        }
        #endregion

        #region 表裏面へ切り替える処理
        public void ChangeSideTabView(PaperSide paperSide)
        {
            // Any value other than Front, including an undefined cast such as (PaperSide)5, is
            // handled as the back side.
            bool isFront = (paperSide == PaperSide.Front);
            //BottomBorderの画像更新
            BottomBorder.Source = new BitmapImage(new Uri((isFront ? "pack://application:,,,/EPPlus;component/Resources/btn_card_to_tab_selected_front.png" : "pack://application:,,,/EPPlus;component/Resources/btn_card_to_tab_selected_back.png")));

            // The button for the side now shown is disabled and its label is drawn at full
            // opacity. For example, Front disables FrontButton, enables BackButton and sets the
            // label opacities to 1.0 and 0.5.
            FrontButton.IsEnabled = !isFront;
            BackButton.IsEnabled = isFront;
            FrontLabel.Opacity = isFront ? 1.0 : 0.5;
            BackLabel.Opacity = isFront ? 0.5 : 1.0;
        }
        #endregion
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PagerControl()
        {
            // Creates the named elements (BottomBorder, FrontButton, BackButton and both labels)
            // that ChangeSideTabView writes to.
            InitializeComponent();
        }
        #endregion

        #region 初期化処理
        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            EPPlus.Data.ProjectManager projectManager = EPPlus.Data.ProjectManager.GetInstance();
            // Resetting to Collapsed first means that a repeated call hides the button again if
            // the conditions no longer hold.
            CardChangeButtonVisibility = Visibility.Collapsed;
            // The button appears only when the template supports the ID card function and the
            // project is also in two-sided ID card mode.
            if (projectManager.TemplateDataManager.IsIDCardFunction() && projectManager.IsIdCardTwoSideMode())
            {
                CardChangeButtonVisibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
