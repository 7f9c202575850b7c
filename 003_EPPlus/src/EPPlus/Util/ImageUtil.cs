/*
 * Reads, measures, decodes and converts image files with the WPF imaging classes. The size helpers
 * read only dimensions, and they swap width and height for EXIF orientations 6 and 8, which
 * GetImageOrientation takes from JPEG metadata. GetBitmapImageAsync chains the pieces on a task:
 * it reads the orientation and decodes a frozen BitmapImage through GetBitmapImage. If that fails,
 * it re-encodes the file as PNG in a fresh cache folder via FileCopyToLocal and SaveAsPng, loads
 * the copy, then deletes the folder. Other helpers check file signatures, compute decode scales
 * and sizes, and make chosen colors transparent before TIFF output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using global::EPPlus.Util;
using System.Threading.Tasks;
using System.Threading;

namespace EPPlus.Util
{
    class ImageUtil
    {
        /// <summary>
        /// Runs once before any ImageUtil member is used. It sets the process-wide minimum of
        /// thread-pool worker threads to WorkerThreadNum (8) and keeps the current I/O completion
        /// minimum; this affects every user of the pool, not only this class.
        /// </summary>
        static ImageUtil()
        {
            WorkerThreadNum = 8;

            AsyncImageThreadNum = 4;

            ThumbnailDecodePixelWidth = 300;

            int curThreadNum;
            int curThreadNumForIO;
            ThreadPool.GetMinThreads(out curThreadNum, out curThreadNumForIO);
            curThreadNum = WorkerThreadNum;
            ThreadPool.SetMinThreads(curThreadNum, curThreadNumForIO);
        }

        public static readonly int WorkerThreadNum;
        public static readonly int AsyncImageThreadNum;
        public static readonly int ThumbnailDecodePixelWidth;

        /// <summary>
        /// Calculate the scale of drawing when drawing an image in the specified size
        /// </summary>
        /// <param name="imgSize">Original image size</param>
        /// <param name="areaSize">Drawing size</param>
        /// <param name="ignoreOrientation">In the case of ignore orientation, the original and drawing aspect ratio matching is regardless of whether it is vertical or horizontal. If false, orientation must match.</param>
        internal static double CalculateReducedDecodeScale(Size imgSize, Size areaSize, bool ignoreOrientation = true)
        {
            double ow = 0;
            double oh = 0;

            if (ignoreOrientation)
            {
                // The > comparisons bind tighter than ==, so this tests whether image and area
                // share an orientation, with a square counting as portrait. If they do not, width
                // and height are swapped; for example, a 3000x4000 image for a 1000x800 area is
                // treated as 4000x3000.
                if (imgSize.Width > imgSize.Height == (areaSize.Width > areaSize.Height))
                {
                    ow = imgSize.Width;
                    oh = imgSize.Height;
                }
                else
                {
                    ow = imgSize.Height;
                    oh = imgSize.Width;
                }
            }
            else
            {
                ow = imgSize.Width;
                oh = imgSize.Height;
            }

            Size areaSizeAdj = areaSize;
            // Each area side is capped at 2900 before the scales are computed.
            double areaMaxSize = 2900;
            areaSizeAdj.Width = (areaSizeAdj.Width > 2900) ? areaMaxSize : areaSizeAdj.Width;
            areaSizeAdj.Height = (areaSizeAdj.Height > 2900) ? areaMaxSize : areaSizeAdj.Height;

            // Scale at the time of displaying.
            double scaleW = Math.Min(1, areaSizeAdj.Width / ow);
            double scaleH = Math.Min(1, areaSizeAdj.Height / oh);

            double limitedScale = 1;
            // Both scales are capped at 1, so the image is never enlarged, and the smaller scale
            // wins. For 4000x3000 into 1000x800, scaleW is 0.25 and scaleH about 0.267; 3000 x
            // 0.25 = 750 is at least 1, so 0.25 is returned. If the short side would fall below 1
            // pixel, 1/side is returned instead: 10000x2 into 100x100 gives scaleW 0.01, and since
            // 2 x 0.01 < 1 the result is 0.5.
            if (scaleW <= scaleH)
            {
                limitedScale = oh * scaleW >= 1 ? scaleW : 1 / oh;      // When decoding, if the value becomes 0 an exception occurs. 
            }
            else
            {
                limitedScale = ow * scaleH >= 1 ? scaleH : 1 / ow;      // When decoding, if the value becomes 0 an exception occurs. 
            }

            return limitedScale;
        }

        /// <summary>
        /// Determine if the image is readable
        /// </summary>
        public static bool CanReadImage(string filePath)
        {
            // Readable means the file opens for reading and BitmapFrame.Create accepts its stream.
            // Any exception, including a missing file, gives false.
            if (filePath == null)
            {
                return false;
            }

            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BitmapFrame.Create(fileStream);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculate the Int32Rect clamp region with scale
        /// </summary>
        internal static Int32Rect GetScaledInt32Rect(Int32Rect rect, double scale)
        {
            Int32Rect tmpRect = rect;
            // Each coordinate and side is scaled and floored on its own; for example, (10, 15,
            // 101, 51) at 0.5 becomes (5, 7, 50, 25). Nothing limits the result to an image's
            // bounds.
            tmpRect.X = (int)Math.Floor(tmpRect.X * scale);
            tmpRect.Y = (int)Math.Floor(tmpRect.Y * scale);
            tmpRect.Width = (int)Math.Floor(tmpRect.Width * scale);
            tmpRect.Height = (int)Math.Floor(tmpRect.Height * scale);

            return tmpRect;
        }

        /// <summary>
        /// Get the original size of the image
        /// </summary>
        internal static Size GetImageOrgSize(string filePath, ushort orientation)
        {
            Size imageSize = Size.Empty;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // DelayCreation defers decoding, and only the pixel dimensions are read. Any
                    // failure leaves Size.Empty as the result.
                    BitmapFrame bitmapFrame = BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                    // EXIF orientations 6 and 8 mean a quarter turn, so the stored width and
                    // height are swapped to give the displayed size.
                    if (orientation == 6 || orientation == 8)
                    {
                        imageSize = new Size(bitmapFrame.PixelHeight, bitmapFrame.PixelWidth);
                    }
                    else
                    {
                        imageSize = new Size(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
                    }
                }
            }
            catch
            {
            }

            return imageSize;
        }

        /// <summary>
        /// Get the original size of the image
        /// </summary>
        internal static Size GetImageOrgSize(string filePath)
        {
            Size imageSize = Size.Empty;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Unlike the overload above, this reads the orientation from the file itself.
                    // GetImageOrientation opens the file separately and gives 0 for non-JPEG
                    // files, so those keep their stored dimensions.
                    ushort orientation = GetImageOrientation(filePath);
                    BitmapFrame bitmapFrame = BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                    if (orientation == 6 || orientation == 8)
                    {
                        imageSize = new Size(bitmapFrame.PixelHeight, bitmapFrame.PixelWidth);
                    }
                    else
                    {
                        imageSize = new Size(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
                    }
                }
            }
            catch
            {
            }

            return imageSize;
        }

        /// <summary>
        /// Get the DPI size of the image
        /// </summary>
        internal static bool GetImageSize(string filePath, ushort orientation, out Size orgSize, out Size dpiSize)
        {
            Size imageSize = Size.Empty;
            Size dpiBaseImageSize = Size.Empty;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BitmapFrame bitmapFrame = BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                    if (orientation == 6 || orientation == 8)
                    {
                        imageSize = new Size(bitmapFrame.PixelHeight, bitmapFrame.PixelWidth);
                        // A BitmapFrame's Width and Height are in device-independent units derived
                        // from the image's DPI, so this second size differs from the pixel size
                        // when the DPI is not 96.
                        dpiBaseImageSize = new Size(bitmapFrame.Height, bitmapFrame.Width);
                    }
                    else
                    {
                        imageSize = new Size(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
                        dpiBaseImageSize = new Size(bitmapFrame.Width, bitmapFrame.Height);
                    }

                    // The throw sends an empty size to the catch below, which sets both outputs to
                    // Size.Empty and returns false, just as for any read error.
                    if ((imageSize == Size.Empty) || (dpiBaseImageSize == Size.Empty))
                    {
                        throw new Exception();
                    }

                    orgSize = imageSize;
                    dpiSize = dpiBaseImageSize;
                }
            }
            catch
            {
                orgSize = Size.Empty;
                dpiSize = Size.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the bit depth of the image
        /// </summary>
        internal static int GetBitPerPixel(string filePath)
        {
            int bitPerPixel = 0;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var bitmapFrame = BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    // 0 is returned when the file cannot be opened or decoded.
                    bitPerPixel = bitmapFrame.Format.BitsPerPixel;
                }
            }
            catch
            {
            }

            return bitPerPixel;
        }

        /// <summary>
        /// Is the file extension “.jpg” or “.jpeg”?
        /// </summary>
        internal static bool IsJpegFile(string filePath)
        {
            string fileExt = Path.GetExtension(filePath);
            // Both the extension and the content must match: the first two bytes, read big-endian,
            // must be the JPEG start-of-image marker 0xFFD8. A file shorter than two bytes makes
            // ConvertUSHORT throw, which returns false. FileShare.ReadWrite lets the check open
            // files that other processes have open for writing.
            if (!fileExt.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                && !fileExt.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                using (var binaryReader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    int header = ConvertUSHORT(binaryReader.ReadBytes(2));
                    return header == 0xFFD8;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Is the file extension "tiff" or "tif"?
        /// </summary>
        internal static bool IsTiffFile(string filePath)
        {
            string fileExt = Path.GetExtension(filePath);
            if (!fileExt.Equals(".tif", StringComparison.OrdinalIgnoreCase)
                && !fileExt.Equals(".tiff", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                using (var binaryReader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // The first two bytes are the TIFF byte-order mark, II or MM, and
                    // ConvertUSHORT uses it to read the version, which must be 42 (classic TIFF)
                    // or 43 (BigTIFF). For MM followed by bytes 00 2A, the bytes are reversed and
                    // read as 0x002A.
                    ushort endian = ConvertUSHORT(binaryReader.ReadBytes(2));
                    ushort tiff_ver = ConvertUSHORT(binaryReader.ReadBytes(2), endian);
                    return (tiff_ver == 0x002A || tiff_ver == 0x002B);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get the orientation of the jpeg file.
        /// </summary>
        internal static ushort GetImageOrientation(string filePath)
        {
            ushort orientation = 0;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // JpegBitmapDecoder throws for non-JPEG data, which the catch turns into 0.
                    // The result is also 0 when there is no metadata or no EXIF tag 274, the
                    // orientation tag.
                    var bitmapMetaData = (System.Windows.Media.Imaging.BitmapMetadata)new JpegBitmapDecoder(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0].Metadata;
                    if ((bitmapMetaData != null) && (bitmapMetaData.ContainsQuery("/app1/ifd/exif:{uint=274}")))
                    {
                        orientation = (ushort)bitmapMetaData.GetQuery("/app1/ifd/exif:{uint=274}");
                    }
                }
            }
            catch
            {
            }

            return orientation;
        }

        /// <summary>
        /// Reverses byteArray in place before BitConverter reads it. With endian 0 the bytes are
        /// read big-endian on any machine. With 0x4D4D (MM) they are always reversed, which reads
        /// big-endian on little-endian machines, and any other value, such as II, uses machine
        /// order. The cast keeps the bits, so bytes FF D8 give 0xFFD8 (65496) although ToInt16
        /// returns -40.
        /// </summary>
        internal static ushort ConvertUSHORT(byte[] byteArray, ushort endian = 0)
        {
            if (endian == 0)
            {
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(byteArray);
                }
            }
            else if (endian == 0x4D4D)
            {
                Array.Reverse(byteArray);
            }
            return (ushort)BitConverter.ToInt16(byteArray, 0);
        }

        /// <summary>
        /// Obtaining BitmapImage of path specified from where you specify Orientation.
        /// Specify BitmapMetadata as null in the no metadata scenario.
        /// </summary>
        internal static BitmapImage GetBitmapImage(string filePath, ushort orientation, int decodePixelWidth)
        {
            BitmapImage bitmapImage = null;
            try
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();

                // Orientation 3 rotates 180 degrees. For 6 and 8 the image rotates 90 or 270
                // degrees, and the size limit goes on DecodePixelHeight, the stored side that
                // becomes horizontal after the quarter turn. Other values decode unrotated, and a
                // decodePixelWidth of 0 or less decodes at full size.
                switch (orientation)
                {
                    case 3:
                        if (decodePixelWidth > 0)
                        {
                            bitmapImage.DecodePixelWidth = decodePixelWidth;
                        }
                        if (orientation == 3)
                        {
                            bitmapImage.Rotation = Rotation.Rotate180;
                        }
                        break;
                    case 6:
                    case 8:
                        if (decodePixelWidth > 0)
                        {
                            bitmapImage.DecodePixelHeight = decodePixelWidth;
                        }
                        bitmapImage.Rotation = (orientation == 6 ? Rotation.Rotate90 : Rotation.Rotate270);
                        break;
                    default:
                        if (decodePixelWidth > 0)
                        {
                            bitmapImage.DecodePixelWidth = decodePixelWidth;
                        }
                        break;
                }

                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // OnLoad reads the whole image during EndInit, before the using block closes
                    // the stream. Freeze makes the image read-only so other threads can use it.
                    // Any failure returns null.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = fileStream;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }
            }
            catch
            {
                bitmapImage = null;
            }

            return bitmapImage;
        }

        /// <summary>
        /// File copy to local temp folder.
        /// </summary>
        internal static string FileCopyToLocal(string srcFilePath)
        {
            /// <summary>
            /// Generates a random string.
            /// <param name="length">Length of string.</param>
            /// </summary>
            string GenerateRandomString(int length)
            {
                const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                var rand = new Random();
                return new string(Enumerable.Range(0, length).Select(_ => Chars[rand.Next(Chars.Length)]).ToArray());
            }

            // Character count (0-9, a-z, A-Z)
            var GameIdLength = 10;
            // Folder name
            string TemplateDirName = "Templates";

            string CacheDirPath = null;

            // A null or empty cache path returns an empty string, as do the folder and save
            // failures below; GetBitmapImageAsync treats empty as no copy.
            CacheDirPath = CacheManager.GetInstance().CacheDirPath;
            if (string.IsNullOrEmpty(CacheDirPath))
            {
                return string.Empty;
            }

            // make cache directory
            string cacheDirPath = Path.Combine(CacheDirPath, TemplateDirName);
            if (!Directory.Exists(cacheDirPath))
            {
                Directory.CreateDirectory(cacheDirPath);
            }

            CacheDirPath = cacheDirPath;

            string targetDirPath;
            targetDirPath = null;
            try
            {
                // Each copy gets its own new folder with a random 10-character name under
                // Templates, so GetBitmapImageAsync can delete that whole folder afterwards
                // without touching other files.
                do
                {
                    var r = GenerateRandomString(GameIdLength);
                    targetDirPath = Path.Combine(CacheDirPath, r);     // Generate a temporary folder path to store images under cache directory
                }
                while (Directory.Exists(targetDirPath));

                Directory.CreateDirectory(targetDirPath);
            }
            catch (Exception e)
            {
                return string.Empty;
            }

            string destFilePath = targetDirPath;
            string dstFilePath = string.Empty;
            try
            {
                // The GUID file name is regenerated until no file of that name exists in the new
                // folder.
                do
                {
                    string newFileName = Guid.NewGuid().ToString() + ".png";
                    dstFilePath = Path.Combine(destFilePath, newFileName);      // Generate a new png file name already existing if file name
                }
                while (File.Exists(dstFilePath));

                if (!SaveAsPng(srcFilePath, dstFilePath))   // Save as png file
                {
                    return string.Empty;
                }

                if (File.Exists(dstFilePath))
                {
                    FileAttributes attributes = File.GetAttributes(dstFilePath);
                    // Clears the read-only attribute so the file can be removed later together
                    // with its folder.
                    File.SetAttributes(dstFilePath, attributes & ~FileAttributes.ReadOnly);      // remove readonly attribute when unable if create cache file
                }
            }
            catch (Exception e)
            {
                return string.Empty;
            }

            return dstFilePath;
        }

        /// <summary>
        /// Save as png.
        /// </summary>
        internal static bool SaveAsPng(string filePath, string pngPath)
        {
            bool result = false;
            BitmapSource bitmap = null;

            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Only the first frame is kept. PreservePixelFormat keeps the source pixel
                    // format, and OnLoad decodes fully before the input stream closes. The output
                    // file is created or overwritten, and any exception returns false.
                    bitmap = (BitmapDecoder.Create(fileStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad)).Frames[0];
                    bitmap.Freeze();

                    using (var stream = new FileStream(pngPath, FileMode.Create))
                    {
                        var png = new PngBitmapEncoder();
                        png.Frames.Add(BitmapFrame.Create(bitmap));
                        png.Save(stream);
                        result = true;
                    }
                }
            }
            catch
            {
                result = false;
            }
            bitmap = null;

            return result;
        }

        /// <summary>
        /// Get a file timestamp.
        /// If there is no exif information, will be use LastWriteTime.
        /// </summary>
        public static DateTime GetDateTime(string path)
        {
            // A missing file returns default(DateTime) without reading any metadata.
            DateTime fileDateTime = default(DateTime);
            if (!File.Exists(path))
            {
                return fileDateTime;
            }

            try
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    BitmapMetadata metadata = (BitmapMetadata)BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Metadata;

                    if (metadata != null)
                    {
                        string dateTaken = metadata.DateTaken;
                        if (!string.IsNullOrEmpty(dateTaken))
                        {
                            // DateTaken is parsed with the current culture. A failed parse leaves
                            // default(DateTime), which switches the result to the file's last
                            // write time below, as does a file with no metadata or one that fails
                            // to decode.
                            DateTime.TryParse(dateTaken, out fileDateTime);
                        }
                    }
                }
            }
            catch
            {
            }

            if (fileDateTime.Equals(default(DateTime)))
            {
                fileDateTime = File.GetLastWriteTime(path);
            }
            return fileDateTime;
        }

        /// <summary>
        /// Concurrent download image by specifying the file path of Uri and obtain BitmapImage
        /// (Orientation of the image file is processed)
        /// </summary>
        public static Task<BitmapImage> GetBitmapImageAsync(Uri uri, bool ignoreOrientation, int decodePixelWidth)
        {
            // A null uri returns a null Task, not a task with a null result, so callers must check
            // before awaiting.
            if (uri == null)
            {
                return null;
            }

            return TaskUtil.Run(() =>
            {
                string filePath = uri.LocalPath;
                // With ignoreOrientation the orientation is 0, so GetBitmapImage decodes without
                // rotation.
                ushort orientation = (ushort)(!ignoreOrientation ? GetImageOrientation(filePath) : 0);
                BitmapImage bitmapImage = GetBitmapImage(filePath, orientation, decodePixelWidth);

                // If loading fails, copy the image to a temporary local folder and load it from there.
                if (bitmapImage == null)
                {
                    // The PNG copy is decoded with the orientation read from the original file.
                    // Its folder is deleted whether or not that decode succeeded; OnLoad caching
                    // has already closed the copy's stream by then.
                    string srcFilePath = FileCopyToLocal(filePath);
                    if (!string.IsNullOrEmpty(srcFilePath))
                    {
                        bitmapImage = GetBitmapImage(srcFilePath, orientation, decodePixelWidth);
                        string folderPath = Path.GetDirectoryName(srcFilePath);
                        if (Directory.Exists(folderPath))
                        {
                            Directory.Delete(folderPath, true);
                        }
                    }
                }

                return bitmapImage;
            });
        }

        /// <summary>
        /// In the case of BitmapSource of 8bppIndexed or 32bppPBGra format as the mask color
        /// Make it transparent.
        /// </summary>
        /// <param name="img">BitmapSource of changing transparent back, pixel format must be 8bppIndexed or 32bppPBGra</param>
        /// <param name="maskColors">Color to be transparent</param>
        /// <returns>Image after transparentification</returns>
        public static BitmapSource MakeTransparent(BitmapSource img, IEnumerable<Color?> maskColors)
        {
            PixelFormat format = PixelFormats.Pbgra32;
            // The stride in bytes is the bits per row rounded up to a multiple of 32, then divided
            // by 8. At 32 bits per pixel this is width x 4; for example, width 3 gives (96 + 31) &
            // ~31 = 96 bits, or 12 bytes. Rows therefore have no padding, and the loop can step
            // through the whole buffer 4 bytes at a time.
            int byteSize = ((img.PixelWidth * format.BitsPerPixel + 31) & ~31) >> 3;
            byte[] pixels = new byte[img.PixelHeight * byteSize];
            // The pixels are copied after conversion to Pbgra32, so the loop can assume 4 bytes
            // per pixel in BGRA order.
            new FormatConvertedBitmap(img, format, null, 0).CopyPixels(pixels, byteSize, 0);
            for (int i = 0; i < byteSize * img.PixelHeight; i += 4)
            {
                // The test builds an opaque Color from the R, G and B bytes, so only mask colors
                // with alpha 255 can match, and the pixel's own alpha is not compared. Matching
                // pixels become fully transparent black.
                if (maskColors.Contains(Color.FromRgb(pixels[i + 2], pixels[i + 1], pixels[i])))
                {
                    // BGRA are in this order, so set all 4 to 0.
                    for (int j = i; j < i + 4; j++)
                    {
                        pixels[j] = 0;
                    }
                }
            }

            return BitmapSource.Create(img.PixelWidth, img.PixelHeight, img.DpiX, img.DpiY, format, null, pixels, byteSize);
        }

        public static bool ConvertTransparentTiff(string inuptImagePath, IEnumerable<Color?> maskColors, string outputImagePath)
        {
            // Loads the input from a file URI, applies MakeTransparent, and writes a single-frame
            // TIFF that overwrites outputImagePath. No exception is caught, so failures throw and
            // the method never returns false.
            BitmapSource bitmapSource = MakeTransparent(new BitmapImage(new Uri(inuptImagePath)), maskColors);
            using (var stream = new FileStream(outputImagePath, FileMode.Create))
            {
                var tiff = new TiffBitmapEncoder();
                tiff.Frames.Add(BitmapFrame.Create(bitmapSource));
                tiff.Save(stream);
            }
            return true;
        }

        public static bool ConvertTiff(string inuptImagePath, string outputImagePath)
        {
            // Same steps as ConvertTransparentTiff without the transparency pass; failures throw
            // instead of returning false.
            var bitmap = new BitmapImage(new Uri(inuptImagePath));
            using (var stream = new FileStream(outputImagePath, FileMode.Create))
            {
                var tiff = new TiffBitmapEncoder();
                tiff.Frames.Add(BitmapFrame.Create(bitmap));
                tiff.Save(stream);
            }
            return true;
        }

        /// <summary>
        /// Get the largest decode size that stays within the area limit.
        /// </summary>
        public static Size GetMaxDecodeSize(int baseWidth, int baseHeight, int limitArea, int areaScale)
        {
            Size newSize = Size.Empty;

            // areascale is the base area in pixels; it is multiplied by areaScale before the
            // comparison with limitArea.
            int areascale = baseWidth * baseHeight;
            // Within the limit, each side grows by the square root of areaScale; for example,
            // 100x50 with areaScale 4 and limitArea 30000 gives 200x100. Over the limit, the sides
            // scale by sqrt(limitArea / area) and are truncated to whole numbers: limitArea 10000
            // gives a ratio of about 1.414 and a size of 141x70. Only this second branch
            // truncates.
            if (areascale * areaScale <= limitArea)
            {
                // If it does not exceed the size, it is set to the size corresponding to the specified area magnification.
                double ratio = Math.Sqrt(areaScale);
                newSize = new Size(baseWidth * ratio, baseHeight * ratio);
            }
            else
            {
                // Equally constrained equal proportion again with size upper limit
                double ratio = Math.Sqrt((float)limitArea / (float)areascale);
                newSize = new Size((int)(baseWidth * ratio), (int)(baseHeight * ratio));
            }

            return newSize;
        }
    }

    /// <summary>
    /// Defines the attached bool property IsLoadError, registered with Image as its owner type and
    /// a default of false, so code or XAML can set and read the flag on an Image.
    /// </summary>
    class ImageExtension : DependencyObject
    {
        public static readonly DependencyProperty IsLoadErrorProperty = DependencyProperty.RegisterAttached(
            "IsLoadError",
            typeof(bool),
            typeof(Image),
            new PropertyMetadata(false));

        /// <summary>
        /// The Get and Set accessors follow the naming pattern that XAML needs for attached
        /// properties, and the attribute limits designer browsing to Image elements.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static bool GetIsLoadError(Image element)
        {
            return (bool)element.GetValue(IsLoadErrorProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetIsLoadError(Image element,bool value )
        {
            element.SetValue(IsLoadErrorProperty,value);
        }
    }
}
