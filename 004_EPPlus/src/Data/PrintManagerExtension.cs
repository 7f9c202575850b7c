/*
 * Runs one print on top of the selection held by PrintManager. PreparePrint pushes the settings to
 * _pic and caches the driver's printing info. MakePrintingCanvas places the user's canvas on a
 * sheet-sized canvas, CreatePrintPageContent turns that into a fixed page scaled to the paper, and
 * PerformPrint writes the document to the queue. FinishPrint or AbortPrint then clears the cached
 * state; until PreparePrint succeeds, the canvas, page and print methods throw
 * InvalidOperationException. Canvases use 360 units per inch, fixed pages 96.
 */
using epc;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using EPPlus.Data;
using EPPlus.Util;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace EPPlus.Data
{
    partial class PrintManager
    {
        /// <summary>
        /// Constant true; no printer or setting is checked.
        /// </summary>
        internal bool   IsCompositeImagePrintSupported {
            get { return true; }
        }

        /// <summary>
        /// Thrown by PreparePrint in place of whatever failed, so the original exception is not
        /// carried along.
        /// </summary>
        [Serializable]
        internal class PreparePrintException : Exception
        {
            public PreparePrintException()
            {
            }

            public PreparePrintException(string message) : base(message)
            {
            }
        }

        [Serializable]
        internal class PrintCanceledException : Exception
        {
            public PrintCanceledException()
            {
            }

            public PrintCanceledException(string message) : base(message)
            {
            }
        }

        private enum ColorManagement
        {
            DCM_DEFAULT = 1,
            DCM_NONE = 2,
            PIM_LUT = 3,
            DCM_APF = 4,
            DCM_AUTO = 5,
            APF_LUT = 6,
            ADOBERGB = 7,
            DCM_EC = 8,
            EC_LUT = 9,
            APF_FILM = 10,
            EPSTD_LUT = 11,
            GRPH_LUT = 12,
            APF_HIGH_COLORISTIC = 15,
        }

        /// <summary>
        /// Printing info cached by PreparePrint. Null means no print is prepared.
        /// </summary>
        private PicClr.PrintingInfo _printingInfo = null;
        /// <summary>
        /// _prtDebugPrintDirPath is set only when debug printing is on. While it is non-null,
        /// PerformPrint also saves each job as a numbered XPS file there.
        /// </summary>
        private int _prtDebugPrintJobCount = 0;
        private string _prtDebugPrintDirPath;

        internal void PreparePrint()
        {
            _logUtil.I("S");

            try
            {
                //証跡
                _logUtil.I("Pic.PrinterSpecifies.S (" + PrinterTypeValue + ")");
                _pic.PrinterSpecifies(PrinterTypeValue);
                _logUtil.I("Pic.PrinterSpecifies.E");
                _logUtil.I("Pic.SetSourceId.S (" + PaperFeederValue + ")");
                _pic.SetSourceId(PaperFeederValue);
                _logUtil.I("Pic.SetSourceId.E");
                // Borderless jobs switch to the source's borderless id; disc-tray jobs keep the
                // plain id. The source must be in PaperFeeders, or First throws and the failure
                // becomes PreparePrintException.
                if (IsBorderless && !IsDiscTrayPrintFunction)
                {
                    _pic.SetSourceId(PaperFeeders
                        .First(feeder => feeder.Value == PaperFeederValue)
                        .BorderlessValue);
                }
                // Margin 0 for borderless and 1 otherwise, but ID card jobs always use 1.
                int margins = (IsBorderless) ? 0 : 1;
                margins = (IsIDCardFunction) ? 1 : margins;
                _pic.SetMargins(margins);
                _pic.SetPageId(MediaCategoryValue);
                _pic.SetMediaId(MediaTypeValue);
                _pic.SetQualityId(PrintQualityValue);
                // The duplex and binding ids are sent only to printers that have duplex modes.
                if (IsTwoSidePrintSupported())
                {
                    SetTwoSideValueToPIC(TwoSidePrintValue);
                }
                _logUtil.I("Pic.GetPrintingInfo.S");
                _printingInfo = _pic.GetPrintingInfo();
                _logUtil.I("Pic.GetPrintingInfo.E");
                if (_printingInfo == null)
                {
                    throw new Exception();
                }
            }
            catch
            {
                throw new PreparePrintException();
            }

            _prtDebugPrintJobCount = 0;
            if (AppConfig.GetInstance().IsDebugPrint)
            {
                _logUtil.I("DebugPrint is ON.");

                // Each prepared print gets its own folder, named with the current time down to
                // milliseconds.
                _prtDebugPrintDirPath = Path.Combine(AppConfig.GetDebugDirPath(), "XPS_"
                    + DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture));
                Directory.CreateDirectory(_prtDebugPrintDirPath);
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Pushes the settings PreparePrint gave _pic to the driver, then writes the document to
        /// the selected queue as one job of Pages copies. A cancel request is checked after each
        /// written page; the result's Cancelled reports it. A writing error is thrown to the caller.
        /// </summary>
        internal Task<WritingCompletedEventArgs> PerformPrint(FixedDocument printDocument, bool isApfApplied, bool isVerticalLayout)
        {
            _logUtil.I("S (isApfApplied = " + isApfApplied + ", isVerticalLayout = " + isVerticalLayout + ")");

            if (_printingInfo == null)
            {
                throw new InvalidOperationException();
            }

            _pic.SetToDriver();

            // Debug output: each job is also written as an XPS file in the folder PreparePrint made.
            if (_prtDebugPrintDirPath != null)
            {
                _prtDebugPrintJobCount++;
                string xpsPath = Path.Combine(_prtDebugPrintDirPath, _prtDebugPrintJobCount + ".xps");
                using (XpsDocument xpsDocument = new XpsDocument(xpsPath, FileAccess.ReadWrite))
                {
                    XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(printDocument);
                }
            }

            // The queue is opened after SetToDriver, so its default tickets carry the driver
            // settings. UserPrintTicket is null when the user has none of their own.
            PrintServer server = new PrintServer();
            PrintQueue queue = server.GetPrintQueue(PrinterTypeValue);
            queue.CurrentJobSettings.Description = JobName;

            PrintTicket ticket = queue.UserPrintTicket ?? queue.DefaultPrintTicket;
            ticket.CopyCount = Pages;
            // Horizontal layouts are laid out with width and height swapped.
            ticket.PageOrientation = isVerticalLayout ? PageOrientation.Portrait : PageOrientation.Landscape;
            // The paper PreparePrint chose, in 1/96 inch as CreatePrintPageContent lays it out, and
            // borderless when PreparePrint gave the driver no margins.
            ticket.PageMediaSize = new PageMediaSize(_printingInfo.xyPaperSize.Width * 96 / _printingInfo.xyResolution.Width,
                _printingInfo.xyPaperSize.Height * 96 / _printingInfo.xyResolution.Height);
            ticket.PageBorderless = _pic.GetMargins() == 0 ? PageBorderless.Borderless : PageBorderless.None;

            // The task completes from WritingCompleted rather than when WriteAsync returns,
            // because the write continues asynchronously.
            var completion = new TaskCompletionSource<WritingCompletedEventArgs>();
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(queue);
            writer.WritingProgressChanged += (sender, e) =>
            {
                if (IsCanceled)
                {
                    writer.CancelAsync();
                }
            };
            writer.WritingCompleted += (sender, e) =>
            {
                _logUtil.I("WritingCompleted (Cancelled = " + e.Cancelled + ")");
                // Queue and server are disposed only here, after the write ends, because the
                // writer uses them until then.
                queue.Dispose();
                server.Dispose();
                if (e.Error != null)
                {
                    completion.SetException(e.Error);
                }
                else
                {
                    completion.SetResult(e);
                }
            };
            writer.WriteAsync(printDocument, ticket);

            _logUtil.I("E");
            return completion.Task;
        }

        internal void FinishPrint(bool isColorManagementEnabled, bool isVerticalLayout)
        {
            _logUtil.I("S");

            // The same cleanup as AbortPrint.
            ClearPrintUsedData();

            _logUtil.I("E");
        }

        internal void AbortPrint()
        {
            _logUtil.I("S");

            ClearPrintUsedData();

            _logUtil.I("E");
        }

        /// <summary>
        /// Drops the prepared info and debug folder. If a two-sided mode is selected, it then sends
        /// duplex off to the driver, so the driver is left in one-sided mode while
        /// TwoSidePrintValue keeps the user's choice.
        /// </summary>
        internal void ClearPrintUsedData()
        {
            _printingInfo = null;
            _prtDebugPrintJobCount = 0;
            _prtDebugPrintDirPath = null;

            GC.Collect();

            if (IsTwoSidePrintSupported()
            && TwoSidePrintValue != TwoSidePrintType.OFF
            )
            {
                SetTwoSideValueToPIC(TwoSidePrintType.OFF);
                _pic.SetToDriver();
            }
        }


        internal Canvas MakePrintingCanvas(Canvas canvas, bool isVerticalLayout)
        {
            _logUtil.I("S");

            if (_printingInfo == null)
            {
                throw new InvalidOperationException();
            }

            PicClr.PrintingInfo pi = _printingInfo;
            Size size = pi.xyPaperSize;
            Size res = pi.xyRealResolution;

            double offsetX = pi.PhysicalOffsetX;
            double offsetY = pi.PhysicalOffsetY;

            const double DPICM = PRINT_DPI;

            // Holds canvas units per driver dot, not a size. For example, 360 / 720 = 0.5 per dot.
            Size paperSize = new Size(DPICM / res.Width, DPICM / res.Height);

            Canvas printingCanvas = new Canvas();
            printingCanvas.Background = Brushes.White.Clone();

            // Disc labels, jackets and test prints keep a plain white sheet. Otherwise the canvas
            // background is copied to the whole sheet, covering areas outside the canvas too.
            if (canvas.Background != null
            && IsDiskLabel == false 
            && IsDiskJacket == false
            && IsTestPrinting == false
            )
            {
                printingCanvas.Background = canvas.Background.Clone();
            }

            double width = size.Width * paperSize.Width;
            double height = size.Height * paperSize.Height;

            // For a horizontal layout the sheet is built with width and height swapped.
            printingCanvas.Width = isVerticalLayout ? width : height;
            printingCanvas.Height = isVerticalLayout ? height : width;

            // Don't move!
            printingCanvas.Children.Add(canvas);

            // Borderless
            if (IsBorderless
                && IsDiskLabel == false
                && IsDiskJacket == false
                && IsIDCardFunction == false
                )
            {
                // Moves the content up and left by the physical offset converted to canvas units,
                // with the axes swapped for horizontal layouts. The background brush gets the same
                // transform so it stays aligned with the content.
                double widthOffset = offsetX * paperSize.Width * -1;
                double heightOffset = offsetY * paperSize.Height * -1;

                TranslateTransform transform = new TranslateTransform
                {
                    X = isVerticalLayout ? widthOffset : heightOffset,
                    Y = isVerticalLayout ? heightOffset : widthOffset
                };

                canvas.RenderTransform = transform;
                if (printingCanvas.Background != null)
                    printingCanvas.Background.Transform = transform;
            }

            // DiskLabel
            if (IsDiskLabel == true)
            {
                // The disc centre comes from the driver in dots and is scaled to canvas units; the
                // canvas is centred on it.
                Size center = pi.xyCenterForCDR;
                center.Width *= paperSize.Width;
                center.Height *= paperSize.Height;

                double xOffset = ScreenUtil.MM2PX(AppConfig.GetDiscHorizontalOffset());
                // The configured offsets are in millimetres. xOffset is added, while yOffset is
                // subtracted, so a positive vertical offset moves the label up.
                double yOffset = ScreenUtil.MM2PX(AppConfig.GetDiscVerticalOffset());

                double left = center.Width - canvas.Width / 2 + xOffset;
                double top = center.Height - canvas.Height / 2 - yOffset;

                Canvas.SetLeft(canvas, left);
                Canvas.SetTop(canvas, top);
            }
            // DiskJacket
            else if(IsDiskJacket == true)
            {
                // isVertical is true for a canvas wider than tall. Such a canvas is centred on the
                // whole sheet; otherwise it is centred within the left half of the sheet.
                bool isVertical = (canvas.Width > canvas.Height);
                double left = 0;
                double top = 0;

                if (isVertical)
                {
                    left = (printingCanvas.Width - canvas.Width) / 2;
                    top = (printingCanvas.Height - canvas.Height) / 2;
                }
                else
                {
                    left = ((printingCanvas.Width / 2) - canvas.Width) / 2;
                    top = (printingCanvas.Height - canvas.Height) / 2;
                }

                Canvas.SetLeft(canvas, left);
                Canvas.SetTop(canvas, top);

                if (IsCutoffLine)
                {
                    // Dashed frame drawn one unit outside the jacket on every side, so it does not
                    // cover the artwork.
                    Rectangle borderlineFrame = new Rectangle()
                    {
                        Width = canvas.Width + 2,
                        Height = canvas.Height + 2,
                        StrokeDashArray = new DoubleCollection(new[] { 8.0, 16.0 }),
                        StrokeThickness = 1,
                        Stroke = AppConfig.DiskJacketCutoffLineBrush
                    };

                    Canvas.SetLeft(borderlineFrame, left - 1);
                    Canvas.SetTop(borderlineFrame, top - 1);

                    printingCanvas.Children.Add(borderlineFrame);
                }
            }
            // TestPrinting
            else if (IsTestPrinting == true)
            {
                // About Offset
                double offsetCanvasX = 0;
                double offsetCanvasY = 0;

                // Test prints start at the physical offset, except for ID cards, which start at
                // the sheet origin.
                if (!IsIDCardFunction)
                {
                    offsetCanvasX = offsetX * paperSize.Width;
                    offsetCanvasY = offsetY * paperSize.Height;
                }


                Canvas.SetLeft(canvas, offsetCanvasX);
                Canvas.SetTop(canvas, offsetCanvasY);
            }
            _logUtil.I("E");
            return printingCanvas;
        }

        /// <summary>
        /// Wraps a sheet canvas into one fixed page sized to the paper in 1/96 inch, and scales the
        /// content to fill it with a Viewbox. isVerticalLayout swaps the page's width and height;
        /// isRotatePrint turns the content by 90 degrees.
        /// </summary>
        internal PageContent CreatePrintPageContent(Canvas canvas, bool isVerticalLayout, bool isRotatePrint = false)
        {
            _logUtil.I("S");

            if (_printingInfo == null)
            {
                throw new InvalidOperationException();
            }

            PicClr.PrintingInfo pi = _printingInfo;
            Size size = pi.xyPaperSize;
            Size res = pi.xyResolution;

            double width;
            double height;

            FrameworkElement child = null;

            // When OsUtil.IsMoreThanWindows10 holds and the canvas has no blur item, the canvas
            // itself is placed on the page, keeping vector content. Otherwise it is rendered to a
            // 96-dpi bitmap of its own size, and the bitmap is printed instead.
            if (OsUtil.IsMoreThanWindows10() && !ContainsBlurItem(canvas))
            {
                width = canvas.Width;
                height = canvas.Height;
                child = canvas;
            }
            else
            {
                RenderTargetBitmap bmp = new RenderTargetBitmap(
                    (int)canvas.Width,
                    (int)canvas.Height,
                     96,
                     96,
                     PixelFormats.Pbgra32);

                bmp.Render(canvas);

                Image image = new Image
                {
                    Source = bmp,
                    Width = bmp.Width,
                    Height = bmp.Height
                };

                width = bmp.Width;
                height = bmp.Height;
                child = image;

                GC.Collect();
            }

            Viewbox viewbox = new Viewbox();

            // Fixed pages are measured in 1/96 inch. For example, a paper 2976 dots wide at a
            // driver resolution of 360 gives 2976 × 96 / 360 = 793.6.
            const double DPICM = 96;
            double xrate = DPICM / res.Width;
            double yrate = DPICM / res.Height;

            double w = size.Width * xrate;
            double h = size.Height * yrate;

            viewbox.Width = isVerticalLayout ? w : h;
            viewbox.Height = isVerticalLayout ? h : w;

            Grid grid = new Grid();
            grid.Width = width;
            grid.Height = height;
            grid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

            grid.Children.Add(child);

            // LayoutTransform, unlike RenderTransform, takes part in layout, so the Viewbox scales
            // the rotated grid with its width and height swapped.
            if (isRotatePrint)
            {
                RotateTransform transform = new RotateTransform
                {
                    Angle = 90
                };

                grid.LayoutTransform = transform;
            }

            viewbox.Child = grid;

            Size availableSize = new Size(viewbox.Width, viewbox.Height);
            // The elements are not shown in any window, so Measure, Arrange and UpdateLayout are
            // called explicitly to lay them out before the page is written.
            viewbox.Measure(availableSize);
            viewbox.Arrange(new Rect(availableSize));
            viewbox.UpdateLayout();

            PageContent pageContent = new PageContent();
            FixedPage fixedPage = new FixedPage();
            fixedPage.Width = viewbox.Width;
            fixedPage.Height = viewbox.Height;
            fixedPage.Children.Add(viewbox);
            pageContent.Child = fixedPage;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            _logUtil.I("E");

            return pageContent;
        }

        /// <summary>
        /// キャンバスにブラーアイテムが含まれているか
        /// </summary>
        /// <param name="canvas"></param>
        /// <returns></returns>
        private bool ContainsBlurItem(Canvas canvas)
        {
            // Searches nested canvases recursively. Only children of type EditViewItemBase with a
            // Blur above 0 count.
            foreach (var child in canvas.Children)
            {
                // キャンバスがあれば下層も確認
                if (child is Canvas)
                {
                    if (ContainsBlurItem(child as Canvas))
                    {
                        return true;
                    }
                }
                    
                if (child is UI.EditViewItemBase && (child as UI.EditViewItemBase).Blur > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only A5_10mmMargine is handled, and it is true only for the two driver names listed
        /// below. Any other flag returns false.
        /// </summary>
        public bool IsModelDependedTarget(ModelDependedFlag mdFlag)
        {
            string drivername = SelectedPrinterDirverName;
            // A5　10mm切り捨て印刷の対象？
            if (mdFlag == ModelDependedFlag.A5_10mmMargine)
            {
                if (drivername.Equals("EPSON PF-70 Series") || drivername.Equals("EPSON PF-71 Series"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
