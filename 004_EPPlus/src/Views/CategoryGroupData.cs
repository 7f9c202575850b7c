/*
 * Builds a view-side category group from a CategoryGroup record by copying its key, priority,
 * country list and category list, and by choosing one display name for the current language. It
 * also exposes a Visible property that notifies bindings through INotifyPropertyChanged, but only
 * when the value actually changes.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EPPlus.Views {
    public class CategoryGroupData : INotifyPropertyChanged {
        private static readonly PropertyChangedEventArgs VisibleChangedEventArgs = new PropertyChangedEventArgs(nameof(Visible));

        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _visible;

        public CategoryGroupData() { }

        public CategoryGroupData(CategoryGroup categoryGroup) {
            Key = categoryGroup.key;
            Name = GetName(categoryGroup.names);
            Priority = categoryGroup.priority;
            // The lists are assigned by reference, so later changes to the source record's lists
            // also appear here.
            Countries = categoryGroup.countries;
            Categories = categoryGroup.categories;
        }

        public string Key { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public List<string> Countries { get; set; }
        public List<string> Categories { get; set; }

        /// <summary>
        /// Returns the first name whose lang matches the UI language code, ignoring case; failing
        /// that, the first "EN" entry; failing both, null. A null or empty list returns "" instead.
        /// </summary>
        private string GetName(List<CategoryGroupName> names) {
            if (names == null || names.Count == 0) {
                return "";
            }
            var uiLang = LanguageUtil.GetMivolixLanguageCode();
            foreach (var name in names)
            {
                if (String.Compare(name.lang, uiLang, true) == 0)
                {
                    return name.name;
                }
            }

            var en = names.FirstOrDefault(name => String.Compare(name.lang, "EN", true) == 0);
            if (en != null)
            {
                return en.name;
            }
            return null;
        }

        /// <summary>サムネイル、テキスト、ツールチップ、ボタンの状態などの状態をまとめて可視／不可視のみで制御するためのプロパティ</summary>
        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                // Assigning the current value again raises no event, so bound views are not
                // refreshed needlessly.
                if (_visible != value)
                {
                    _visible = value;
                    PropertyChanged?.Invoke(this, VisibleChangedEventArgs);
                }
            }
        }
    }
}
