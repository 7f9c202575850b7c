/*
 * A font picker that shows each installed family under its name in the current culture's language,
 * or its Source name when none exists, and binds the chosen name two-way through
 * SelectedFontFamilyName. Items are plain strings, so the property and SelectedItem mirror each
 * other directly.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// フォント選択コンボボックス。使用言語の名称があるフォントはその名称で並べる。
    /// </summary>
    public class FontFamilyComboBox : ComboBox
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding write the user's choice back to the source.
        /// </summary>
        public static readonly DependencyProperty SelectedFontFamilyNameProperty =
            DependencyProperty.Register(nameof(SelectedFontFamilyName), typeof(string), typeof(FontFamilyComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedFontFamilyNameChanged));

        /// <summary>
        /// 選択中のフォント名
        /// </summary>
        public string SelectedFontFamilyName
        {
            get { return (string)GetValue(SelectedFontFamilyNameProperty); }
            set { SetValue(SelectedFontFamilyNameProperty, value); }
        }

        public FontFamilyComboBox()
        {
            // The language comes from the culture of the thread that builds the control, once per
            // instance; later culture changes do not rebuild the list.
            XmlLanguage currentLang = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            // When no localized name matches, FirstOrDefault yields a default pair whose Value is
            // null, so the ?? falls back to Source.
            ItemsSource = FontUtil.FontFamilyList
                .Select(fontFamily => fontFamily.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value ?? fontFamily.Source)
                .ToList();
        }

        private static void OnSelectedFontFamilyNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (FontFamilyComboBox)obj;
            // Setting SelectedItem raises OnSelectionChanged, which writes back the same string,
            // so the two values settle without looping.
            comboBox.SelectedItem = e.NewValue;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // A null selection leaves SelectedFontFamilyName unchanged instead of clearing it.
            if (SelectedItem is string fontFamilyName)
            {
                SelectedFontFamilyName = fontFamilyName;
            }
        }
    }
}
