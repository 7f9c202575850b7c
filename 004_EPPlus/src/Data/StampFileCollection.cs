/*
 * Lists the stamp files on disk for one stamp category, found through the shared
 * StampCategoryManager. The category constructor fills the list once, and the parameterless one
 * leaves it empty with a null CategoryId.
 */
using EPPlus.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace EPPlus.Data
{
    class StampFileCollection : ObservableCollection<StampFile>
    {
        public string CategoryId { get; private set; }

        public StampFileCollection()
        {
        }

        public StampFileCollection( string categoryId )
        {
            CategoryId = categoryId;
            Update();
        }

        private void Update()
        {
            Clear();
            try
            {
                StampCategoryCollection categories = StampCategoryManager.GetInstance().StampCategories;
                // First throws if the id is unknown, and a null template list makes the foreach
                // throw; in either case the catch leaves the collection empty.
                string categoryId = categories
                    .First( o => o.id == CategoryId ).id;
                TemplateContentInfo[] templatesInfo = categories.GetTemplatesContentInfo( categoryId );
                foreach (var item in templatesInfo)
                {
                    // The path is DirPath, then the stamps folder name, the category id and the
                    // file name; files that do not exist are skipped.
                    string stampFilePath = System.IO.Path.Combine(
                        System.IO.Path.Combine(
                        System.IO.Path.Combine( item.DirPath, AppConfig.StampsDirName ), categoryId ), item.fileName );
                    if (System.IO.File.Exists( stampFilePath ))
                    {
                        StampFile stampFile = new StampFile( stampFilePath, categoryId );
                        Add( stampFile );
                    }
                }
            }
            catch (Exception)
            {
                Clear();
            }
        }
    }
}
