// Stand-in for epc.PicClr, the printer vendor's driver interface (PicClr.dll), which is not in this
// repository. It binds to an installed print queue and answers from a small
// fixed table of paper sources, page sizes, media types, qualities, margins and duplex modes; the
// printing geometry comes from the chosen page, margin and quality.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;

namespace epc
{
    public class PicClr : IDisposable
    {
        public class PrinterType
        {
            public int lPrinterYear;
        }

        public class PrintingInfo
        {
            public Size xyPaperSize;
            public Size xyRealPaperSize;
            public Size xyResolution;
            public Size xyRealResolution;
            public Size xyCenterForCDR;
            public int PhysicalOffsetX;
            public int PhysicalOffsetY;
        }

        private class Item
        {
            public int Id;
            public string Name;
            public double Width;
            public double Height;
            public bool Borderless;
            public bool Duplex;
        }

        private const int SOURCE_AUTO = 7;
        private const int SOURCE_DISC = 4;
        private const int PAGE_A4 = 9;
        private const int MEDIA_PLAIN = 1;
        private const int POSTCARD_ADDRESS_MEDIA = 340;
        private const int QUALITY_DRAFT = 3;
        private const int QUALITY_HIGH = 2;
        private const int DUPLEX_OFF = 1;
        private const int DUPLEX_AUTO = 2;
        private const int BINDING_TOP = 3;
        private const int MODEL_YEAR = 2020;
        private const double MARGIN_MM = 3;
        private const double DISC_CENTER_TOP_MM = 63;

        private static readonly Item[] Sources =
        {
            new Item { Id = SOURCE_AUTO, Name = "Auto Select" },
            new Item { Id = SOURCE_DISC, Name = "CD/DVD Tray" },
        };

        // Width and Height in millimetres.
        private static readonly Item[] Pages =
        {
            new Item { Id = PAGE_A4, Name = "A4 210 x 297 mm", Width = 210, Height = 297, Borderless = true, Duplex = true },
            new Item { Id = 1, Name = "Letter 8 1/2 x 11 in", Width = 215.9, Height = 279.4, Borderless = true, Duplex = true },
            new Item { Id = 5, Name = "Legal 8 1/2 x 14 in", Width = 215.9, Height = 355.6 },
            new Item { Id = 11, Name = "A5 148 x 210 mm", Width = 148, Height = 210, Borderless = true, Duplex = true },
            new Item { Id = 13, Name = "B5 182 x 257 mm", Width = 182, Height = 257, Duplex = true },
            new Item { Id = 260, Name = "A6 105 x 148 mm", Width = 105, Height = 148, Borderless = true },
            new Item { Id = 281, Name = "L 89 x 127 mm", Width = 89, Height = 127, Borderless = true },
            new Item { Id = 284, Name = "2L 127 x 178 mm", Width = 127, Height = 178, Borderless = true },
            new Item { Id = 285, Name = "KG 102 x 152 mm", Width = 102, Height = 152, Borderless = true },
            new Item { Id = 268, Name = "8 x 10 in", Width = 203.2, Height = 254, Borderless = true },
            new Item { Id = 306, Name = "Hi-Vision 102 x 181 mm", Width = 102, Height = 181, Borderless = true },
            new Item { Id = 297, Name = "Card 54 x 86 mm", Width = 54, Height = 86, Borderless = true },
            new Item { Id = 298, Name = "Name Card 55 x 91 mm", Width = 55, Height = 91, Borderless = true },
            new Item { Id = 263, Name = "Postcard 100 x 148 mm", Width = 100, Height = 148, Borderless = true },
            new Item { Id = 264, Name = "Return Postcard 200 x 148 mm", Width = 200, Height = 148, Borderless = true },
        };

        // Duplex marks the media that duplex allows.
        private static readonly Item[] Media =
        {
            new Item { Id = MEDIA_PLAIN, Name = "Plain Paper", Duplex = true },
            new Item { Id = 325, Name = "Photo Paper Glossy" },
            new Item { Id = 329, Name = "Photo Paper Semi-Gloss" },
            new Item { Id = POSTCARD_ADDRESS_MEDIA, Name = "Postcard (Address Side)" },
            new Item { Id = 449, Name = "Double-Sided Photo Paper Glossy", Duplex = true },
            new Item { Id = 450, Name = "Double-Sided Photo Paper Semi-Gloss", Duplex = true },
        };

        private static readonly Item[] DiscMedia =
        {
            new Item { Id = 283, Name = "CD/DVD Label" },
            new Item { Id = 335, Name = "CD/DVD Premium Surface" },
            new Item { Id = 451, Name = "ID Card (Bordered)" },
            new Item { Id = 452, Name = "ID Card (Borderless)" },
        };

        private static readonly Item[] Qualities =
        {
            new Item { Id = QUALITY_DRAFT, Name = "Draft" },
            new Item { Id = 1, Name = "Standard" },
            new Item { Id = QUALITY_HIGH, Name = "High" },
        };

        private static readonly Item[] Duplexes =
        {
            new Item { Id = DUPLEX_OFF, Name = "Off" },
            new Item { Id = DUPLEX_AUTO, Name = "Auto" },
            new Item { Id = 3, Name = "Manual" },
        };

        private static readonly int[] PostcardPages = { 263, 264 };

        private string _printerName;
        private string _error = "";
        private int _sourceId;
        private int _margins;
        private int _pageId;
        private int _mediaId;
        private int _qualityId;
        private int _duplexId;
        private int _bindingPositionId;

        /// <summary>
        /// 0 when the queue exists; the settings then return to the driver
        /// defaults. Otherwise nonzero, and GetErrorString tells why.
        /// </summary>
        public int PrinterSpecifies(string printerName)
        {
            try
            {
                using (var server = new LocalPrintServer())
                using (server.GetPrintQueue(printerName))
                {
                }
            }
            catch (Exception e) when (e is PrintQueueException || e is ArgumentException)
            {
                return Fail(1, e.Message);
            }
            _printerName = printerName;
            _error = "";
            _sourceId = SOURCE_AUTO;
            _margins = 1;
            _pageId = PAGE_A4;
            _mediaId = MEDIA_PLAIN;
            _qualityId = 1;
            _duplexId = DUPLEX_OFF;
            _bindingPositionId = 1;
            return 0;
        }

        public PrinterType GetPrinterType()
        {
            return new PrinterType { lPrinterYear = _printerName == null ? 0 : MODEL_YEAR };
        }

        public string GetErrorString()
        {
            return _error;
        }

        public int[] GetSourceIds() => Ids(_printerName == null ? new Item[0] : Sources);
        public int GetSourceId() => _sourceId;
        public string GetSourceName(int id) => Name(Sources, id);

        /// <summary>
        /// Margin, page and media that the new source lacks fall back to its first ones, and duplex
        /// turns off where it can't be had.
        /// </summary>
        public void SetSourceId(int id)
        {
            if (!Accept(GetSourceIds(), id, "paper source"))
                return;
            _sourceId = id;
            if (!GetEnableMargins().Contains(_margins))
                _margins = GetEnableMargins()[0];
            if (!GetAllPageIds().Contains(_pageId))
                _pageId = GetAllPageIds()[0];
            if (!GetAllMediaIds().Contains(_mediaId))
                _mediaId = GetAllMediaIds()[0];
            if (!GetEnableDuplexIds().Contains(_duplexId))
                _duplexId = DUPLEX_OFF;
        }

        public int GetMargins() => _margins;

        /// <summary>
        /// 0 borderless, 1 with margins. The disc tray prints with margins only.
        /// </summary>
        public int[] GetEnableMargins()
        {
            if (_printerName == null)
                return new int[0];
            return _sourceId == SOURCE_DISC ? new[] { 1 } : new[] { 0, 1 };
        }

        /// <summary>
        /// Borderless turns duplex off.
        /// </summary>
        public void SetMargins(int margins)
        {
            if (!Accept(GetEnableMargins(), margins, "margin setting"))
                return;
            _margins = margins;
            if (!GetEnableDuplexIds().Contains(_duplexId))
                _duplexId = DUPLEX_OFF;
        }

        public int[] GetAllPageIds()
        {
            if (_printerName == null)
                return new int[0];
            return _sourceId == SOURCE_DISC ? new[] { PAGE_A4 } : Ids(Pages);
        }

        /// <summary>
        /// Borderless narrows the pages to those printed edge to edge, duplex to those it can turn.
        /// </summary>
        public int[] GetEnablePageIds()
        {
            return Pages.Where(page => GetAllPageIds().Contains(page.Id)
                    && (_margins == 1 || page.Borderless)
                    && (_duplexId == DUPLEX_OFF || page.Duplex))
                .Select(page => page.Id).ToArray();
        }

        public int GetPageId() => _pageId;
        public string GetPageName(int id) => Name(Pages, id);

        public void SetPageId(int id)
        {
            if (Accept(GetAllPageIds(), id, "page size"))
                _pageId = id;
        }

        public int[] GetAllMediaIds()
        {
            if (_printerName == null)
                return new int[0];
            return Ids(_sourceId == SOURCE_DISC ? DiscMedia : Media);
        }

        /// <summary>
        /// The address side of a postcard only on postcards; duplex narrows the rest.
        /// </summary>
        public int[] GetEnableMediaIds()
        {
            if (_sourceId == SOURCE_DISC)
                return GetAllMediaIds();
            return Media.Where(media => GetAllMediaIds().Contains(media.Id)
                    && (media.Id != POSTCARD_ADDRESS_MEDIA || PostcardPages.Contains(_pageId))
                    && (_duplexId == DUPLEX_OFF || media.Duplex))
                .Select(media => media.Id).ToArray();
        }

        public int GetMediaId() => _mediaId;
        public string GetMediaName(int id) => Name(Media.Concat(DiscMedia), id);

        public void SetMediaId(int id)
        {
            if (Accept(GetAllMediaIds(), id, "media type"))
                _mediaId = id;
        }

        /// <summary>
        /// Draft only on plain paper.
        /// </summary>
        public int[] GetEnableQualityIds()
        {
            if (_printerName == null)
                return new int[0];
            return Ids(Qualities).Where(id => id != QUALITY_DRAFT || _mediaId == MEDIA_PLAIN).ToArray();
        }

        public string GetQualityName(int id) => Name(Qualities, id);

        public void SetQualityId(int id)
        {
            if (Accept(Ids(Qualities), id, "print quality"))
                _qualityId = id;
        }

        public int[] GetAllDuplexIds() => _printerName == null ? new int[0] : Ids(Duplexes);

        /// <summary>
        /// Duplex needs the automatic feeder and margins.
        /// </summary>
        public int[] GetEnableDuplexIds()
        {
            if (_printerName == null)
                return new int[0];
            return _sourceId == SOURCE_AUTO && _margins == 1 ? Ids(Duplexes) : new[] { DUPLEX_OFF };
        }

        public int GetDuplexId() => _duplexId;

        public void SetDuplexId(int id)
        {
            if (Accept(GetAllDuplexIds(), id, "duplex setting"))
                _duplexId = id;
        }

        /// <summary>
        /// 1 left, 2 right, 3 top, 4 bottom.
        /// </summary>
        public void SetBindingPositionId(int id)
        {
            if (Accept(new[] { 1, 2, 3, 4 }, id, "binding position"))
                _bindingPositionId = id;
        }

        /// <summary>
        /// Writes the duplex setting into the queue's user print ticket (starting from the queue's
        /// default one when the user has none). Manual duplex prints one side at a time, so the
        /// driver prints it one-sided. A refusal is kept for GetErrorString.
        /// </summary>
        public void SetToDriver()
        {
            if (_printerName == null)
                return;
            try
            {
                using (var server = new LocalPrintServer())
                using (var queue = server.GetPrintQueue(_printerName))
                {
                    var ticket = queue.UserPrintTicket ?? queue.DefaultPrintTicket;
                    ticket.Duplexing = _duplexId != DUPLEX_AUTO
                        ? Duplexing.OneSided
                        : (_bindingPositionId == BINDING_TOP ? Duplexing.TwoSidedShortEdge : Duplexing.TwoSidedLongEdge);
                    queue.UserPrintTicket = ticket;
                    queue.Commit();
                }
            }
            catch (PrintSystemException e)
            {
                Fail(4, e.Message);
            }
        }

        /// <summary>
        /// Sizes and offsets in dots of the quality's resolution: 360 dpi draft, 720 standard, 1440
        /// high. With margins the printable area is inset on every side by the physical offset;
        /// borderless prints the whole sheet. The disc centre sits in the middle of the page width.
        /// </summary>
        public PrintingInfo GetPrintingInfo()
        {
            var page = Pages.FirstOrDefault(p => p.Id == _pageId);
            if (_printerName == null || page == null)
                return null;
            int dpi = _qualityId == QUALITY_DRAFT ? 360 : (_qualityId == QUALITY_HIGH ? 1440 : 720);
            var paper = new Size(Dots(page.Width, dpi), Dots(page.Height, dpi));
            int offset = _margins == 1 ? Dots(MARGIN_MM, dpi) : 0;
            return new PrintingInfo
            {
                xyPaperSize = paper,
                xyRealPaperSize = paper,
                xyResolution = new Size(dpi, dpi),
                xyRealResolution = new Size(dpi, dpi),
                xyCenterForCDR = new Size(paper.Width / 2, Dots(DISC_CENTER_TOP_MM, dpi)),
                PhysicalOffsetX = offset,
                PhysicalOffsetY = offset
            };
        }

        public void Dispose()
        {
            _printerName = null;
        }

        /// <summary>
        /// Each setting call leaves the message of its own refusal, or none.
        /// </summary>
        private bool Accept(int[] ids, int id, string what)
        {
            _error = "";
            if (ids.Contains(id))
                return true;
            Fail(3, "The " + what + " " + id + " is not available with the current settings.");
            return false;
        }

        private int Fail(int code, string message)
        {
            _error = message;
            return code;
        }

        private static int Dots(double mm, int dpi) => (int)Math.Round(mm / 25.4 * dpi);

        private static int[] Ids(Item[] items) => items.Select(item => item.Id).ToArray();

        private static string Name(IEnumerable<Item> items, int id) =>
            items.FirstOrDefault(item => item.Id == id)?.Name ?? "";
    }
}
