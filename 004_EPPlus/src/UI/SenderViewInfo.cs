/*
 * Turns one TemplateSender into bindable text, rectangles and font sizes for the sender preview.
 * Text getters read the sender data and apply the full-width and numeral conversions of their
 * layout part. InitializeNameSet splits the name frame among the sender and up to five joint
 * names, InitializeFontSize shrinks each text to fit its rectangle, and RestoreSenderEditItemInfo
 * then puts back positions and sizes the user saved for unchanged texts. These three must run in
 * that order, after ScaleX is set, because each reads what the previous one wrote. Rectangle and
 * size setters raise PropertyChanged, and the NotifyPropertyChanged methods refresh whole groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 差出人の表示に必要な情報をまとめたクラス(SendeeViewInfoの差出人版)。
    /// 矩形はテンプレート単位で、住所・電話・メールは住所グループから、名前は名前の枠からの位置
    /// </summary>
    public class SenderViewInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 連名の数
        /// </summary>
        private const int JOINT_NAME_COUNT = 5;

        /// <summary>
        /// The layout and data that every getter reads; UpdateTemplateSender swaps it without
        /// recomputing rectangles or sizes and without raising any notification.
        /// </summary>
        private TemplateSender _senderInfo;

        /// <summary>
        /// Slot i belongs to the (i+1)th joint name, and the rectangles are relative to the name
        /// frame; the numbered Joint properties read and write these slots.
        /// </summary>
        private readonly Rect[] _jointFamilyNameRects = new Rect[JOINT_NAME_COUNT];
        private readonly Rect[] _jointFirstNameRects = new Rect[JOINT_NAME_COUNT];
        private readonly double[] _jointFamilyNameFontSizes = new double[JOINT_NAME_COUNT];
        private readonly double[] _jointFirstNameFontSizes = new double[JOINT_NAME_COUNT];

        public event PropertyChangedEventHandler PropertyChanged;

        public SenderViewInfo(TemplateSender templateSender)
        {
            _senderInfo = templateSender;
        }

        public void UpdateTemplateSender(TemplateSender templateSender)
        {
            _senderInfo = templateSender;
        }

        /// <summary> 差出人の現在のレイアウト </summary>
        public TemplateSender CurLayout
        {
            get { return _senderInfo; }
        }

        /// <summary> 横倍率で乗じる値 </summary>
        public double ScaleX { get; set; } = 1;

        /// <summary> 縦倍率で乗じる値 </summary>
        public double ScaleY { get; set; } = 1;

        #region 文字
        public string Address1
        {
            // The text comes from the sender data and the full-width and Chinese-numeral flags
            // from the address1 part; the name getters below use the name set's flags instead.
            get { return FontUtil.ConvertString(_senderInfo?.senderInfo?.addressInfo?.address1, _senderInfo.addressGroup.address1.convertFullWidth, _senderInfo.addressGroup.address1.convertChineseNumeral); }
        }

        public string Address2
        {
            get { return FontUtil.ConvertString(_senderInfo?.senderInfo?.addressInfo?.address2, _senderInfo.addressGroup.address2.convertFullWidth, _senderInfo.addressGroup.address2.convertChineseNumeral); }
        }

        public string FamilyName
        {
            get { return FontUtil.ConvertString(_senderInfo?.senderInfo?.nameInfo?.familyName, _senderInfo.addressGroup.nameSet.convertFullWidth, _senderInfo.addressGroup.nameSet.convertChineseNumeral); }
        }

        public string FirstName
        {
            get { return FontUtil.ConvertString(_senderInfo?.senderInfo?.nameInfo?.firstName, _senderInfo.addressGroup.nameSet.convertFullWidth, _senderInfo.addressGroup.nameSet.convertChineseNumeral); }
        }

        /// <summary> 電話番号(複数あるときは区切って並べる) </summary>
        public string Phone
        {
            get { return JoinNotBlank(_senderInfo?.senderInfo?.phone); }
        }

        /// <summary> メールアドレス(複数あるときは区切って並べる) </summary>
        public string Email
        {
            get { return JoinNotBlank(_senderInfo?.senderInfo?.email); }
        }

        /// <summary> 郵便番号 </summary>
        public string PostCode
        {
            // Returned as stored, without the conversions the other texts get.
            get { return _senderInfo?.senderInfo?.addressInfo?.post; }
        }

        /// <summary> 郵便番号の文字サイズ </summary>
        public double PostcodeFontSize
        {
            // Size of the first postcode box times ScaleX, or 0 when none is defined; for example
            // 9 at ScaleX 2 gives 18.
            get { return (_senderInfo?.postcodeGroup?.postcodes?.FirstOrDefault()?.fontInfo?.size ?? 0) * ScaleX; }
        }

        /// <summary> 文字の色(ダイアログが書く差出人のフォント情報を先に読む) </summary>
        public Color FontColor
        {
            // Falls back from the sender's own font color to the name set's font color, then to
            // black.
            get { return _senderInfo?.fontInfo?.color != null ? _senderInfo.fontInfo.Color : _senderInfo?.addressGroup?.nameSet?.fontInfo?.Color ?? Colors.Black; }
        }

        /// <summary> 住所1・住所2を縦書きにするか </summary>
        public bool IsAddress1Vertical => _senderInfo.addressGroup.address1.layout == "vertical";
        /// <summary>
        /// Only the exact string "vertical" makes a part vertical; any other value, null included,
        /// means horizontal, the same rule NameLayout uses.
        /// </summary>
        public bool IsAddress2Vertical => _senderInfo.addressGroup.address2.layout == "vertical";

        /// <summary> 名前(連名を含む)を書く向き </summary>
        public SenderNameLayoutDirection NameLayout => _senderInfo.addressGroup.nameSet.layout == "vertical" ? SenderNameLayoutDirection.Vertical : SenderNameLayoutDirection.Horizontal;

        /// <summary> 連名の姓リスト(自分を除く) </summary>
        public List<string> JointFamilyNameList { get; private set; } = new List<string>();

        /// <summary> 連名の名リスト(自分を除く) </summary>
        public List<string> JointFirstNameList { get; private set; } = new List<string>();

        /// <summary>
        /// Returns null for a null list, otherwise joins the non-blank entries with two spaces:
        /// "A", " ", "B" gives "A  B", and an all-blank list gives an empty string.
        /// </summary>
        private static string JoinNotBlank(List<string> values)
        {
            if (values == null)
            {
                return null;
            }
            return string.Join("  ", values.Where(v => !string.IsNullOrWhiteSpace(v)));
        }
        #endregion

        #region 矩形
        /// <summary> 名前(連名を含む)の枠 </summary>
        public Rect NameRect
        {
            get
            {
                // Built on each read from the name set, in template units, with no scaling
                // applied.
                var nameSet = _senderInfo.addressGroup.nameSet;
                // Position comes from relativeCoordinates[0..1] and size from size[0..1], so both
                // arrays need at least two entries.
                return new Rect(nameSet.relativeCoordinates[0], nameSet.relativeCoordinates[1], nameSet.size[0], nameSet.size[1]);
            }
        }

        private Rect _address1TextRect, _address2TextRect, _phoneTextRect, _emailTextRect, _familyNameRect, _firstNameRect;
        public Rect Address1TextRect { get => _address1TextRect; set => Set(ref _address1TextRect, value); }
        public Rect Address2TextRect { get => _address2TextRect; set => Set(ref _address2TextRect, value); }
        public Rect PhoneTextRect { get => _phoneTextRect; set => Set(ref _phoneTextRect, value); }
        public Rect EmailTextRect { get => _emailTextRect; set => Set(ref _emailTextRect, value); }
        public Rect FamilyNameRect { get => _familyNameRect; set => Set(ref _familyNameRect, value); }
        public Rect FirstNameRect { get => _firstNameRect; set => Set(ref _firstNameRect, value); }

        /// <summary>
        /// Each property wraps one array slot; Set writes through the ref into the array and raises
        /// the property's own name.
        /// </summary>
        public Rect JointFamilyName1Rect { get => _jointFamilyNameRects[0]; set => Set(ref _jointFamilyNameRects[0], value); }
        public Rect JointFamilyName2Rect { get => _jointFamilyNameRects[1]; set => Set(ref _jointFamilyNameRects[1], value); }
        public Rect JointFamilyName3Rect { get => _jointFamilyNameRects[2]; set => Set(ref _jointFamilyNameRects[2], value); }
        public Rect JointFamilyName4Rect { get => _jointFamilyNameRects[3]; set => Set(ref _jointFamilyNameRects[3], value); }
        public Rect JointFamilyName5Rect { get => _jointFamilyNameRects[4]; set => Set(ref _jointFamilyNameRects[4], value); }
        public Rect JointFirstName1Rect { get => _jointFirstNameRects[0]; set => Set(ref _jointFirstNameRects[0], value); }
        public Rect JointFirstName2Rect { get => _jointFirstNameRects[1]; set => Set(ref _jointFirstNameRects[1], value); }
        public Rect JointFirstName3Rect { get => _jointFirstNameRects[2]; set => Set(ref _jointFirstNameRects[2], value); }
        public Rect JointFirstName4Rect { get => _jointFirstNameRects[3]; set => Set(ref _jointFirstNameRects[3], value); }
        public Rect JointFirstName5Rect { get => _jointFirstNameRects[4]; set => Set(ref _jointFirstNameRects[4], value); }
        #endregion

        #region 文字サイズ
        private double _address1FontSize, _address2FontSize, _phoneFontSize, _emailFontSize, _familyNameFontSize, _firstNameFontSize;
        public double Address1FontSize { get => _address1FontSize; set => Set(ref _address1FontSize, value); }
        public double Address2FontSize { get => _address2FontSize; set => Set(ref _address2FontSize, value); }
        public double PhoneFontSize { get => _phoneFontSize; set => Set(ref _phoneFontSize, value); }
        public double EmailFontSize { get => _emailFontSize; set => Set(ref _emailFontSize, value); }
        public double FamilyNameFontSize { get => _familyNameFontSize; set => Set(ref _familyNameFontSize, value); }
        public double FirstNameFontSize { get => _firstNameFontSize; set => Set(ref _firstNameFontSize, value); }

        public double JointFamilyName1FontSize { get => _jointFamilyNameFontSizes[0]; set => Set(ref _jointFamilyNameFontSizes[0], value); }
        public double JointFamilyName2FontSize { get => _jointFamilyNameFontSizes[1]; set => Set(ref _jointFamilyNameFontSizes[1], value); }
        public double JointFamilyName3FontSize { get => _jointFamilyNameFontSizes[2]; set => Set(ref _jointFamilyNameFontSizes[2], value); }
        public double JointFamilyName4FontSize { get => _jointFamilyNameFontSizes[3]; set => Set(ref _jointFamilyNameFontSizes[3], value); }
        public double JointFamilyName5FontSize { get => _jointFamilyNameFontSizes[4]; set => Set(ref _jointFamilyNameFontSizes[4], value); }
        public double JointFirstName1FontSize { get => _jointFirstNameFontSizes[0]; set => Set(ref _jointFirstNameFontSizes[0], value); }
        public double JointFirstName2FontSize { get => _jointFirstNameFontSizes[1]; set => Set(ref _jointFirstNameFontSizes[1], value); }
        public double JointFirstName3FontSize { get => _jointFirstNameFontSizes[2]; set => Set(ref _jointFirstNameFontSizes[2], value); }
        public double JointFirstName4FontSize { get => _jointFirstNameFontSizes[3]; set => Set(ref _jointFirstNameFontSizes[3], value); }
        public double JointFirstName5FontSize { get => _jointFirstNameFontSizes[4]; set => Set(ref _jointFirstNameFontSizes[4], value); }

        public string FontName
        {
            get
            {
                // Prefers the sender's font name, then the name set's; a blank or missing name
                // falls back to the default edit font.
                string fontName = _senderInfo?.fontInfo?.fontName ?? _senderInfo?.addressGroup?.nameSet?.fontInfo?.fontName;
                return string.IsNullOrWhiteSpace(fontName) ? FontUtil.DefaultFontFamilyNameForEditItem : fontName;
            }
        }
        #endregion

        #region 初期配置
        /// <summary>
        /// 名前の枠を人数で分け、一人ずつ姓と名の矩形を決める。
        /// 縦書きは右の列から、横書きは上の行から順に並べる
        /// </summary>
        public void InitializeNameSet()
        {
            // Fresh lists on each call, so running it again after a sender change does not stack
            // old joint names.
            JointFamilyNameList = new List<string>();
            JointFirstNameList = new List<string>();
            var familyInfo = _senderInfo?.senderInfo?.familyInfo;
            if (familyInfo != null)
            {
                // Take runs before the blank filter, so only the first five entries are considered
                // and blank ones among them lower the count.
                foreach (var info in familyInfo.Take(JOINT_NAME_COUNT))
                {
                    string familyName = FontUtil.ConvertString(info.familyName, _senderInfo.addressGroup.nameSet.convertFullWidth, _senderInfo.addressGroup.nameSet.convertChineseNumeral);
                    string firstName = FontUtil.ConvertString(info.name, _senderInfo.addressGroup.nameSet.convertFullWidth, _senderInfo.addressGroup.nameSet.convertChineseNumeral);
                    // 姓も名も空の連名は数に入れない
                    if (!(string.IsNullOrWhiteSpace(familyName) && string.IsNullOrWhiteSpace(firstName)))
                    {
                        JointFamilyNameList.Add(familyName);
                        JointFirstNameList.Add(firstName);
                    }
                }
            }

            Rect area = NameRect;
            // The sender is person 0 and joint names follow, so count runs from 1 to 6.
            int count = 1 + JointFirstNameList.Count;
            bool isVertical = NameLayout == SenderNameLayoutDirection.Vertical;
            for (int i = 0; i < count; i++)
            {
                Rect familyRect;
                Rect firstRect;
                if (isVertical)
                {
                    double width = area.Width / count;
                    // Vertical columns fill from the right: a frame 300 wide and 200 high with
                    // count 3 gives width 100 and lefts 200, 100, 0 for i = 0, 1, 2; family names
                    // take the top half, first names the bottom half.
                    double left = area.Width - width * (i + 1);
                    familyRect = new Rect(left, 0, width, area.Height / 2);
                    firstRect = new Rect(left, area.Height / 2, width, area.Height / 2);
                }
                else
                {
                    // Horizontal rows fill from the top: a 300 by 150 frame with count 3 gives
                    // rows 50 high at y 0, 50, 100, the family name in the left half and the first
                    // name in the right.
                    double height = area.Height / count;
                    familyRect = new Rect(0, height * i, area.Width / 2, height);
                    firstRect = new Rect(area.Width / 2, height * i, area.Width / 2, height);
                }

                if (i == 0)
                {
                    FamilyNameRect = familyRect;
                    FirstNameRect = firstRect;
                }
                else
                {
                    // Written straight into the arrays; slots past the current count keep what an
                    // earlier call left there, and InitializeFontSize gives those slots size 0.
                    _jointFamilyNameRects[i - 1] = familyRect;
                    _jointFirstNameRects[i - 1] = firstRect;
                }
            }
            // 連名の矩形は配列に直に書くので、すべての変更として知らせる
            Notify(string.Empty);
        }

        /// <summary>
        /// 文字サイズをテンプレートの大きさから、枠に収まるまで小さくして決める
        /// </summary>
        public void InitializeFontSize()
        {
            var group = _senderInfo.addressGroup;
            // Address, phone and email rectangles are reset from the template here, so positions
            // restored earlier are overwritten.
            Address1TextRect = new Rect(group.address1.relativeCoordinates[0], group.address1.relativeCoordinates[1], group.address1.size[0], group.address1.size[1]);
            Address2TextRect = new Rect(group.address2.relativeCoordinates[0], group.address2.relativeCoordinates[1], group.address2.size[0], group.address2.size[1]);
            PhoneTextRect = new Rect(group.phone.relativeCoordinates[0], group.phone.relativeCoordinates[1], group.phone.size[0], group.phone.size[1]);
            EmailTextRect = new Rect(group.email.relativeCoordinates[0], group.email.relativeCoordinates[1], group.email.size[0], group.email.size[1]);

            Address1FontSize = GetFitFontSize(Address1, Address1TextRect, group.address1.fontInfo.size, group.address1.layout);
            Address2FontSize = GetFitFontSize(Address2, Address2TextRect, group.address2.fontInfo.size, group.address2.layout);
            // Phone and email are always measured horizontally.
            PhoneFontSize = GetFitFontSize(Phone, PhoneTextRect, group.phone.fontInfo.size, "horizontal");
            EmailFontSize = GetFitFontSize(Email, EmailTextRect, group.email.fontInfo.size, "horizontal");

            double nameSize = group.nameSet.fontInfo.size;
            string layout = group.nameSet.layout;
            // Name sizes use the rectangles from InitializeNameSet, so that method must run first.
            FamilyNameFontSize = GetFitFontSize(FamilyName, FamilyNameRect, nameSize, layout);
            FirstNameFontSize = GetFitFontSize(FirstName, FirstNameRect, nameSize, layout);
            for (int i = 0; i < JOINT_NAME_COUNT; i++)
            {
                // Only slots that hold a joint name are fitted; the rest get 0.
                bool exists = i < JointFirstNameList.Count;
                _jointFamilyNameFontSizes[i] = exists ? GetFitFontSize(JointFamilyNameList[i], _jointFamilyNameRects[i], nameSize, layout) : 0;
                _jointFirstNameFontSizes[i] = exists ? GetFitFontSize(JointFirstNameList[i], _jointFirstNameRects[i], nameSize, layout) : 0;
            }
            // 連名の文字サイズは配列に直に書くので、すべての変更として知らせる
            Notify(string.Empty);
        }

        /// <summary>
        /// 文字が矩形に収まる文字サイズ(倍率込み)。収まるなら基準のサイズのまま
        /// </summary>
        private double GetFitFontSize(string text, Rect rect, double baseSize, string layout)
        {
            // The template size is rounded before scaling: 12.4 at ScaleX 2 gives 24.
            double fontSize = Math.Round(baseSize) * ScaleX;
            // Blank text or a non-positive size skips measuring and returns the scaled size as it
            // is.
            if (string.IsNullOrWhiteSpace(text) || fontSize <= 0)
            {
                return fontSize;
            }

            // Measured with the effective FontName at the scaled size.
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontName), fontSize, Brushes.Black, 1.0);
            double textWidth = formatted.WidthIncludingTrailingWhitespace;
            double textHeight = formatted.Height;
            if (layout == "vertical")
            {
                // 縦書きは1文字ずつ縦に積む
                textWidth = fontSize;
                // Height counts text elements, so a surrogate pair or combining sequence is one
                // character: two characters at size 24 give 24 wide and 48 high.
                textHeight = fontSize * new StringInfo(text).LengthInTextElements;
            }

            // rate never exceeds 1, so text is only shrunk: text 300 wide in a rect 200 wide gives
            // 2/3, and if its height also fits, 24 becomes 16.
            double rate = 1;
            if (textWidth > rect.Width && textWidth > 0)
            {
                rate = Math.Min(rate, rect.Width / textWidth);
            }
            if (textHeight > rect.Height && textHeight > 0)
            {
                rate = Math.Min(rate, rect.Height / textHeight);
            }
            // Both axes share one rate, so the text keeps its proportions.
            return fontSize * rate;
        }

        /// <summary>
        /// 利用者が動かした位置と文字サイズを、今のレイアウトの保存分から戻す(文字が変わっていない項目だけ)
        /// </summary>
        public void RestoreSenderEditItemInfo()
        {
            string layoutId;
            // The saved entry is keyed by the data root id when IsPAFunction holds, otherwise by
            // the name set's layout string.
            var templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
            if (templateDataManager != null && templateDataManager.IsPAFunction())
            {
                layoutId = templateDataManager.DataRoot?.id;
            }
            else
            {
                layoutId = _senderInfo.addressGroup.nameSet.layout;
            }

            // The first matching entry wins; a blank key never matches, so nothing is restored
            // then.
            var editInfo = _senderInfo.senderEditInfoList?.FirstOrDefault(info => info.dataRootID == layoutId && !string.IsNullOrWhiteSpace(layoutId));
            if (editInfo == null)
            {
                return;
            }

            // These go through the property setters and raise PropertyChanged; the joint slots
            // below are written straight into the arrays.
            Restore(editInfo.address1, Address1, r => Address1TextRect = r, s => Address1FontSize = s);
            Restore(editInfo.address2, Address2, r => Address2TextRect = r, s => Address2FontSize = s);
            Restore(editInfo.familyName, FamilyName, r => FamilyNameRect = r, s => FamilyNameFontSize = s);
            Restore(editInfo.firstName, FirstName, r => FirstNameRect = r, s => FirstNameFontSize = s);
            Restore(editInfo.phone, Phone, r => PhoneTextRect = r, s => PhoneFontSize = s);
            Restore(editInfo.email, Email, r => EmailTextRect = r, s => EmailFontSize = s);

            var jointFamilyNames = new[] { editInfo.jointFamilyName1, editInfo.jointFamilyName2, editInfo.jointFamilyName3, editInfo.jointFamilyName4, editInfo.jointFamilyName5 };
            var jointFirstNames = new[] { editInfo.jointFirstName1, editInfo.jointFirstName2, editInfo.jointFirstName3, editInfo.jointFirstName4, editInfo.jointFirstName5 };
            // Bounded by the current joint names, at most five, so saved entries for joint names
            // that are gone are ignored.
            for (int i = 0; i < JointFirstNameList.Count; i++)
            {
                // Copy of i so each lambda is bound to its own slot.
                int index = i;
                Restore(jointFamilyNames[i], JointFamilyNameList[i], r => _jointFamilyNameRects[index] = r, s => _jointFamilyNameFontSizes[index] = s);
                Restore(jointFirstNames[i], JointFirstNameList[i], r => _jointFirstNameRects[index] = r, s => _jointFirstNameFontSizes[index] = s);
            }
        }

        private static void Restore(TemplateSenderEditItemInfo saved, string content, Action<Rect> setRect, Action<double> setFontSize)
        {
            // Nothing changes when no entry was saved, the current text is blank, or it differs
            // from the saved text; a user's move survives only while the text stays the same.
            if (saved == null || string.IsNullOrWhiteSpace(content) || saved.content != content)
            {
                return;
            }
            setRect(new Rect(saved.left, saved.top, saved.width, saved.height));
            setFontSize(saved.fontSize);
        }
        #endregion

        #region 変更通知
        private void Notify(params string[] propertyNames)
        {
            // Raises one PropertyChanged per name, in the order given.
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// 矩形・文字サイズを書き、表示が描き直せるように知らせる
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The property name comes from CallerMemberName, so each setter raises its own name;
            // the value is written and notified even when it is unchanged.
            field = value;
            Notify(propertyName);
        }

        /// <summary>
        /// Raises notifications only; rectangles and sizes keep whatever the initialize and restore
        /// steps last wrote.
        /// </summary>
        public void NotifyPropertyChangedAddressProperty()
        {
            Notify(nameof(Address1), nameof(Address2), nameof(Phone), nameof(Email),
                nameof(Address1TextRect), nameof(Address2TextRect), nameof(PhoneTextRect), nameof(EmailTextRect),
                nameof(Address1FontSize), nameof(Address2FontSize), nameof(PhoneFontSize), nameof(EmailFontSize));
        }

        /// <summary>
        /// Covers the name texts, both joint lists, the frame and the sender's own name rectangles
        /// and sizes.
        /// </summary>
        public void NotifyPropertyChangedNameProperty()
        {
            Notify(nameof(FamilyName), nameof(FirstName), nameof(JointFamilyNameList), nameof(JointFirstNameList),
                nameof(NameRect), nameof(FamilyNameRect), nameof(FirstNameRect), nameof(FamilyNameFontSize), nameof(FirstNameFontSize));
        }

        public void NotifyPropertyChangedPostCodeProperty()
        {
            Notify(nameof(PostCode));
        }

        public void NotifyPropertyChangedFontNameProperty()
        {
            Notify(nameof(FontName));
        }

        public void NotifyPropertyChangedFontColorProperty()
        {
            Notify(nameof(FontColor));
        }
        #endregion
    }
}
