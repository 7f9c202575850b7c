/*
 * Edits one recipient's address card: postcode, two address lines, the name with its honorific,
 * reading, company, department, position, five joint-name slots and a print log. When AddressDatas
 * holds several entries, the dialog pages through them by AddressId. Leaving a page saves the form
 * into UpdatedAddresses under the old id. Arriving on a page loads either that saved snapshot or
 * the original entry. The postcode search reads a Shift-JIS CSV from a per-user folder and fills
 * Address1. OK stores the current page and closes with DialogResult true.
 */
using CsvHelper;
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Path = System.IO.Path;

namespace EPPlus.Dialog
{
    public partial class SendeeEditDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Index 0 is the empty string, which every honorific setter falls back to for text not in
        /// the list. The combo-box indexes stored by this dialog point into this list, so
        /// reordering it changes which honorific saved indexes mean.
        /// </summary>
        public static List<string> Honorifics = new()
        {
            "", "様", "殿", "御中", "先生", "君", "ちゃん", "くん", "さん", "さま", "宛", "行"
        };

        private string _postcode;
        private string _address1;
        private string _address2;
        private string _familyName;
        private string _firstName;
        /// <summary>
        /// Defaults to index 1, the first non-empty honorific, so a new sendee starts with that
        /// suffix rather than none.
        /// </summary>
        private int _sendeeHonorificSelectedIndex = 1;
        private string _nameFurigana;
        private string _companyName;
        private string _departmentName;
        private string _positionName;
        /// <summary>
        /// Five empty slots give five joint-name rows. The three joint collections are read in
        /// parallel by position.
        /// </summary>
        private ObservableCollection<string> _jointFirstNames = new() { "", "", "", "", "" };
        private ObservableCollection<int> _jointNameHonorificSelectedIndexs = new() { 1, 1, 1, 1, 1 };
        private ObservableCollection<string> _jointFamilyNames = new() { "", "", "", "", "" };
        private PrintLog _printLog;
        /// <summary>
        /// Source of the pager. When it is empty, AddressId is stored without loading anything and
        /// the pager is collapsed.
        /// </summary>
        private ObservableCollection<AddressData> _addressDatas = new();

        public event PropertyChangedEventHandler PropertyChanged = null;
        /// <summary>
        /// One static instance per property is reused for every notification instead of allocating
        /// new event args on each change.
        /// </summary>
        private static readonly PropertyChangedEventArgs PostcodeChangedEventArgs = new(nameof(Postcode));
        private static readonly PropertyChangedEventArgs Address1ChangedEventArgs = new(nameof(Address1));
        private static readonly PropertyChangedEventArgs Address2ChangedEventArgs = new(nameof(Address2));
        private static readonly PropertyChangedEventArgs FamilyNameChangedEventArgs = new(nameof(FamilyName));
        private static readonly PropertyChangedEventArgs FirstNameChangedEventArgs = new(nameof(FirstName));
        private static readonly PropertyChangedEventArgs SendeeHonorificSelectedIndexChangedEventArgs = new(nameof(SendeeHonorificSelectedIndex));
        private static readonly PropertyChangedEventArgs NameFuriganaChangedEventArgs = new(nameof(NameFurigana));
        private static readonly PropertyChangedEventArgs CompanyNameChangedEventArgs = new(nameof(CompanyName));
        private static readonly PropertyChangedEventArgs DepartmentNameChangedEventArgs = new(nameof(DepartmentName));
        private static readonly PropertyChangedEventArgs PositionNameChangedEventArgs = new(nameof(PositionName));
        private static readonly PropertyChangedEventArgs JointFirstNamesChangedEventArgs = new(nameof(JointFirstNames));
        private static readonly PropertyChangedEventArgs JointNameHonorificSelectedIndexsChangedEventArgs = new(nameof(JointNameHonorificSelectedIndexs));
        private static readonly PropertyChangedEventArgs JointFamilyNamesChangedEventArgs = new(nameof(JointFamilyNames));
        private static readonly PropertyChangedEventArgs PrintLogChangedEventArgs = new(nameof(PrintLog));
        private static readonly PropertyChangedEventArgs CurrentPageIndexChangedEventArgs = new(nameof(CurrentPageIndex));
        private static readonly PropertyChangedEventArgs AddressIdChangedEventArgs = new(nameof(AddressId));
        private static readonly PropertyChangedEventArgs AddressDatasChangedEventArgs = new(nameof(AddressDatas));

        /// <summary>
        /// Identifies the entry being edited. Its setter also swaps the form contents when
        /// AddressDatas is non-empty.
        /// </summary>
        private int _addressId;
        /// <summary>
        /// Edited snapshots keyed by DatabaseAddress3Id, written when leaving a page and on OK. A
        /// later visit to the same id reloads the snapshot, not the original.
        /// </summary>
        public Dictionary<int, DatabaseAddress3> UpdatedAddresses = new Dictionary<int, DatabaseAddress3>();

        /// <summary>
        /// The window binds to itself, so every property change must raise PropertyChanged for the
        /// XAML to refresh.
        /// </summary>
        public SendeeEditDialog()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += SendeeEditDialog_Loaded;
            Closed += SendeeEditDialog_Closed;
            // Postcode is still null at this point, so the condition is false and the search
            // button always starts disabled with the unavailable tooltip. The Postcode setter
            // re-evaluates it once a value arrives.
            if (!(File.Exists(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv")) && Postcode?.Length == 7))
            {
                this.SearchButton.IsEnabled = false;
                this.SearchButton.ToolTip = Properties.Resources.IDS_CURRENTLY_UNAVAILABLE_TT;
            }
        }
        public string Postcode
        {
            get => _postcode;
            set
            {
                if (_postcode != value)
                {
                    _postcode = value;
                    PropertyChanged?.Invoke(this, PostcodeChangedEventArgs);
                    // Search is enabled only when the CSV exists and the postcode is exactly seven
                    // characters. For example, "1000001" enables it, while "100-0001" (eight
                    // characters) or "100000" does not.
                    this.SearchButton.IsEnabled = File.Exists(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv")) && Postcode?.Length == 7;
                    this.SearchButton.ToolTip = this.SearchButton.IsEnabled ? Properties.Resources.IDS_SEARCH_POSTAL_CODE_TT : Properties.Resources.IDS_CURRENTLY_UNAVAILABLE_TT;
                }
            }
        }

        private void SendeeEditDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag stays set for as long as the dialog is open and is cleared in the Closed
            // handler below.
            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
        }

        private void SendeeEditDialog_Closed(object sender, EventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
        }

        public string Address1
        {
            get => _address1;
            set
            {
                if (_address1 != value)
                {
                    _address1 = value;
                    PropertyChanged?.Invoke(this, Address1ChangedEventArgs);
                }
            }
        }

        public string Address2
        {
            get => _address2;
            set
            {
                if (_address2 != value)
                {
                    _address2 = value;
                    PropertyChanged?.Invoke(this, Address2ChangedEventArgs);
                }
            }
        }

        public string FamilyName
        {
            get => _familyName;
            set
            {
                if (_familyName != value)
                {
                    _familyName = value;
                    PropertyChanged?.Invoke(this, FamilyNameChangedEventArgs);
                }
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    PropertyChanged?.Invoke(this, FirstNameChangedEventArgs);
                }
            }
        }

        public int SendeeHonorificSelectedIndex
        {
            get => _sendeeHonorificSelectedIndex;
            set
            {
                if (_sendeeHonorificSelectedIndex != value)
                {
                    _sendeeHonorificSelectedIndex = value;
                    PropertyChanged?.Invoke(this, SendeeHonorificSelectedIndexChangedEventArgs);
                }
            }
        }

        public string SendeeHonorific 
        {
            // Throws if the index is outside the twelve entries of Honorifics.
            get => Honorifics[SendeeHonorificSelectedIndex];
            set
            {
                // Unknown or null text maps to index 0, the empty honorific. For example, "様"
                // becomes 1 and "Mr." becomes 0.
                var index = 0;
                if (Honorifics.Contains(value))
                {
                    index = Honorifics.IndexOf(value);
                }
                if (SendeeHonorificSelectedIndex != index)
                {
                    SendeeHonorificSelectedIndex = index;
                    PropertyChanged?.Invoke(this, SendeeHonorificSelectedIndexChangedEventArgs);
                }
            }
        }

        public string NameFurigana
        {
            get => _nameFurigana;
            set
            {
                if (_nameFurigana != value)
                {
                    _nameFurigana = value;
                    PropertyChanged?.Invoke(this, NameFuriganaChangedEventArgs);
                }
            }
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (_companyName != value)
                {
                    _companyName = value;
                    PropertyChanged?.Invoke(this, CompanyNameChangedEventArgs);
                }
            }
        }

        public string DepartmentName
        {
            get => _departmentName;
            set
            {
                if (_departmentName != value)
                {
                    _departmentName = value;
                    PropertyChanged?.Invoke(this, DepartmentNameChangedEventArgs);
                }
            }
        }

        public string PositionName
        {
            get => _positionName;
            set
            {
                if (_positionName != value)
                {
                    _positionName = value;
                    PropertyChanged?.Invoke(this, PositionNameChangedEventArgs);
                }
            }
        }

        public ObservableCollection<string> JointFirstNames
        {
            get => _jointFirstNames;
            set
            {
                if (_jointFirstNames != value)
                {
                    _jointFirstNames = value;
                    PropertyChanged?.Invoke(this, JointFirstNamesChangedEventArgs);
                }
            }
        }

        public ObservableCollection<int> JointNameHonorificSelectedIndexs
        {
            get => _jointNameHonorificSelectedIndexs;
            set
            {
                if (_jointNameHonorificSelectedIndexs != value)
                {
                    _jointNameHonorificSelectedIndexs = value;
                    PropertyChanged?.Invoke(this, JointNameHonorificSelectedIndexsChangedEventArgs);
                }
            }
        }
 
        public IEnumerable<string> JointNameHonorifics
        {
            // Converts each stored index back to its text lazily, so an index outside Honorifics
            // throws only when enumerated.
            get => JointNameHonorificSelectedIndexs.Select(index => Honorifics[index]);
            set
            {
                // Always replaces the whole collection, even when the content is equal, using the
                // same unknown-to-0 mapping as SendeeHonorific.
                JointNameHonorificSelectedIndexs = new ObservableCollection<int>(value.Select(honorific =>
                {
                    var index = 0;
                    if (Honorifics.Contains(honorific))
                    {
                        index = Honorifics.IndexOf(honorific);
                    }
                    return index;

                }));
                PropertyChanged?.Invoke(this, JointNameHonorificSelectedIndexsChangedEventArgs);
            }
        }

        public ObservableCollection<string> JointFamilyNames
        {
            get => _jointFamilyNames;
            set
            {
                if (_jointFamilyNames != value)
                {
                    _jointFamilyNames = value;
                    PropertyChanged?.Invoke(this, JointFamilyNamesChangedEventArgs);
                }
            }
        }

        public PrintLog PrintLog
        {
            get => _printLog;
            set
            {
                if (_printLog != value)
                {
                    _printLog = value;
                    PropertyChanged?.Invoke(this, PrintLogChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Counts entries in AddressDatas, not joint names. Zero means the pager is hidden.
        /// </summary>
        public int PageCount => AddressDatas.Count();

        public IEnumerable<int> PagerItemsSource
        {
            get
            {
                // Page labels are one-based. Three addresses yield 1, 2, 3, while CurrentPageIndex
                // stays zero-based.
                for (var i = 0; i < PageCount; i++)
                {
                    yield return i + 1;
                }
            }
        }

        public int CurrentPageIndex
        {
            // Finds the position of AddressId among the entries' ids, or -1 when the id is not in
            // AddressDatas.
            get => AddressDatas.Select(addressData => addressData.Address.DatabaseAddress3Id).ToList().IndexOf(AddressId);
            set
            {
                // Paging works by changing AddressId, whose setter saves the current form and
                // loads the target entry. An index outside AddressDatas throws.
                AddressId = AddressDatas[value].Address.DatabaseAddress3Id;
                PropertyChanged?.Invoke(this, CurrentPageIndexChangedEventArgs);
            }
        }

        public int AddressId
        {
            get => _addressId;
            set
            {
                if (_addressId != value)
                {
                    // With no paged entries there is nothing to save or load, so only the id is
                    // stored.
                    if (AddressDatas.Any())
                    {
                        // Snapshots the form under the outgoing id before the id changes. The
                        // check skips ids that do not belong to any paged entry.
                        if (AddressDatas.Any(data => data.Address.DatabaseAddress3Id == _addressId))
                        {
                            UpdatedAddresses[_addressId] = Address;
                        }
                        // Must be assigned before Address is set. The Address setter writes
                        // AddressId again with this same value, and the equality check above then
                        // makes that nested call a no-op instead of recursing.
                        _addressId = value;
                        if (UpdatedAddresses.ContainsKey(value))
                        {
                            Address = UpdatedAddresses[value];
                        }
                        else
                        {
                            // Single throws when no entry, or more than one entry, has this id.
                            Address = AddressDatas.Single(data => data.Address.DatabaseAddress3Id == value).Address;
                        }
                    }
                    else
                    {
                        _addressId = value;
                    }
                    PropertyChanged?.Invoke(this, AddressIdChangedEventArgs);
                }
            }
        }

        public Visibility PagerVisibility
        {
            get
            {
                if (AddressDatas.Any())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public DatabaseAddress3 Address
        {
            get
            {
                // Builds a new object on every read from the current field values, so later edits
                // in the form do not change an instance already returned.
                return
                    new DatabaseAddress3()
                    {
                        DatabaseAddress3Id = AddressId,
                        Address1 = Address1,
                        Address2 = Address2,
                        Postcode = Postcode,
                        Sendee = new DatabaseSendee()
                        {
                            FamilyName = FamilyName,
                            FirstName = FirstName,
                            NameFurigana = NameFurigana,
                            Honorific = SendeeHonorific,
                            CompanyName = CompanyName,
                            DepartmentName = DepartmentName,
                            PositionName = PositionName
                        },
                        JointNames2 = JointFirstNames
                            .Zip(JointNameHonorifics,
                                    (firstName, honorific) => new { firstName, honorific })
                            .Zip(JointFamilyNames,
                                    (zip, familyName) => new DatabaseJointName2()
                                    {
                                        FirstName = zip.firstName,
                                        Honorific = zip.honorific,
                                        FamilyName = familyName
                                    }).ToList(),
                        PrintLog = PrintLog
                    };
            }
            // A null value is ignored and leaves the form unchanged.
            set
            {
                if (value != null)
                {
                    // When set from outside with paged entries and a different id, this call first
                    // stores the current form under the old id and loads the matching entry. The
                    // assignments below then overwrite those fields with the given value.
                    AddressId = value.DatabaseAddress3Id;
                    Address1 = value.Address1;
                    Address2 = value.Address2;
                    Postcode = value.Postcode;
                    FamilyName = value.Sendee.FamilyName;
                    FirstName = value.Sendee.FirstName;
                    NameFurigana = value.Sendee.NameFurigana;
                    SendeeHonorific = value.Sendee.Honorific;
                    CompanyName = value.Sendee.CompanyName;
                    DepartmentName = value.Sendee.DepartmentName;
                    PositionName = value.Sendee.PositionName;
                    // The joint collections take the length of JointNames2, so the number of joint
                    // rows follows the loaded address instead of staying at five.
                    JointFirstNames = new ObservableCollection<string>(value.JointNames2.Select(jointName2 => jointName2.FirstName));
                    JointNameHonorifics = value.JointNames2.Select(jointName2 => jointName2.Honorific);
                    JointFamilyNames = new ObservableCollection<string>(value.JointNames2.Select(jointName2 => jointName2.FamilyName));
                    PrintLog = value.PrintLog;
                }
            }
        }

        public ObservableCollection<AddressData> AddressDatas
        {
            get => _addressDatas;
            set
            {
                if (_addressDatas != value)
                {
                    _addressDatas = value;
                    PropertyChanged?.Invoke(this, AddressDatasChangedEventArgs);
                }
            }
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves the visible page only if its id belongs to AddressDatas. Other pages were
            // already saved when they were left.
            if (AddressDatas.Any(data => data.Address.DatabaseAddress3Id == _addressId))
            {
                UpdatedAddresses[_addressId] = Address;
            }
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Takes the first CSV row whose padded postcode column matches Postcode and builds
        /// Address1 from its address columns.
        /// </summary>
        private void SearchPostcode(object sender, ExecutedRoutedEventArgs e)
        {
            string address = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The file is read as Shift-JIS. On .NET Core this encoding is available only if a
                // provider for it has been registered.
                using (var streamReader = new StreamReader(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv"), Encoding.GetEncoding("shift_jis")))
                {
                    using (var csvReader = new CsvReader(streamReader))
                    {
                        while (csvReader.Read())
                        {
                            var record = csvReader.Context.Record;
                            // Leading zeros that may be missing in the file are restored, so
                            // "600000" becomes "0600000" and can match a seven-character Postcode.
                            var postcode = record[2]?.PadLeft(7, '0');
                            if (postcode == Postcode)
                            {
                                // Column 8 is appended only when it is non-blank, does not contain
                                // the phrase tested here, and the joined text is at most 30
                                // characters. Otherwise only columns 6 and 7 are used.
                                if (!string.IsNullOrWhiteSpace(record[8]) && !record[8].Contains("以下に掲載がない場合") && (record[6] + record[7] + record[8]).Length <= 30)
                                {
                                    address = record[6] + record[7] + record[8];
                                    break;
                                }
                                address = record[6] + record[7];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The finally block still runs after this return. The cursor is restored, and if
                // no address was found before the failure, the not-found alert is shown.
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Also reached when no row matched, which shows the same alert as a read failure.
                if (address != null)
                {
                    Address1 = address;
                }
                else
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_NOT_EXIST);
                }
            }
        }

        private string GetUpdateInfoBaseDirPath()
        {
            // The postcode CSV is expected directly in this per-user local application data folder
            // under two fixed subfolders.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sample_Vendor", "PhotoPlus");
        }

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK needs at least one of family name or first name. Either one alone is enough.
            e.CanExecute = !(string.IsNullOrEmpty(FamilyName) && string.IsNullOrEmpty(FirstName));
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void NextPageCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reads the zero-based index, adds one and sets it back. The setter then moves
            // AddressId and reloads the form.
            CurrentPageIndex++;
        }

        private void NextPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Allows moving forward only while a later entry exists. Index 1 of 3 gives 2 < 3
            // (allowed); index 2 gives 3 < 3 (blocked). When AddressId is not in the list, the
            // index is -1, so next goes to the first entry.
            e.CanExecute = CurrentPageIndex + 1 < PageCount;
        }

        private void PreviousPageCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentPageIndex--;
        }

        private void PreviousPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Equivalent to CurrentPageIndex > 0, so the first page (index 0) and the not-found
            // case (-1) both block going back.
            e.CanExecute = CurrentPageIndex + 1 > 1;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs after base.OnSourceInitialized, when WPF has created the native window handle
            // that window-style changes need.
            WindowHelper.HideMinimizeButton(this);
        }
    }
}
