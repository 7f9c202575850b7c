/*
 * One row of the page list, holding two page slots: an even page and an odd page. Each slot has an
 * id, a thumbnail, a selection flag and visibility values for the focus frame and the empty-slot
 * border. The size properties read fixed tables for five zoom levels, 75, 100, 125, 150 and 200,
 * at indices 0 to 4. The tables exist only when the full constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EPPlus.Data
{
    /// <summary>
    /// FileListControlはこちらを参照
    /// </summary>
    class PageListFile
    {
        public string EvenPageId { get; set; }

        public string OddPageId { get; set; }

        public BitmapSource EvenThumbnail { get; set; }

        public BitmapSource OddThumbnail { get; set; }

        public bool IsEvenPageSelected { get; set; }

        public bool IsOddPageSelected { get; set; }
        
        /// <summary>
        /// Focus frames start collapsed and become visible only through SelectEvenPage or
        /// SelectOddPage.
        /// </summary>
        public Visibility EvenPageFocusVisibility { get; set; } = Visibility.Collapsed;

        public Visibility OddPageFocusVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// The empty-slot border starts hidden; SetBackBorderVisibility shows it for a slot with no
        /// page.
        /// </summary>
        public Visibility IsEvenPageBackBorderVisibility { get; set; } = Visibility.Hidden;

        public Visibility IsOddPageBackBorderVisibility { get; set; } = Visibility.Hidden;

        /// <summary>
        /// Index 1 is the 100 level: item width 230 and height 170.
        /// </summary>
        public double ItemWidth75 {  get => ItemSize(0).Width; }
        public double ItemWidth100 { get => ItemSize(1).Width; }
        public double ItemWidth125 { get => ItemSize(2).Width; }
        public double ItemWidth150 { get => ItemSize(3).Width; }
        public double ItemWidth200 { get => ItemSize(4).Width; }
        public double ItemHeight75 { get => ItemSize(0).Height; }
        public double ItemHeight100 { get => ItemSize(1).Height; }
        public double ItemHeight125 { get => ItemSize(2).Height; }
        public double ItemHeight150 { get => ItemSize(3).Height; }
        public double ItemHeight200 { get => ItemSize(4).Height; }

        public double ThumbnailWidth75 { get => ThambnailWidth(0); }
        public double ThumbnailWidth100 { get => ThambnailWidth(1); }
        public double ThumbnailWidth125 { get => ThambnailWidth(2); }
        public double ThumbnailWidth150 { get => ThambnailWidth(3); }
        public double ThumbnailWidth200 { get => ThambnailWidth(4); }
        public double ThumbnailHeight75 { get => ThambnailHeight(0); }
        public double ThumbnailHeight100 { get => ThambnailHeight(1); }
        public double ThumbnailHeight125 { get => ThambnailHeight(2); }
        public double ThumbnailHeight150 { get => ThambnailHeight(3); }
        public double ThumbnailHeight200 { get => ThambnailHeight(4); }

        /// <summary>
        /// These lists are null after the parameterless constructor, so the size getters fail on
        /// such an instance.
        /// </summary>
        private List<Size> ItemSizelist { get; set; }

        private List<double> ThumbnailWidthList { get; set; }

        private List<double> ThumbnailHeightList { get; set; }

        /// <summary>
        /// Used as a bare accumulator. Only ids, thumbnails and flags are set on it, and no size is
        /// read.
        /// </summary>
        public PageListFile()
        {

        }

        public PageListFile(string evenPageId, string oddPageId, BitmapSource evenThumbnail,
                                        BitmapSource oddThumbnail, bool isEvenPageSelected, bool isOddPageSelected,bool isVertical)
        {
            EvenPageId = evenPageId;
            OddPageId = oddPageId;
            EvenThumbnail = evenThumbnail;
            OddThumbnail = oddThumbnail;
            IsEvenPageSelected = isEvenPageSelected;
            IsOddPageSelected = isOddPageSelected;
            
            // When both flags are true, only the even slot gets its focus frame. The odd flag
            // stays true, but its frame stays collapsed.
            if(IsEvenPageSelected)
            {
                SelectEvenPage();
            }
            else if(IsOddPageSelected)
            {
                SelectOddPage();
            }
            // Must run inside the constructor, because the bound size properties read these lists.
            SetThumbnailSize(isVertical);
        }

        /// <summary>
        /// 画像サイズ設定
        /// </summary>
        private void SetThumbnailSize(bool isVertical)
        {
            // Item sizes are the same for both orientations. Only thumbnail heights depend on it.
            ItemSizelist = new List<Size> {
                new Size(172.5,127.5),new Size(230.0,170.0),new Size(287.5,212.5),new Size(345.0,255.0),new Size(460.0,340.0)
            };

            ThumbnailWidthList = new List<double>
            {
                75,100,125,150,200
            };

            if (isVertical)
            {
                // Vertical pages are taller than they are wide: at the 100 level the thumbnail is
                // 100 by 125, against 100 by 75 for horizontal pages.
                ThumbnailHeightList = new List<double>
                {
                    97.5,125.0,156.25,187.5,250.0
                };
            }
            else
            {
                ThumbnailHeightList = new List<double>
                {
                    52.5,75.0,93.75,112.5,150.0
                };
            }
        }

        /// <summary>
        /// 指定した番号のアイテムサイズを返却
        /// </summary>
        /// <returns>ItemSize</returns>
        public Size ItemSize(int index)
        {
            // A negative index returns default(Size), which is 0 by 0.
            if (index >= 0 && index <= ItemSizelist.Count())
            {
                return ItemSizelist[index];
            }

            return default(Size);
        }

        /// <summary>
        /// 指定した番号のサムネイルの幅を返却
        /// </summary>
        public double ThambnailWidth(int index)
        {
            if (index >= 0 && index <= ThumbnailWidthList.Count())
            {
                return ThumbnailWidthList[index];
            }

            return 0;
        }

        /// <summary>
        /// 指定した番号のサムネイルの高さを返却
        /// </summary>
        public double ThambnailHeight(int index)
        {
            if (index >= 0 && index <= ThumbnailHeightList.Count())
            {
                return ThumbnailHeightList[index];
            }

            return 0;
        }

        public void SelectEvenPage()
        {
            IsEvenPageSelected = true;
            EvenPageFocusVisibility = Visibility.Visible;
        }

        public void SelectOddPage()
        {
            IsOddPageSelected = true;
            OddPageFocusVisibility = Visibility.Visible;
        }

        /// <summary>
        /// A slot whose id is null gets a visible border, marking the empty half of a row.
        /// </summary>
        public void SetBackBorderVisibility()
        {
            if (EvenPageId == null)
            {
                IsEvenPageBackBorderVisibility = Visibility.Visible;
            }
            if (OddPageId == null)
            {
                IsOddPageBackBorderVisibility = Visibility.Visible;
            }
        }

        public void UnSelectPage()
        {
            IsEvenPageSelected = false;
            IsOddPageSelected = false;
            EvenPageFocusVisibility = Visibility.Collapsed;
            OddPageFocusVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears data and selection flags only. The visibility values are left unchanged, which is
        /// enough because the accumulator passes only data and flags on to new rows.
        /// </summary>
        public void AllClear()
        {
            EvenPageId = null;
            OddPageId = null;
            EvenThumbnail = null;
            OddThumbnail = null;
            IsEvenPageSelected = false;
            IsOddPageSelected = false;
        }
    }
}
