/*
 * Wraps one address record as a bindable list item: it exposes the record and display values
 * derived from it, and raises PropertyChanged for the selection, the record, its index initial and
 * that initial's visibility. Assigning Address recomputes Initial from the first character of the
 * sendee's furigana reading, giving a hiragana key from a static table or "#". Name, Postcode and
 * JointNames are computed on each read from the current Address and raise no notification of their
 * own, so a view sees them change only through the Address notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace EPPlus.Data
{
    public class AddressData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// EventHandlerに送るeventArgs
        /// </summary>
        private static readonly PropertyChangedEventArgs IsSelectedChangedEventArgs = new PropertyChangedEventArgs("IsSelected");
        /// <summary>
        /// One cached argument object per property is shared by every instance and reused on each
        /// raise; its string must match the property name for bindings to refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs AddressChangedEventArgs = new PropertyChangedEventArgs("Address");
        private static readonly PropertyChangedEventArgs InitialChangedEventArgs = new PropertyChangedEventArgs("Initial");
        private static readonly PropertyChangedEventArgs InitialVisibilityChangedEventArgs = new PropertyChangedEventArgs("InitialVisibility");

        /// <summary>
        /// Groups code points under one hiragana key: GetInitial returns the first key whose array
        /// contains the matched code point, so every code point listed under a key shares that key
        /// as its initial. A matching code point that appears in no array yields no key, and the
        /// scan moves on.
        /// </summary>
        private static Dictionary<string, int[]> HiraganaSameTable = new Dictionary<string, int[]>()
        {
            {"あ", new int[]{ 0x3042,0x3041 } },
            {"い", new int[]{ 0x3044,0x3043 } },
            {"う", new int[]{ 0x3046,0x3045, } },
            {"え", new int[]{ 0x3048,0x3047, } },
            {"お", new int[]{ 0x304A,0x3049, } },
            {"か", new int[]{ 0x304C,0x304B, 0x3095} },
            {"き", new int[]{ 0x304E,0x304D, } },
            {"く", new int[]{ 0x3050,0x304F, } },
            {"け", new int[]{ 0x3052,0x3051, 0x3096} },
            {"こ", new int[]{ 0x3054,0x3053 } },
            {"さ", new int[]{ 0x3056,0x3055 } },
            {"し", new int[]{ 0x3058,0x3057 } },
            {"す", new int[]{ 0x305A,0x3059 } },
            {"せ", new int[]{ 0x305C,0x305B } },
            {"そ", new int[]{ 0x305E,0x305D } },
            {"た", new int[]{ 0x3060,0x305F } },
            {"ち", new int[]{ 0x3062,0x3061 } },
            {"つ", new int[]{ 0x3064,0x3063, 0x3065 } },
            {"て", new int[]{ 0x3067,0x3066 } },
            {"と", new int[]{ 0x3069,0x3068 } },
            {"な", new int[]{ 0x306A } },
            {"に", new int[]{ 0x306B } },
            {"ぬ", new int[]{ 0x306C } },
            {"ね", new int[]{ 0x306D } },
            {"の", new int[]{ 0x306E } },
            {"は", new int[]{ 0x3070, 0x306F, 0x3071 } },
            {"ひ", new int[]{ 0x3073, 0x3072, 0x3074 } },
            {"ふ", new int[]{ 0x3076, 0x3075, 0x3077 } },
            {"へ", new int[]{ 0x3079, 0x3078, 0x307A } },
            {"ほ", new int[]{ 0x307C, 0x307B, 0x307D } },
            {"ま", new int[]{ 0x307E } },
            {"み", new int[]{ 0x307F } },
            {"む", new int[]{ 0x3080 } },
            {"め", new int[]{ 0x3081 } },
            {"も", new int[]{ 0x3082 } },
            {"や", new int[]{ 0x3084, 0x3083 } },
            {"ゆ", new int[]{ 0x3086, 0x3085 } },
            {"よ", new int[]{ 0x3088, 0x3087 } },
            {"ら", new int[]{ 0x3089 } },
            {"り", new int[]{ 0x308A } },
            {"る", new int[]{ 0x308B } },
            {"れ", new int[]{ 0x308C } },
            {"ろ", new int[]{ 0x308D } },
            {"わ", new int[]{ 0x308F, 0x308E, 0x3090, 0x3091} },
            {"を", new int[]{ 0x3092 } },
            {"ん", new int[]{ 0x3093 } },
        };

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, IsSelectedChangedEventArgs);
                }
            }
        }

        private DatabaseAddress3 _address;
        public DatabaseAddress3 Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    // _address is assigned before GetInitial runs because GetInitial reads the new
                    // record through NameFurigana. Initial's notification is therefore raised
                    // before the one for Address.
                    _address = value;
                    Initial = GetInitial();
                    PropertyChanged?.Invoke(this, AddressChangedEventArgs);
                }
            }
        }

        private string _initial;
        public string Initial
        {
            get { return _initial; }
            private set
            {
                if (_initial != value)
                {
                    _initial = value;
                    PropertyChanged?.Invoke(this, InitialChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Compares each code point from 0x3041 to 0x3096 with the reading's first character under
        /// the current culture, ignoring kana type and width, so katakana and half-width katakana
        /// match their hiragana counterparts. The first code point that matches and appears in
        /// HiraganaSameTable gives the key. A null, empty or whitespace reading, or a first
        /// character matching no table entry (such as a Latin letter), returns "#".
        /// </summary>
        private string GetInitial()
        {
            if (!string.IsNullOrWhiteSpace(this.NameFurigana))
            {
                string firstChar = this.NameFurigana.Substring(0, 1);

                for (int i = 0x3041; i <= 0x3096; i++)
                {
                    string c = char.ConvertFromUtf32(i);
                    if (System.Globalization.CultureInfo.CurrentCulture.CompareInfo.Compare(c.ToString(), firstChar, System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth) == 0)
                    {
                        string initial = AddressData.HiraganaSameTable.Where(pair => pair.Value.Contains(i)).Select(pair => pair.Key).FirstOrDefault();
                        if (initial != null)
                        {
                            return initial;
                        }
                    }
                }
            }
            return "#";
        }

        public string Name
        {
            // Family and first name are joined with no separator; when Sendee is null both
            // operands are null, and the concatenation yields an empty string.
            get { return this.Address.Sendee?.FamilyName + this.Address.Sendee?.FirstName; }
        }

        public string NameFurigana
        {
            get { return this.Address.Sendee?.NameFurigana; }
        }

        public string Postcode
        {
            get
            {
                // 半角英数へ変換
                if (!string.IsNullOrEmpty(this.Address?.Postcode) && Regex.IsMatch(Address.Postcode, @"^\d{7}$"))
                {
                    // \d in .NET regex matches any Unicode decimal digit, so seven full-width
                    // digits pass the check. This step shifts each full-width digit down by the
                    // distance from U+FF10 to '0', e.g. "１２３４５６７" becomes "1234567" and then
                    // "123-4567".
                    string num = Regex.Replace(this.Address.Postcode, @"[０-９]", p => ((char)(p.Value[0] - 0xFF10 + 0x30)).ToString());
                    return num.Substring(0, 3) + "-" + num.Substring(3);
                }
                else
                {
                    // Anything other than exactly seven digits, such as an already hyphenated
                    // "123-4567", is returned unchanged.
                    return this.Address.Postcode;
                }
            }
        }

        private Visibility _initialVisibility;
        /// <summary>
        /// Independent of Initial: nothing in this class sets it, so the owner of the list decides
        /// when the initial is shown.
        /// </summary>
        public Visibility InitialVisibility
        {
            get { return _initialVisibility; }
            set
            {
                if (_initialVisibility != value)
                {
                    _initialVisibility = value;
                    PropertyChanged?.Invoke(this, InitialVisibilityChangedEventArgs);
                }
            }
        }

        public List<string> JointNames
        {
            // Builds a new list on each read, with one joined family-and-first name per entry of
            // JointNames2 in the same order. Editing the returned list does not change the record.
            get { return this.Address.JointNames2.Select(joinName2 => joinName2.FamilyName + joinName2.FirstName).ToList(); }
        }
    }
}
