/*
 * Builds the page-list rows from a list of pages. Page numbers start at 1; even pages fill the
 * even slot and odd pages the odd slot. A row is emitted after every odd page and after the last
 * page. For 4 pages the rows are {1}, {2,3} and {4}.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace EPPlus.Data
{
    class PageListFileCollection : ObservableCollection<PageListFile>
    {
        public List<ProjectData> ProjectManager { get; private set; }

        public int SelectedIndex { get; private set; }

        public PageListFileCollection()
        {
        }

        public PageListFileCollection(List<ProjectData> projectDatas,int SelectedPageIndex)
        {
            ProjectManager = projectDatas;
            SelectedIndex = SelectedPageIndex;
            Update();
        }

        private void Update()
        {
            this.Clear();
            try
            {
                // A single accumulator is refilled and cleared for each row, and every emitted row
                // is a fresh copy.
                PageListFile pageListFile = new PageListFile();
                foreach (var item in ProjectManager.Select((value, index) => new { value, index }))
                {
                    // The selection index is zero-based, while page numbers start at 1.
                    int pageNumber = item.index + 1;

                    if (IsEven(pageNumber))
                    {
                        pageListFile.EvenPageId = pageNumber.ToString();
                        pageListFile.EvenThumbnail = item.value.TemplateDataManager.PageThumbnail;

                        if(item.index == SelectedIndex)
                        {
                            pageListFile.IsEvenPageSelected = true;
                        }
                    }
                    else
                    {
                        pageListFile.OddPageId = pageNumber.ToString();
                        pageListFile.OddThumbnail = item.value.TemplateDataManager.PageThumbnail;

                        if (item.index == SelectedIndex)
                        {
                            pageListFile.IsOddPageSelected = true;
                        }
                    }

                    // An odd page closes its row, so page 1 always stands alone. An even page
                    // closes its row only when it is the last page.
                    if (pageNumber == ProjectManager.Count || !IsEven(pageNumber))
                    {
                        // The orientation for the whole row comes from the page that closes it.
                        var data = new PageListFile(pageListFile.EvenPageId, pageListFile.OddPageId,
                                        pageListFile.EvenThumbnail, pageListFile.OddThumbnail,
                                        pageListFile.IsEvenPageSelected, pageListFile.IsOddPageSelected, item.value.TemplateDataManager.IsVertical);
                        data.SetBackBorderVisibility();
                        Add(data);
                        pageListFile.AllClear();
                    }
                }
            }
            catch
            {
                // Any failure, including a null page list, leaves the collection empty rather than
                // partly filled.
                this.Clear();
            }
        }

        private bool IsEven(int num)
        {
            return num % 2 == 0;
        }

    }
}
