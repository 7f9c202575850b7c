/*
 * Address book dialog backed by AddressContext3. AddressDatas lists every stored address with a
 * selection flag. Each change opens a new context, saves, and reloads the whole list through
 * LoadAddressDatas, passing in the ids that were ticked so the ticks are kept. The static
 * StoredSelectedAddressIds is written only on OK and is read when the next dialog opens;
 * ClearSelectAddressDatas removes ids from it and unticks their rows.
 */
using EPPlus.Data;
using EPPlus.Util;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace EPPlus.Dialog
{
    /// <summary>
    /// The address book: choose the addresses to lay out, and add, edit, delete, import and export
    /// them, and clear their print history.
    /// </summary>
    public partial class ManageSendeeDialog : Window
    {
        /// <summary>
        /// Ids chosen at the last OK. Kept across dialogs: printing marks these addresses and the
        /// next dialog opens with them selected. Null until a dialog has been confirmed.
        /// </summary>
        public static List<int> StoredSelectedAddressIds { get; private set; }

        /// <summary>
        /// Refilled in place with Clear and Add, never reassigned (it has no setter), so anything
        /// bound to this collection keeps following it.
        /// </summary>
        public ObservableCollection<AddressData> AddressDatas { get; } = new ObservableCollection<AddressData>();

        /// <summary>
        /// The sendee font of the project when the dialog opened, to be set again after the new
        /// layout.
        /// </summary>
        public string FontName { get; }
        public Color FontColor { get; }

        public ManageSendeeDialog()
        {
            InitializeComponent();
            // Bindings resolve against the dialog's own properties, such as AddressDatas and the
            // font values.
            DataContext = this;
            ProjectManager projectManager = ProjectManager.GetInstance();
            FontName = projectManager.GetSendeeFontName();
            FontColor = projectManager.GetSendeeFontColor();
            // Before any dialog has been confirmed the stored list is null, so no address starts
            // ticked.
            LoadAddressDatas(StoredSelectedAddressIds);
        }

        public void ClearSelectAddressData(int id)
        {
            ClearSelectAddressDatas(new[] { id });
        }

        public void ClearSelectAddressDatas(IEnumerable<int> ids)
        {
            // With no stored list yet, only the visible rows are unticked; ids not in the list are
            // ignored.
            StoredSelectedAddressIds?.RemoveAll(id => ids.Contains(id));
            // Rows are matched by DatabaseAddress3Id: for ids {3}, the row whose address id is 3
            // is unticked.
            foreach (var addressData in AddressDatas.Where(data => ids.Contains(data.Address.DatabaseAddress3Id)))
            {
                addressData.IsSelected = false;
            }
        }

        private void LoadAddressDatas(IEnumerable<int> selectedIds)
        {
            AddressDatas.Clear();
            // A new context is used for each load and disposed once the rows are built.
            using (var ctx = AddressContext3.Create())
            {
                foreach (var address in ctx.GetAddresses())
                {
                    // An address is ticked when its id is in selectedIds; a null selectedIds ticks
                    // none.
                    AddressDatas.Add(new AddressData
                    {
                        Address = address,
                        IsSelected = selectedIds?.Contains(address.DatabaseAddress3Id) == true
                    });
                }
            }
        }

        private List<int> SelectedAddressIds()
        {
            // Reads the IsSelected flags of the rows, whereas delete and print-history clearing
            // use the list box's SelectedItems.
            return AddressDatas.Where(data => data.IsSelected).Select(data => data.Address.DatabaseAddress3Id).ToList();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SendeeEditDialog { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                using (var ctx = AddressContext3.Create())
                {
                    ctx.Addresses.Add(dialog.Address);
                    ctx.SaveChanges();
                }
                // Reloading with the current ticks keeps the selection; the new address starts
                // unticked because its id is not in that list.
                LoadAddressDatas(SelectedAddressIds());
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the list box's single SelectedItem is opened; with nothing selected the button
            // does nothing.
            if (!(AddressListBox.SelectedItem is AddressData addressData))
            {
                return;
            }
            // The dialog pages through the whole list, starting at the chosen address.
            var dialog = new SendeeEditDialog { Owner = this, AddressDatas = AddressDatas };
            dialog.AddressId = addressData.Address.DatabaseAddress3Id;
            if (dialog.ShowDialog() == true)
            {
                using (var ctx = AddressContext3.Create())
                {
                    // Every address changed while paging through the list is written in one
                    // SaveChanges.
                    ctx.UpdateAddresses(dialog.UpdatedAddresses.Keys, dialog.UpdatedAddresses.Values);
                    ctx.SaveChanges();
                }
                LoadAddressDatas(SelectedAddressIds());
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Delete and print-history clearing share one path of confirm, change, save and
            // reload; only the question and the change differ.
            ChangeSelectedAddresses(Properties.Resources.IDS_DELETE_THE_SELECTED_ADDRESS, (ctx, addresses) => ctx.RemoveAddresses(addresses));
        }

        private void DeletePrintHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeSelectedAddresses(Properties.Resources.IDS_DELETE_PRINT_HISTORY_TEXT, (ctx, addresses) => ctx.ClearPrintLog(addresses));
        }

        /// <summary>
        /// Asks the question for the selected addresses, then applies the change to them, saves it
        /// and reloads the list.
        /// </summary>
        private void ChangeSelectedAddresses(string question, System.Action<AddressContext3, List<DatabaseAddress3>> change)
        {
            // Takes every highlighted row, so several addresses can be changed at once.
            var addresses = AddressListBox.SelectedItems.Cast<AddressData>().Select(data => data.Address).ToList();
            // With nothing highlighted no question is asked. Both questions use the Delete and
            // Cancel button labels, and any answer but Yes stops here.
            if (!addresses.Any() ||
                MessageBoxUtil.ShowConfirmation(question, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL) != MessageBoxResult.Yes)
            {
                return;
            }
            using (var ctx = AddressContext3.Create())
            {
                change(ctx, addresses);
                ctx.SaveChanges();
            }
            // Deleted ids drop out of the reload because their rows are gone, but they stay in
            // StoredSelectedAddressIds until the next OK.
            LoadAddressDatas(SelectedAddressIds());
        }

        private void ImportAndExportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ImportAndExportSendeeDialog { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The same CSV filter serves both the open and the save file dialog.
            string filter = Properties.Resources.IDS_CSV_FILE + "|*.csv";
            switch (dialog.ClickStateValue)
            {
                case ImportAndExportSendeeDialog.ClickState.Import:
                    var openFileDialog = new OpenFileDialog { Filter = filter };
                    // A cancelled open dialog skips the import; the alert shows only when
                    // WriteDatabaseFromCsv returns false.
                    if (openFileDialog.ShowDialog(this) == true && !EcnFileUtil.WriteDatabaseFromCsv(openFileDialog.FileName))
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                    break;
                case ImportAndExportSendeeDialog.ClickState.Export:
                    var saveFileDialog = new SaveFileDialog { Filter = filter };
                    if (saveFileDialog.ShowDialog(this) == true)
                    {
                        // Exports in UTF-8; a cancelled save dialog writes nothing.
                        EcnFileUtil.WriteCsvFromDatabase(saveFileDialog.FileName, Encoding.UTF8);
                    }
                    break;
                case ImportAndExportSendeeDialog.ClickState.Reset:
                    if (MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_ADDRESS_RESET, Properties.Resources.IDS_RESET, Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes)
                    {
                        using (var ctx = AddressContext3.Create())
                        {
                            // After its own confirmation, Reset removes every stored address.
                            ctx.RemoveAddresses(ctx.GetAddresses());
                            ctx.SaveChanges();
                        }
                    }
                    break;
            }
            // The list is reloaded after any choice, including a cancelled file dialog, because an
            // import or a reset may have changed the database.
            LoadAddressDatas(SelectedAddressIds());
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only OK stores the ticks; cancelling leaves the previous stored list as it was.
            // Setting DialogResult closes a window shown with ShowDialog.
            StoredSelectedAddressIds = SelectedAddressIds();
            DialogResult = true;
        }
    }
}
