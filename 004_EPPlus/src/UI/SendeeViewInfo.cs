/*
 * Turns a template's sender block into values a WPF view can bind to: postcode digits, converted
 * address, company, department, title and name text, the template's rectangles, and fitted font
 * sizes. The text and rectangle properties read the wrapped TemplateSendee on every access. Name
 * rectangles and font sizes are computed only when InitializeNameSet and InitializeFontSize run,
 * and are then kept in fields. Both initializers measure text through GetTextSizes and
 * GetTextSize. They lower the font size one point at a time until the measured text, multiplied by
 * ScaleX and ScaleY, is strictly smaller than its area, so the scale factors should be set before
 * either initializer is called.
 */
using EPPlus.Data;
using EPPlus.Util;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static EPPlus.Util.StringUtil;

namespace EPPlus.UI
{
    /// <summary>
    /// 差出人情報の表示に必要な情報をまとめたクラス
    /// </summary>
    public class SendeeViewInfo
    {
        /// <summary>
        /// Template data that every getter reads. The constructor sets it and the CurLayout setter
        /// can replace it; computed font sizes and rectangles are not refreshed when it changes.
        /// </summary>
        private TemplateSendee _sendeeInfo;

        #region -- 郵便番号 --
        /// <summary>
        /// PostCode1 through PostCode7 each return the single character at position n-1 of
        /// postcodeGroup.postCode, or null when the code is missing or too short; for "1234567"
        /// PostCode3 is "3", and for "12" it is null.
        /// </summary>
        public string PostCode1
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    // The length check ensures index 0 exists before Substring reads one
                    // character; each later accessor raises the bound by one for its own index.
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 0)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(0, 1);
                    }
                }
                return null;
            }
        }

        public string PostCode2
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 1)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(1, 1);
                    }
                }
                return null;
            }
        }

        public string PostCode3
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 2)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(2, 1);
                    }
                }
                return null; ;
            }
        }

        public string PostCode4
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 3)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(3, 1);
                    }
                }
                return null;
            }
        }

        public string PostCode5
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 4)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(4, 1);
                    }
                }
                return null;
            }
        }
        public string PostCode6
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 5)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(5, 1);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Last of the seven positions, so characters after index 6 of a longer code are never
        /// exposed by these accessors.
        /// </summary>
        public string PostCode7
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 6)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(6, 1);
                    }
                }
                return null;
            }
        }
        #endregion -- 郵便番号 --



        #region -- 差出人領域の矩形情報 --

        /// <summary> 差出人の領域1 </summary>
        public Rect Address1Rect =>
            new Rect(_sendeeInfo.addressGroup.address1.relativeCoordinates[0],
                _sendeeInfo.addressGroup.address1.relativeCoordinates[1],
                _sendeeInfo.addressGroup.address1.size[0],
                _sendeeInfo.addressGroup.address1.size[1]);

        /// <summary> 差出人の領域2 </summary>
        public Rect Address2Rect =>
            new Rect(_sendeeInfo.addressGroup.address2.relativeCoordinates[0],
                _sendeeInfo.addressGroup.address2.relativeCoordinates[1],
                _sendeeInfo.addressGroup.address2.size[0],
                _sendeeInfo.addressGroup.address2.size[1]);

        /// <summary> 会社名領域 </summary>
        public Rect CompanyRect =>
            new Rect(_sendeeInfo.addressGroup.company.relativeCoordinates[0],
                _sendeeInfo.addressGroup.company.relativeCoordinates[1],
                _sendeeInfo.addressGroup.company.size[0],
                _sendeeInfo.addressGroup.company.size[1]);

        /// <summary> 部署名領域 </summary>
        public Rect DepartmentRect =>
            new Rect(_sendeeInfo.addressGroup.department.relativeCoordinates[0],
                _sendeeInfo.addressGroup.department.relativeCoordinates[1],
                _sendeeInfo.addressGroup.department.size[0],
                _sendeeInfo.addressGroup.department.size[1]);

        /// <summary> 役職名領域 </summary>
        public Rect TitleRect =>
            new Rect(_sendeeInfo.addressGroup.title.relativeCoordinates[0],
                _sendeeInfo.addressGroup.title.relativeCoordinates[1],
                _sendeeInfo.addressGroup.title.size[0],
                _sendeeInfo.addressGroup.title.size[1]);

        /// <summary> お名前(敬称も含む)領域 </summary>
        public Rect NameRect
        {
            // relativeCoordinates supplies x and y, and size supplies width and height, the same
            // mapping the address, company, department and title rectangles use.
            get
            {
                // 会社名・部署名・役職が入っている場合は該当する情報を返す
                if (!string.IsNullOrWhiteSpace(CompanyName) ||
                    !string.IsNullOrWhiteSpace(DepartmentName) ||
                    !string.IsNullOrWhiteSpace(PositionName))
                {
                    // When any of company, department or title has visible text, the name is
                    // placed in the nameSetCompany area; InitializeNameSet makes the same test, so
                    // the computed rectangles are relative to the area returned here.
                    return new Rect(_sendeeInfo.addressGroup.nameSetCompany.relativeCoordinates[0],
                        _sendeeInfo.addressGroup.nameSetCompany.relativeCoordinates[1],
                        _sendeeInfo.addressGroup.nameSetCompany.size[0],
                        _sendeeInfo.addressGroup.nameSetCompany.size[1]);
                }
                // 会社名・部署名・役職が入っている場合以外は以下情報を返す
                else
                {
                    // With no company, department or title text, the plain nameSet area is used.
                    return new Rect(_sendeeInfo.addressGroup.nameSet.relativeCoordinates[0],
                        _sendeeInfo.addressGroup.nameSet.relativeCoordinates[1],
                        _sendeeInfo.addressGroup.nameSet.size[0],
                        _sendeeInfo.addressGroup.nameSet.size[1]);
                }
            }
        }

        #endregion -- 矩形情報 --

        /// <summary> フォントの色 </summary>
        public Color FontColor =>
            _sendeeInfo?.addressGroup?.company?.fontInfo?.Color == null ?
                Colors.Black : _sendeeInfo.addressGroup.company.fontInfo.Color;

        /// <summary> 郵便番号のフォントサイズ </summary>
        public double PostcodeFontSize =>
            _sendeeInfo.postcodeGroup.postcodes[0].fontInfo.size * ScaleX;

        /// <summary> 差出人1の住所 </summary>
        public string Address1
        {
            get
            {
                // The converted string is rebuilt on every read from the field's content and its
                // own convertFullWidth and convertChineseNumeral flags, so a template swapped in
                // through CurLayout shows up at once.
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.address1?.content, _sendeeInfo.addressGroup.address1.convertFullWidth, _sendeeInfo.addressGroup.address1.convertChineseNumeral);
            }
        }

        /// <summary> 差出人2の住所 </summary>
        public string Address2
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.address2?.content, _sendeeInfo.addressGroup.address2.convertFullWidth, _sendeeInfo.addressGroup.address2.convertChineseNumeral);
            }
        }

        /// <summary> 会社名 </summary>
        public string CompanyName
        {
            get
            {
                // Besides display, a non-blank company name switches NameRect and
                // InitializeNameSet to the nameSetCompany area.
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.company?.content, _sendeeInfo.addressGroup.company.convertFullWidth, _sendeeInfo.addressGroup.company.convertChineseNumeral);
            }

        }

        /// <summary> 部署名 </summary>
        public string DepartmentName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.department?.content, _sendeeInfo.addressGroup.department.convertFullWidth, _sendeeInfo.addressGroup.department.convertChineseNumeral);
            }

        }

        /// <summary> 役職名 </summary>
        public string PositionName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.title?.content, _sendeeInfo.addressGroup.title.convertFullWidth, _sendeeInfo.addressGroup.title.convertChineseNumeral);
            }

        }

        /// <summary> 差出人の姓 </summary>
        public string FamilyName
        {
            get
            {
                // Family and first name have no conversion flags of their own and use the nameSet
                // flags, so both parts are always converted the same way.
                return FontUtil.ConvertString(_sendeeInfo?.familyName, _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
            }

        }

        /// <summary> 差出人の名 </summary>
        public string FirstName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.firstName, _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
            }
        }

        /// <summary> 差出人の敬称 </summary>
        public string Honorific
        {
            get
            {
                // Gives "" instead of null when no honorific is set or when both name parts are
                // blank, so an honorific never appears without a name; the value is unconverted
                // here, and InitializeNameSet applies the nameSet conversion itself.
                if ((_sendeeInfo.honorific == null) || (string.IsNullOrWhiteSpace(FamilyName) && string.IsNullOrWhiteSpace(FirstName)))
                {
                    return "";
                }
                return _sendeeInfo.honorific;
            }
        }

        /// <summary> 差出人の現在のレイアウト </summary>
        public TemplateSendee CurLayout
        {
            // Hands out the wrapped instance itself, so changes made through it affect every
            // getter of this object.
            get { return _sendeeInfo; }
            // Replacing the template does not recompute font sizes or rectangles;
            // InitializeFontSize and InitializeNameSet must be called again.
            set { _sendeeInfo = value; }
        }

        /// <summary>
        /// Factor applied to every measured width and to the postcode and sender font sizes; while
        /// it stays at its default of 0, every scaled width is 0 and the width test in the fitting
        /// loops never forces a shrink.
        /// </summary>
        private double _scaleX;
        /// <summary> 横倍率で乗じる値 </summary>
        public double ScaleX { get => _scaleX; set => _scaleX = value; }

        /// <summary>
        /// Factor applied to measured heights in name and address fitting, paired with ScaleX.
        /// </summary>
        private double _scaleY;
        /// <summary> 縦倍率で乗じる値 </summary>
        public double ScaleY { get => _scaleY; set => _scaleY = value; }

        /// <summary> 差出人の文字サイズ </summary>
        public double SendeeFontSize { get; set; }

        /// <summary>
        /// For example, SendeeFontSize 12 with ScaleX 1.5 gives 18.
        /// </summary>
        public double ScaledSendeeFontSize { get => SendeeFontSize * ScaleX; }

        /// <summary>
        /// Written by InitializeNameSet; coordinates are relative to the name area chosen by the
        /// company test, not to the whole sheet.
        /// </summary>
        private Rect _familyNameRect;
        /// <summary> 姓の矩形 </summary>
        public Rect FamilyNameRect { get => _familyNameRect; set => _familyNameRect = value; }

        private Rect _firstNameRect;
        /// <summary> 名の矩形 </summary>
        public Rect FirstNameRect { get => _firstNameRect; set => _firstNameRect = value; }
        /// <summary>
        /// One rectangle per joint name, in the same order as HonorificList; it is only replaced
        /// when at least one joint name exists.
        /// </summary>
        public List<Rect> HonorificRectList { get; set; }

        /// <summary>
        /// Backing field for the sender's own honorific rectangle, set together with the family and
        /// first name rectangles.
        /// </summary>
        private Rect _honorific;
        /// <summary> 敬称の矩形 </summary>
        public Rect HonorificRect { get => _honorific; set => _honorific = value; }

        /// <summary>
        /// Null until InitializeNameSet runs; afterwards it holds the converted joint first names
        /// whose entry was not blank in both parts, and index i lines up with JointFamilyNameList
        /// and HonorificList.
        /// </summary>
        private List<string> _jointFirstNameList;
        /// <summary> 連名の名リスト(自分を除く) </summary>
        public List<string> JointFirstNameList { get => _jointFirstNameList; }

        private List<string> _jointFamilyNameList;
        /// <summary> 連名の姓リスト(自分を除く) </summary>
        public List<string> JointFamilyNameList { get => _jointFamilyNameList; }

        private List<string> _honorificList;
        /// <summary> 連名の敬称リスト(自分を除く) </summary>
        public List<string> HonorificList { get => _honorificList; }

        /// <summary>
        /// Filled by InitializeNameSet with one rectangle per joint name; the index matches
        /// JointFirstNameList.
        /// </summary>
        public List<Rect> JointFirstNameRectList { get; set; }

        public List<Rect> JointFamilyNameRectList { get; set; }

        /// <summary>
        /// The font used for all text measurement and for the text elements built by
        /// CreateBaseTextBlock, so address and company text are also measured with the name font.
        /// </summary>
        public string FontName
        {
            get
            {
                // A missing or whitespace font name falls back to
                // FontUtil.DefaultFontFamilyNameForEditItem.
                if (string.IsNullOrWhiteSpace(_sendeeInfo?.addressGroup?.nameSet?.fontInfo?.fontName))
                {
                    return FontUtil.DefaultFontFamilyNameForEditItem;
                }
                else
                {
                    return _sendeeInfo.addressGroup.nameSet.fontInfo.fontName;
                }
            }
        }

        /// <summary>
        /// These five sizes hold the results of InitializeFontSize; the setters let callers
        /// override them afterwards.
        /// </summary>
        private double _address1FontSize;
        public double Address1FontSize { get => _address1FontSize; set => _address1FontSize = value; }
        private double _address2FontSize;
        public double Address2FontSize { get => _address2FontSize; set => _address2FontSize = value; }
        private double _companyFontSize;
        public double CompanyFontSize { get => _companyFontSize; set => _companyFontSize = value; }
        private double _departmentFontSize;
        public double DepartmentFontSize { get => _departmentFontSize; set => _departmentFontSize = value; }
        private double _titleFontSize;
        public double TitleFontSize { get => _titleFontSize; set => _titleFontSize = value; }

        /// <summary>
        /// Returns the entry that measures longest along the layout: the summed glyph widths for
        /// "horizontal", the summed glyph heights for any other value.
        /// </summary>
        public string GetLongestString(List<string> name, double fontSize, string layout)
        {
            // An empty list returns "" immediately.
            if (!name.Any())
            {
                return "";
            }
            List<string> names = new List<string>();
            string text = "";
            // Because text is still "" while this loop runs, the length test passes for every
            // entry, so the loop only drops null, empty or whitespace names.
            foreach (var nameText in name)
            {
                if (text.Length <= nameText.Length && !string.IsNullOrWhiteSpace(nameText))
                {
                    names.Add(nameText);
                }
            }

            double length = 0;

            foreach (var n in names)
            {
                double width = 0;
                double height = 0;
                // Blank names were filtered above, so a null result only arises from text the
                // helper itself treats as blank.
                var sizeList = GetTextSizes(n, fontSize);
                if (sizeList != null)
                {
                    foreach (var size in sizeList)
                    {
                        if (layout == "horizontal")
                        {
                            width += size.Width;
                        }
                        else
                        {
                            height += size.Height;
                        }
                    }
                }

                if (layout == "horizontal")
                {
                    // Because the test is <=, ties go to the later entry and the first candidate
                    // always replaces the starting 0; widths 30, 40 and 40 select the third name.
                    if (length <= width)
                    {
                        length = width;
                        text = n;

                    }
                }
                else
                {
                    if (length <= height)
                    {
                        length = height;
                        text = n;
                    }
                }
            }

            // Stays "" when every entry was blank.
            return text;
        }

        /// <summary>
        /// Builds the sender's own name rectangles and the joint-name rectangles. It gathers the
        /// names, picks the longest family name, first name and honorific, shrinks the font until
        /// their combination fits one person's slot, and centres the parts in that slot. In
        /// vertical layout each person is a column; otherwise each person is a row.
        /// </summary>
        public void InitializeNameSet()
        {
            // Starts at the rounded template size; it is replaced by the fitted size or minSize
            // further down.
            SendeeFontSize = Math.Round(_sendeeInfo.addressGroup.nameSet.fontInfo.size);
            List<string> names = new List<string>();
            List<string> firstNames = new List<string>();
            List<string> honorifics = new List<string>();
            List<string> jointNames = new List<string>();
            List<string> jointFirstNames = new List<string>();
            List<string> jointHonorifics = new List<string>();
            var fontSize = Math.Round(_sendeeInfo.addressGroup.nameSet.fontInfo.size);
            // The sender's own name is included only if at least one part has text, and it is
            // always the first entry in names, firstNames and honorifics.
            if (!(string.IsNullOrWhiteSpace(FamilyName) && string.IsNullOrWhiteSpace(FirstName)))
            {
                names.Add(FamilyName);
                firstNames.Add(FirstName);
                // The honorific gets the same nameSet conversion as the names so that it is
                // measured in its displayed form.
                var honor = FontUtil.ConvertString(Honorific, _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
                honorifics.Add(honor);
            }

            if (_sendeeInfo.jointNames != null)
            {
                // jointNames drives the loop, and jointFamilyNames and jointHonorifics are read at
                // the same index, so those lists need at least as many entries.
                for (int i = 0; i < _sendeeInfo.jointNames.Count; i++)
                {
                    string jointFamilyName = FontUtil.ConvertString(_sendeeInfo.jointFamilyNames[i], _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
                    string jointFirstName = FontUtil.ConvertString(_sendeeInfo.jointNames[i], _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
                    string jointHonor = FontUtil.ConvertString(_sendeeInfo.jointHonorifics[i], _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
                    // An entry whose family and first name are both blank is skipped even when it
                    // has an honorific.
                    if (!(string.IsNullOrWhiteSpace(jointFamilyName) && string.IsNullOrWhiteSpace(jointFirstName)))
                    {
                        names.Add(jointFamilyName);
                        firstNames.Add(jointFirstName);
                        honorifics.Add(jointHonor);
                        jointNames.Add(jointFamilyName);
                        jointFirstNames.Add(jointFirstName);
                        jointHonorifics.Add(jointHonor);
                    }
                }
            }
            // The joint lists exclude the sender's own name and replace any lists from a previous
            // call.
            _jointFamilyNameList = jointNames;
            _jointFirstNameList = jointFirstNames;
            _honorificList = jointHonorifics;
            // Candidate font size for fitting; it starts at the rounded template size and goes
            // down by one per failed fit.
            double _scaledMinVeriticalHeight = Math.Round(_sendeeInfo.addressGroup.nameSet.fontInfo.size);

            // Each longest part may come from a different person; fitting them together sizes
            // every slot for the largest case of each part.
            string longestName = GetLongestString(names, fontSize, _sendeeInfo.addressGroup.nameSet.layout);
            string longestFirstname = GetLongestString(firstNames, fontSize, _sendeeInfo.addressGroup.nameSet.layout);
            string longestHonorific = GetLongestString(honorifics, fontSize, _sendeeInfo.addressGroup.nameSet.layout);


            var nameSizes = GetTextSizes(longestName, _scaledMinVeriticalHeight);
            var firstNameSizes = GetTextSizes(longestFirstname, _scaledMinVeriticalHeight);
            var honorificSize = GetTextSizes(longestHonorific, _scaledMinVeriticalHeight);
            // Only the exact value "vertical" selects column layout; any other value takes the row
            // branch below.
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                double areaWidth = _sendeeInfo.addressGroup.nameSet.size[0];
                double areaHeight = _sendeeInfo.addressGroup.nameSet.size[1];
                // Same test as NameRect, so the area used here is the one whose rectangle the view
                // shows.
                if (!string.IsNullOrWhiteSpace(CompanyName) ||
                    !string.IsNullOrWhiteSpace(DepartmentName) ||
                    !string.IsNullOrWhiteSpace(PositionName))
                {
                    areaWidth = _sendeeInfo.addressGroup.nameSetCompany.size[0];
                    areaHeight = _sendeeInfo.addressGroup.nameSetCompany.size[1];
                }
                if (firstNames.Count > 0)
                {
                    // The width is split evenly between people; for example, 120 across 3 people
                    // gives 40 per column.
                    areaWidth = areaWidth / firstNames.Count;
                }
                double width = 0;
                double fnameHeight = 0;
                double lnameHeight = 0;
                double honorificHeight = 0;
                double totalHeight = 0;
                double totalWidth = 0;
                double top;
                double margin = 0;
                if (!string.IsNullOrWhiteSpace(longestName) && nameSizes != null)
                {
                    // The column width is the first glyph's width of the longest family name; the
                    // first name and then the honorific supply it only when the earlier parts are
                    // blank.
                    width = nameSizes[0].Width * ScaleX;
                    foreach (var size in nameSizes)
                    {
                        fnameHeight += size.Height;
                    }
                    fnameHeight *= ScaleY;

                }
                if (!string.IsNullOrWhiteSpace(longestFirstname) && firstNameSizes != null)
                {
                    if (width == 0)
                    {
                        width = firstNameSizes[0].Width * ScaleX;
                    }
                    foreach (var size in firstNameSizes)
                    {
                        lnameHeight += size.Height;
                    }
                    lnameHeight *= ScaleY;
                }

                if (!string.IsNullOrWhiteSpace(longestHonorific) && honorificSize != null)
                {

                    if (width == 0)
                    {
                        width = honorificSize[0].Width * ScaleX;
                    }
                    foreach (var size in honorificSize)
                    {
                        honorificHeight += size.Height;
                    }
                    honorificHeight *= ScaleY;
                }

                // In a column, the family name, first name and honorific stack vertically, so
                // their heights add up.
                totalHeight = fnameHeight + lnameHeight + honorificHeight;
                totalWidth = width;
                _scaledMinVeriticalHeight = Math.Round(_sendeeInfo.addressGroup.nameSet.fontInfo.size);
                // Lowers the size by one and re-measures the concatenated longest parts until the
                // stack is strictly shorter than the area and its first glyph strictly narrower
                // than the column; for example, a 110-unit stack at 12 in a 100-unit area leads to
                // a try at 11.
                while (areaHeight <= totalHeight || areaWidth <= totalWidth)
                {
                    totalHeight = 0;
                    _scaledMinVeriticalHeight--;
                    var sizes = GetTextSizes(longestName + longestFirstname + longestHonorific, _scaledMinVeriticalHeight);
                    foreach (var size in sizes)
                    {
                        totalHeight += size.Height;
                    }
                    if (sizes != null)
                    {
                        totalHeight *= ScaleY;
                        totalWidth = sizes[0].Width * ScaleX;
                    }
                }
                // Each part is measured again at the final size so that the rectangles match the
                // fitted font.
                nameSizes = GetTextSizes(longestName, _scaledMinVeriticalHeight);
                firstNameSizes = GetTextSizes(longestFirstname, _scaledMinVeriticalHeight);
                honorificSize = GetTextSizes(longestHonorific, _scaledMinVeriticalHeight);

                width = 0;
                fnameHeight = 0;
                if (!string.IsNullOrWhiteSpace(longestName) && nameSizes != null)
                {
                    width = nameSizes[0].Width * ScaleX;
                    foreach (var size in nameSizes)
                    {
                        fnameHeight += size.Height;
                    }
                    fnameHeight *= ScaleY;
                }
                lnameHeight = 0;
                if (!string.IsNullOrWhiteSpace(longestFirstname) && firstNameSizes != null)
                {
                    if (width == 0)
                    {
                        width = firstNameSizes[0].Width * ScaleX;
                    }
                    foreach (var size in firstNameSizes)
                    {
                        lnameHeight += size.Height;
                    }
                    lnameHeight *= ScaleY;
                }

                honorificHeight = 0;
                if (!string.IsNullOrWhiteSpace(longestHonorific) && honorificSize != null)
                {
                    if (width == 0)
                    {
                        width = honorificSize[0].Width * ScaleX;
                    }
                    foreach (var size in honorificSize)
                    {
                        honorificHeight += size.Height;
                    }
                    honorificHeight *= ScaleY;
                }
                // SendeeFontSize still holds the rounded template size set at the start, so
                // minSize is used only when that starting size is below it; otherwise the fitted
                // size is stored.
                if (SendeeFontSize < _sendeeInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    this.SendeeFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    this.SendeeFontSize = _scaledMinVeriticalHeight;
                }
                // The honorific's height is reserved at the bottom, so the centring below covers
                // only the two name parts.
                areaHeight -= honorificHeight;

                // firstname(名)が始まるTop座標決定
                top = 0;
                // For example, area 100, honorific 10, family name 30 and first name 20: the
                // remaining 90 gives top 20, the first name starts at 50 and the honorific at 70;
                // when the names fill the area, top stays 0.
                if (areaHeight - fnameHeight - lnameHeight > 0)
                {
                    top = (areaHeight - fnameHeight - lnameHeight) / 2;
                }
                // firstname(名)が始まるTop座標決定
                // familyname(姓)が始まるTop座標決定
                double lnameTop = top + fnameHeight;
                // familyname(姓)が始まるTop座標決定
                // honorific(敬称)が始まるTop座標決定
                double honorificTop = lnameTop + lnameHeight;
                // honorific(敬称)が始まるTop座標決定
                // 横方向の座標を、差出人の数によって変更する
                margin = (areaWidth - width) / 2;
                // 横方向の座標を、差出人の数によって変更する

                if (this.JointFirstNameList != null)
                {
                    // 矩形情報(n番目の人)
                    _familyNameRect = new Rect(areaWidth * this.JointFirstNameList.Count + margin, top, width, fnameHeight);
                    // The sender's own column has index JointFirstNameList.Count, the rightmost
                    // one; with 2 joint names, column width 40 and margin 5 it starts at x 85.
                    _firstNameRect = new Rect(areaWidth * this.JointFirstNameList.Count + margin, lnameTop, width, lnameHeight);
                    _honorific = new Rect(areaWidth * this.JointFirstNameList.Count + margin, honorificTop, width, honorificHeight);
                    // 矩形情報(n番目の人)

                    // 矩形情報(それ以外の人)
                    if (this.JointFirstNameList.Count > 0)
                    {
                        // Joint name i (counting from 1) goes to column Count - i, so the first
                        // joint name sits just left of the sender and the last one in column 0;
                        // with 2 joint names, column width 40 and margin 5 they start at x 45 and
                        // x 5.
                        var jointFirstNameRects = new List<Rect>();
                        var jointLastNameRects = new List<Rect>();
                        var jointHonorificRects = new List<Rect>();
                        for (int i = 1; i <= this.JointFirstNameList.Count; i++)
                        {
                            // n番目の次→n - 1番目
                            jointFirstNameRects.Add(new Rect(areaWidth * (this.JointFirstNameList.Count - i) + margin, top, width, fnameHeight));
                            jointLastNameRects.Add(new Rect(areaWidth * (this.JointFirstNameList.Count - i) + margin, lnameTop, width, lnameHeight));
                            jointHonorificRects.Add(new Rect(areaWidth * (this.JointFirstNameList.Count - i) + margin, honorificTop, width, honorificHeight));
                        }
                        // Rectangles built at top with the family name height go to
                        // JointFamilyNameRectList, and those at lnameTop go to
                        // JointFirstNameRectList.
                        this.JointFamilyNameRectList = jointFirstNameRects;
                        this.JointFirstNameRectList = jointLastNameRects;
                        this.HonorificRectList = jointHonorificRects;
                    }
                    // 矩形情報(それ以外の人)
                }
                else
                {
                    // Without joint lists the single column starts at the centring margin.
                    _familyNameRect = new Rect(margin, top, width, fnameHeight);
                    _firstNameRect = new Rect(margin, lnameTop, width, lnameHeight);
                    _honorific = new Rect(margin, honorificTop, width, honorificHeight);
                }
            }
            else
            {
                // Row layout: each person gets a horizontal line in the name area.
                double areaWidth = _sendeeInfo.addressGroup.nameSet.size[0];
                double areaHeight = _sendeeInfo.addressGroup.nameSet.size[1];
                if (!string.IsNullOrWhiteSpace(CompanyName) ||
                    !string.IsNullOrWhiteSpace(DepartmentName) ||
                    !string.IsNullOrWhiteSpace(PositionName))
                {
                    areaWidth = _sendeeInfo.addressGroup.nameSetCompany.size[0];
                    areaHeight = _sendeeInfo.addressGroup.nameSetCompany.size[1];
                }
                if (firstNames.Count > 0)
                {
                    // The height is split evenly between people; for example, 90 across 3 people
                    // gives 30 per row.
                    areaHeight = areaHeight / firstNames.Count;
                }
                double height = 0;
                double fnameWidth = 0;
                double lnameWidth = 0;
                double honorificWidth = 0;
                double totalHeight = 0;
                double totalWidth = 0;
                double top = 0;
                double margin = 0;
                if (!string.IsNullOrWhiteSpace(longestName) && nameSizes != null)
                {
                    // The row height is the first glyph's height of the longest family name, with
                    // the first name and then the honorific as fallbacks.
                    height = nameSizes[0].Height * ScaleY;
                    foreach (var size in nameSizes)
                    {
                        fnameWidth += size.Width;
                    }
                    fnameWidth *= ScaleX;
                }
                if (!string.IsNullOrWhiteSpace(longestFirstname) && firstNameSizes != null)
                {
                    if (height == 0)
                    {
                        height = firstNameSizes[0].Height * ScaleY;
                    }
                    foreach (var size in firstNameSizes)
                    {
                        lnameWidth += size.Width;
                    }
                    lnameWidth *= ScaleX;
                }

                if (!string.IsNullOrWhiteSpace(longestHonorific) && honorificSize != null)
                {

                    if (height == 0)
                    {
                        height = honorificSize[0].Height * ScaleY;
                    }
                    foreach (var size in honorificSize)
                    {
                        honorificWidth += size.Width;
                    }
                    honorificWidth *= ScaleX;
                }
                totalHeight = height;
                // On one line the three parts sit side by side, so their widths add up.
                totalWidth = fnameWidth + lnameWidth + honorificWidth;

                _scaledMinVeriticalHeight = Math.Round(_sendeeInfo.addressGroup.nameSet.fontInfo.size);

                // Same shrinking as in the column branch, but on summed widths and the first
                // glyph's height.
                while (areaWidth <= totalWidth || areaHeight <= totalHeight)
                {
                    totalWidth = 0;
                    _scaledMinVeriticalHeight--;
                    var sizes = GetTextSizes(longestName + longestFirstname + longestHonorific, _scaledMinVeriticalHeight);
                    foreach (var size in sizes)
                    {
                        totalWidth += size.Width;
                    }
                    if (sizes != null)
                    {
                        totalHeight = sizes[0].Height * ScaleY;
                        totalWidth *= ScaleX;
                    }
                }
                // Each part is measured again at the fitted size before the rectangles are built.
                nameSizes = GetTextSizes(longestName, _scaledMinVeriticalHeight);
                firstNameSizes = GetTextSizes(longestFirstname, _scaledMinVeriticalHeight);
                honorificSize = GetTextSizes(longestHonorific, _scaledMinVeriticalHeight);

                height = 0;
                fnameWidth = 0;
                if (!string.IsNullOrWhiteSpace(longestName) && nameSizes != null)
                {
                    height = nameSizes[0].Height * ScaleY;
                    foreach (var size in nameSizes)
                    {
                        fnameWidth += size.Width;
                    }
                    fnameWidth *= ScaleX;
                }
                lnameWidth = 0;
                if (!string.IsNullOrWhiteSpace(longestFirstname) && firstNameSizes != null)
                {
                    if (height == 0)
                    {
                        height = firstNameSizes[0].Height * ScaleY;
                    }
                    foreach (var size in firstNameSizes)
                    {
                        lnameWidth += size.Width;
                    }
                    lnameWidth *= ScaleX;
                }

                honorificWidth = 0;
                if (!string.IsNullOrWhiteSpace(longestHonorific) && honorificSize != null)
                {
                    if (height == 0)
                    {
                        height = honorificSize[0].Height * ScaleY;
                    }
                    foreach (var size in honorificSize)
                    {
                        honorificWidth += size.Width;
                    }
                    honorificWidth *= ScaleX;
                }
                // As in the column branch, the minimum applies only when the starting template
                // size is below minSize.
                if (SendeeFontSize < _sendeeInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    this.SendeeFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    this.SendeeFontSize = _scaledMinVeriticalHeight;
                }
                // The honorific's width is reserved at the right; for example, area 200 and
                // honorific 20 leave 180, so a 60-wide family name and a 40-wide first name give
                // lefts of 40 and 100, and the honorific starts at 140.
                areaWidth -= honorificWidth;

                // firstname(名)が始まるLeft座標決定
                double fnameLeft = 0;
                if (areaWidth - fnameWidth - lnameWidth > 0)
                {
                    fnameLeft = (areaWidth - fnameWidth - lnameWidth) / 2;
                }
                // firstname(名)が始まるLeft座標決定
                // familyname(姓)が始まるLeft座標決定
                double lnameLeft = fnameLeft + fnameWidth;
                // familyname(姓)が始まるLeft座標決定
                // honorific(敬称)が始まるLeft座標決定
                double honorificLeft = lnameLeft + lnameWidth;
                // honorific(敬称)が始まるLeft座標決定

                // 縦方向の座標を、差出人の数によって変更する
                top = (areaHeight - height) / 2;
                // 縦方向の座標を、差出人の数によって変更する
                if (this.JointFirstNameList != null)
                {
                    // The fitting loop left the line height below the row height, so top centres
                    // the line inside the sender's own row, which is row 0.
                    _familyNameRect = new Rect(fnameLeft, top, fnameWidth, height);
                    _firstNameRect = new Rect(lnameLeft, top, lnameWidth, height);
                    _honorific = new Rect(honorificLeft, top, honorificWidth, height);
                    if (this.JointFirstNameList.Count > 0)
                    {
                        var jointFamilyNameRects = new List<Rect>();
                        var jointLastNameRects = new List<Rect>();
                        var jointHonorificRects = new List<Rect>();
                        // cnt is 1 when the sender's own name was included and 0 otherwise, so
                        // joint name i goes to row i + cnt; with the sender present, row height 30
                        // and top 5, the joint names start at y 35 and 65.
                        int cnt = firstNames.Count - this.JointFirstNameList.Count;
                        for (int i = 0; i < this.JointFirstNameList.Count; i++)
                        {
                            // n番目の次→n - 1番目
                            jointFamilyNameRects.Add(new Rect(fnameLeft, areaHeight * (i + cnt) + top, fnameWidth, height));
                            jointLastNameRects.Add(new Rect(lnameLeft, areaHeight * (i + cnt) + top, lnameWidth, height));
                            jointHonorificRects.Add(new Rect(honorificLeft, areaHeight * (i + cnt) + top, honorificWidth, height));
                        }
                        // The lists are assigned in the same order as JointFamilyNameList,
                        // JointFirstNameList and HonorificList.
                        this.JointFamilyNameRectList = jointFamilyNameRects;
                        this.JointFirstNameRectList = jointLastNameRects;
                        this.HonorificRectList = jointHonorificRects;
                    }
                }
                else
                {
                    // Without joint lists only the sender's own line is placed, centred in the
                    // row.
                    _familyNameRect = new Rect(fnameLeft, top, fnameWidth, height);
                    _firstNameRect = new Rect(lnameLeft, top, lnameWidth, height);
                    _honorific = new Rect(honorificLeft, top, honorificWidth, height);
                }
            }
        }

        /// <summary>
        /// Shrinks fontsize one point at a time until the scaled text is strictly smaller than
        /// sizeList[0] in width and sizeList[1] in height, then returns it. Blank text measures as
        /// null, so width and height stay 0 and, with positive limits, the size comes back
        /// unchanged.
        /// </summary>
        public double GetFontSize(string layout, string text, double fontsize, List<int> sizeList)
        {
            double height = 0;
            double width = 0;


            // Only "vertical" sums glyph heights and takes the first glyph's width; any other
            // layout sums widths and takes the first glyph's height.
            if (layout == "vertical")
            {
                var sizes = GetTextSizes(text, fontsize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        height += size.Height;
                    }
                    height *= ScaleY;
                    width = sizes[0].Width * ScaleX;
                }
                // For example, limits of 100 by 30 with a measured width of 120 at 14 lead to
                // tries at 13, 12 and so on, until both measurements are below their limits.
                while (sizeList[0] <= width || sizeList[1] <= height)
                {
                    height = 0;
                    fontsize--;
                    sizes = GetTextSizes(text, fontsize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            height += size.Height;
                        }
                        height *= ScaleY;
                        width = sizes[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var sizes = GetTextSizes(text, fontsize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        width += size.Width;
                    }
                    height = sizes[0].Height * ScaleY;
                    width *= ScaleX;
                }


                while (sizeList[0] <= width || sizeList[1] <= height)
                {
                    width = 0;
                    fontsize--;
                    sizes = GetTextSizes(text, fontsize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            width += size.Width;
                        }
                        height = sizes[0].Height * ScaleY;
                        width *= ScaleX;
                    }
                }
            }
            // Returns the last size tried, which is the first one that fit.
            return fontsize;
        }

        /// <summary>
        /// Fits address1 and address2 inline with the same shrinking used by GetFontSize, and fits
        /// company, department and title through GetFontSize. It then scales all five sizes by
        /// ScaleX and truncates them, and it gives both address lines one shared size.
        /// </summary>
        public void InitializeFontSize()
        {
            // Starting points are the rounded template sizes; the fitting below only lowers them.
            _address1FontSize = Math.Round(_sendeeInfo.addressGroup.address1.fontInfo.size);
            _address2FontSize = Math.Round(_sendeeInfo.addressGroup.address2.fontInfo.size);
            _companyFontSize = Math.Round(_sendeeInfo.addressGroup.company.fontInfo.size);
            _departmentFontSize = Math.Round(_sendeeInfo.addressGroup.department.fontInfo.size);
            _titleFontSize = Math.Round(_sendeeInfo.addressGroup.title.fontInfo.size);

            double height1 = 0;
            double width1 = 0;
            double height2 = 0;
            double width2 = 0;
            // address1.layout chooses which axis is summed, while GetTextSizes decides how each
            // character is measured from nameSet.layout.
            if (_sendeeInfo.addressGroup.address1.layout == "vertical")
            {
                var sizes = GetTextSizes(Address1, Address1FontSize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        height1 += size.Height;
                    }
                    height1 *= ScaleY;
                    width1 = sizes[0].Width * ScaleX;
                }
                // The limits are address1.size, width first and height second, compared against
                // scaled measurements.
                while (_sendeeInfo.addressGroup.address1.size[0] <= width1 || _sendeeInfo.addressGroup.address1.size[1] <= height1)
                {
                    height1 = 0;
                    // The size goes down one point per failed fit and is written to the backing
                    // field that the next measurement reads through the property.
                    _address1FontSize = this.Address1FontSize - 1;
                    sizes = GetTextSizes(Address1, Address1FontSize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            height1 += size.Height;
                        }
                        height1 *= ScaleY;
                        width1 = sizes[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var sizes = GetTextSizes(Address1, Address1FontSize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        width1 += size.Width;
                    }
                    height1 = sizes[0].Height * ScaleY;
                    width1 *= ScaleX;
                }


                while (_sendeeInfo.addressGroup.address1.size[0] <= width1 || _sendeeInfo.addressGroup.address1.size[1] <= height1)
                {
                    width1 = 0;
                    _address1FontSize = this.Address1FontSize - 1;
                    sizes = GetTextSizes(Address1, Address1FontSize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            width1 += size.Width;
                        }
                        height1 = sizes[0].Height * ScaleY;
                        width1 *= ScaleX;
                    }
                }
            }

            // address2 is fitted the same way against its own layout and size.
            if (_sendeeInfo.addressGroup.address2.layout == "vertical")
            {
                var sizes = GetTextSizes(Address2, Address2FontSize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        height2 += size.Height;
                    }
                    height2 *= ScaleY;
                    width2 = sizes[0].Width * ScaleX;
                }
                while (_sendeeInfo.addressGroup.address2.size[0] <= width2 || _sendeeInfo.addressGroup.address2.size[1] <= height2)
                {
                    height2 = 0;
                    _address2FontSize = this.Address2FontSize - 1;
                    sizes = GetTextSizes(Address2, Address2FontSize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            height2 += size.Height;
                        }
                        height2 *= ScaleY;
                        width2 = sizes[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var sizes = GetTextSizes(Address2, Address2FontSize);
                if (sizes != null)
                {
                    foreach (var size in sizes)
                    {
                        width2 += size.Width;
                    }
                    height2 = sizes[0].Height * ScaleY;
                    width2 *= ScaleX;
                }


                while (_sendeeInfo.addressGroup.address2.size[0] <= width2 || _sendeeInfo.addressGroup.address2.size[1] <= height2)
                {
                    width2 = 0;
                    _address2FontSize = this.Address2FontSize - 1;
                    sizes = GetTextSizes(Address2, Address2FontSize);
                    if (sizes != null)
                    {
                        foreach (var size in sizes)
                        {
                            width2 += size.Width;
                        }
                        height2 = sizes[0].Height * ScaleY;
                        width2 *= ScaleX;
                    }
                }
            }

            // Company, department and title are fitted against their own layout and size, using
            // the converted display text.
            _companyFontSize = GetFontSize(_sendeeInfo.addressGroup.company.layout, CompanyName, CompanyFontSize, _sendeeInfo.addressGroup.company.size);
            _departmentFontSize = GetFontSize(_sendeeInfo.addressGroup.department.layout, DepartmentName, DepartmentFontSize, _sendeeInfo.addressGroup.department.size);
            _titleFontSize = GetFontSize(_sendeeInfo.addressGroup.title.layout, PositionName, TitleFontSize, _sendeeInfo.addressGroup.title.size);
            // Both address lines end up with the smaller fitted size, scaled and truncated: fitted
            // sizes 12 and 10 with ScaleX 1.5 give 15 for both.
            if (Address1FontSize > Address2FontSize)
            {
                _address1FontSize = Math.Truncate(Address2FontSize * ScaleX);
                _address2FontSize = Address1FontSize;
                _companyFontSize = Math.Truncate(CompanyFontSize * ScaleX);
                _departmentFontSize = Math.Truncate(DepartmentFontSize * ScaleX);
                _titleFontSize = Math.Truncate(TitleFontSize * ScaleX);
            }
            else
            {
                // Here address1 is the smaller or equal one: 9 and 11 with ScaleX 1.5 give
                // Math.Truncate(13.5) = 13 for both lines.
                _address1FontSize = Math.Truncate(Address1FontSize * ScaleX);
                _address2FontSize = Address1FontSize;
                // Company, department and title are scaled by ScaleX and truncated toward zero,
                // like the address sizes.
                _companyFontSize = Math.Truncate(CompanyFontSize * ScaleX);
                _departmentFontSize = Math.Truncate(DepartmentFontSize * ScaleX);
                _titleFontSize = Math.Truncate(TitleFontSize * ScaleX);
            }
        }

        /// <summary>
        /// Returns one size per unit of text as counted by StringUtil.GetLength and cut by
        /// StringUtil.Substring. Null, empty or whitespace text gives null, which every caller
        /// checks before summing.
        /// </summary>
        public System.Windows.Size[] GetTextSizes(string text, double fntSize)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // The array is sized from the helper's count rather than from text.Length, so it
            // matches the units the loops below extract.
            var length = StringUtil.GetLength(text);
            var sizes = new System.Windows.Size[length];

            // 指定書体で文字サイズを計算
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                for (var i = 0; i < length; i++)
                {
                    var c = StringUtil.Substring(text, i, 1);
                    sizes[i] = GetTextSize(c, fntSize);
                    // In vertical measurement a lone half-width space counts at half its measured
                    // height; every other unit keeps its full size.
                    if (c.Length == 1 && c == " ")
                    {
                        sizes[i].Height /= 2;
                    }
                }
            }
            else
            {
                for (var i = 0; i < length; i++)
                {
                    var c = StringUtil.Substring(text, i, 1);
                    sizes[i] = GetTextSize(c, fntSize);
                }
            }
            return sizes;
        }

        /// <summary>
        /// Measures one string at fntSize in FontName. Vertical layout measures it through a
        /// laid-out vertical text element, and any other layout measures it through GDI+.
        /// </summary>
        public System.Windows.Size GetTextSize(string s, double fntSize)
        {
            Size ss;

            // タテ組テキストブロックを生成
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                var tb = CreateBaseTextBlock<Tategaki.TategakiText>(fntSize);
                // When the text element cannot be created, Size.Empty is returned in place of a
                // measurement.
                if (tb == null) return Size.Empty;

                // テキストをセットして
                tb.Text = s;
                tb.VerticalAlignment = VerticalAlignment.Top;
                tb.HorizontalAlignment = HorizontalAlignment.Left;

                // Text.ActualHeight 取得のため一旦 Grid に格納して UpdateLayout() を行う
                var g = new Grid
                {
                    Children = { tb }
                };
                // Measuring and arranging with int.MaxValue bounds gives the text unlimited room,
                // so ActualWidth and ActualHeight report its natural size once UpdateLayout has
                // run; without this layout pass both would still be 0.
                g.Measure(new Size(int.MaxValue, int.MaxValue));
                g.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                g.UpdateLayout();

                // サイズを取得
                ss = new Size(tb.ActualWidth, tb.ActualHeight);
            }
            // ヨコ組のサイズを取得
            else
            {
                // ビットマップイメージ作成
                using (var image = new System.Drawing.Bitmap(1, 1))
                {
                    // The 1x1 bitmap exists only to provide a Graphics object to measure with;
                    // nothing is drawn on it.
                    using (var g = System.Drawing.Graphics.FromImage(image))
                    {
                        // A System.Drawing.Font built from a float size uses points by default,
                        // and MeasureString reports the result in the Graphics object's page
                        // units.
                        var f = new System.Drawing.Font(FontName, (float)fntSize);
                        var size = g.MeasureString(s, f);
                        ss = new Size(size.Width, size.Height);
                    }
                }
            }

            return ss;
        }

        /// <summary>
        /// Builds a vertical text element or a TextBlock with FontName and fntSize; for any other
        /// T, ret stays null and the cast returns that null for a reference type.
        /// </summary>
        public T CreateBaseTextBlock<T>(double fntSize)
        {
            object ret = null;
            if (typeof(T) == typeof(Tategaki.TategakiText))
            {
                ret = new Tategaki.TategakiText()
                {
                    FontFamily = new FontFamily(FontName),
                    FontSize = fntSize
                };
            }
            else if (typeof(T) == typeof(TextBlock))
            {
                ret = new TextBlock()
                {
                    FontSize = fntSize,
                    FontFamily = new FontFamily(FontName)
                };
            }
            return (T)ret;
        }


        /// <summary>
        /// Wraps a new TemplateSendee built from the argument; font sizes and name rectangles keep
        /// their defaults until InitializeFontSize and InitializeNameSet run.
        /// </summary>
        public SendeeViewInfo(TemplateSendee templateSendee)
        {
            _sendeeInfo = new TemplateSendee(templateSendee);
        }
    }
}
