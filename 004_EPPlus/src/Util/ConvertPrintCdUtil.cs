/*
 * Runs an external converter that sits beside this assembly on an EC4 file, waits up to ten
 * seconds for it to exit, then reads the Info.xml it leaves in the output folder into a PrintCd
 * model. Control passes from LoadEc4File down through GetManagers, GetBackGround, GetParts,
 * GetTextInfo and GetPoints. Each of these reads its leaf children through GetIntValue,
 * GetDoubleValue or GetStringValue, and colours and flags are derived from the integer reader. A
 * missing or unparsable leaf value becomes null instead of raising an error; a Part's Type is the
 * one exception. The lazy iterators are forced with ToList, so the whole tree is built before
 * LoadEc4File returns. The model classes add computed values such as gradient midpoint colours,
 * angles normalized to 0–360 and sizes taken from corner points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using EPPlus.Util;

namespace EPPlus.Util
{
    /// <summary>
    /// The nested model types and enums are public, but because this class is internal they are
    /// reachable only inside this assembly. The parsing helpers are private static, so LoadEc4File,
    /// ConvertColor and GetPoints are the only callable methods from outside.
    /// </summary>
    internal static class ConvertPrintCdUtil
    {
        /// <summary>
        /// Managerエレメントからマネージャ情報を列挙する
        /// </summary>
        /// <param name="rootElement">Rootエレメント</param>
        /// <returns>マネージャ情報リスト</returns>
        private static IEnumerable<Manager> GetManagers(XElement rootElement)
        {
            // Both null-conditional steps mean that a null Root, a missing Managers element or an
            // empty one yields an empty sequence instead of throwing.
            var managerElements = rootElement?.Element("Managers")?.Elements("Manager");
            if(managerElements != null)
            {
                foreach (var managerElement in managerElements)
                {
                    // BackGround is filled only when UseBack parses to a nonzero integer; a
                    // missing, zero or non-numeric UseBack leaves it null, because null == true is
                    // false. Parts is materialized with ToList, so each manager owns a fixed list
                    // rather than a deferred query over the XML.
                    var manager = new Manager();
                    //背景情報セット
                    if (GetBoolValue(managerElement, "UseBack") == true) { manager.BackGround = GetBackGround(managerElement); };
                    //パーツ情報セット
                    manager.Parts = GetParts(managerElement).ToList();
                    // As an iterator, nothing above runs until the caller enumerates. LoadEc4File
                    // forces that with ToList, so an exception such as a Part without a Type
                    // element surfaces inside LoadEc4File.
                    yield return manager;
                }
            }
        }

        /// <summary>
        /// 背景情報取得インスタンス生成関数
        /// </summary>
        /// <param name="managerElement">Managerエレメント</param>
        /// <returns>背景情報</returns>
        private static BackGround GetBackGround(XElement managerElement)
        {
            // UseBack alone is not enough: if the BackGround child is absent, this returns null
            // even though UseBack was nonzero.
            var backgroundElement = managerElement?.Element("BackGround");
            if (backgroundElement != null)
            {
                var background = new BackGround();
                // Enum casts from int? do not validate, so a Mode outside 0 to 3 is kept as an
                // unnamed BackGroundMode value, and a missing or non-numeric Mode stays null.
                // Every field below follows the same rule: absent or unparsable children become
                // null, never an exception.
                background.Mode = (BackGroundMode?)GetIntValue(backgroundElement, "Mode");
                background.ImagePath = GetStringValue(backgroundElement, "ImagePath");
                // Colours are stored in the XML as integers and split into bytes by ConvertColor;
                // see there for which byte becomes which channel.
                background.Color = GetColorValue(backgroundElement, "Color");
                background.StartColor = GetColorValue(backgroundElement, "StartColor");
                background.EndColor = GetColorValue(backgroundElement, "EndColor");
                // The flag and the four TransColor values are read independently, so the colours
                // are loaded even when TransparentFlag is false or missing.
                background.TransparentFlag = GetBoolValue(backgroundElement, "TransparentFlag");
                background.TransColor0 = GetColorValue(backgroundElement, "TransColor0");
                background.TransColor1 = GetColorValue(backgroundElement, "TransColor1");
                background.TransColor2 = GetColorValue(backgroundElement, "TransColor2");
                background.TransColor3 = GetColorValue(backgroundElement, "TransColor3");
                background.TrimType = (TrimType?)GetIntValue(backgroundElement, "TrimType");
                // Trim sizes, offsets, Expansion and Gauss are kept as raw integers with no
                // scaling, unlike PenWidth and FontSize, which are divided by 10.
                background.TrimSizeX = GetIntValue(backgroundElement, "TrimSizeX");
                background.TrimSizeY = GetIntValue(backgroundElement, "TrimSizeY");
                background.TrimOffsX = GetIntValue(backgroundElement, "TrimOffsX");
                background.TrimOffsY = GetIntValue(backgroundElement, "TrimOffsY");
                background.Expansion = GetIntValue(backgroundElement, "Expansion");
                background.LightColorFlag = GetBoolValue(backgroundElement, "LightColorFlag");
                background.Gauss = GetIntValue(backgroundElement, "Gauss");
                background.Monotone = (MonotoneType?)GetIntValue(backgroundElement, "Monotone");
                return background;
            }
            // Also reached when managerElement itself is null.
            return null;
        }

        /// <summary>
        /// パーツ情報の列挙
        /// </summary>
        /// <param name="managerElement">Managerエレメント</param>
        /// <returns>パーツ情報</returns>
        private static IEnumerable<Part> GetParts(XElement managerElement)
        {
            // A Part container that is missing or empty yields nothing; each Part element becomes
            // one Part, in document order.
            var partElements = managerElement?.Element("Parts")?.Elements("Part");
            if (partElements != null)
            {
                foreach (var partElement in partElements)
                {
                    // Every part receives all common fields whatever its Type, and fields the XML
                    // omits stay null. Points is always a non-null list, empty when there is no
                    // Points child, so the geometry properties that index Points depend on enough
                    // points being present, not on a null check.
                    var part = new Part();
                    // パーツ共通情報取得
                    part.Points = GetPoints(partElement).ToList();
                    part.ImagePath = GetStringValue(partElement, "ImagePath");
                    // Shape, PenStyle and FillMode are unvalidated casts like the rest; an integer
                    // outside the enum is kept as an unnamed value.
                    part.Shape = (ShapeType?)GetIntValue(partElement, "Shape");
                    part.PenStyle = (PenStyle?)GetIntValue(partElement, "PenStyle");
                    part.PenColor = GetColorValue(partElement, "PenColor");
                    // Lifted division keeps null as null; otherwise the stored value is a tenth of
                    // the XML number, e.g. PenWidth 5 becomes 0.5, which PenWidthPt later
                    // converts.
                    part.PenWidth = GetDoubleValue(partElement, "PenWidth") / 10;
                    part.FillMode = (FillMode?)GetIntValue(partElement, "FillMode");
                    part.FillColor = GetColorValue(partElement, "FillColor");
                    part.FillStartColor = GetColorValue(partElement, "FillStartColor");
                    part.FillEndColor = GetColorValue(partElement, "FillEndColor");
                    // Start and End coordinates feed Angle for Line parts and
                    // ArcStartAngle/ArcEndAngle for arcs; each is null when its child is missing.
                    part.StartX = GetDoubleValue(partElement, "StartX");
                    part.StartY = GetDoubleValue(partElement, "StartY");
                    part.EndX = GetDoubleValue(partElement, "EndX");
                    part.EndY = GetDoubleValue(partElement, "EndY");
                    part.Gauss = GetIntValue(partElement, "Gauss");
                    part.TrimType = (TrimType?)GetIntValue(partElement, "TrimType");
                    part.TrimSizeX = GetIntValue(partElement, "TrimSizeX");
                    part.TrimSizeY = GetIntValue(partElement, "TrimSizeY");
                    part.TrimOffsX = GetIntValue(partElement, "TrimOffsX");
                    part.TrimOffsY = GetIntValue(partElement, "TrimOffsY");
                    part.TransparentFlag = GetBoolValue(partElement, "TransparentFlag");
                    part.TransColor0 = GetColorValue(partElement, "TransColor0");
                    part.TransColor1 = GetColorValue(partElement, "TransColor1");
                    part.TransColor2 = GetColorValue(partElement, "TransColor2");
                    part.TransColor3 = GetColorValue(partElement, "TransColor3");
                    // パーツタイプ別情報取得
                    switch (partElement.Element("Type").Value)
                    {
                        // Element("Type") must exist: its Value is read without a null check, so a
                        // Part lacking it throws NullReferenceException during enumeration.
                        // Matching is exact and case-sensitive; text that matches no case leaves
                        // Type at its default 0, PartType.Image, with TextInfo null.
                        case "Image":
                            part.Type = PartType.Image;
                            break;
                        case "Text":
                            // Only Text parts get a TextInfo, and it is read from the same flat
                            // Part element rather than a nested child, so text colours and flags
                            // sit alongside the common fields.
                            part.TextInfo = GetTextInfo(partElement);
                            part.Type = PartType.Text;
                            break;
                        case "Line":
                            part.Type = PartType.Line;
                            break;
                        case "Fig":
                            part.Type = PartType.Fig;
                            break;
                    }
                    yield return part;
                }
            }

        }

        /// <summary>
        /// テキストパーツ情報の取得
        /// </summary>
        /// <param name="partElement">Partエレメント</param>
        /// <returns>テキストパーツ情報</returns>
        private static TextInfo GetTextInfo(XElement partElement)
        {
            // Always returns a new TextInfo, even when none of these children exist; each missing
            // property simply stays null.
            var textInfo = new TextInfo();
            textInfo.Align = (TextAlign?)GetIntValue(partElement, "Align");
            // Angle is kept as the raw double from the XML, without the tenth scaling applied to
            // FontSize.
            textInfo.Angle = GetDoubleValue(partElement, "Angle");
            textInfo.ArchFlag = GetBoolValue(partElement, "ArchFlag");
            textInfo.BoldFlag = GetBoolValue(partElement, "BoldFlag");
            textInfo.Color = GetColorValue(partElement, "Color");
            textInfo.Direction = (TextDirection?)GetIntValue(partElement, "Direction");
            textInfo.FontName = GetStringValue(partElement, "FontName");
            // Stored as a tenth of the XML value, e.g. 120 becomes 12; ShadowOffset later
            // multiplies by this scaled size.
            textInfo.FontSize = GetDoubleValue(partElement, "FontSize") / 10;
            textInfo.ItalicFlag = GetBoolValue(partElement, "ItalicFlag");
            textInfo.LineSpacing = GetIntValue(partElement, "LineSpacing");
            textInfo.OutlineColor = GetColorValue(partElement, "OutlineColor");
            textInfo.OutlineFlag = GetBoolValue(partElement, "OutlineFlag");
            textInfo.ShadowColor = GetColorValue(partElement, "ShadowColor");
            textInfo.ShadowFlag = GetBoolValue(partElement, "ShadowFlag");
            textInfo.ShadowHorzOffset = GetIntValue(partElement, "ShadowHorzOffset");
            textInfo.ShadowVertOffset = GetIntValue(partElement, "ShadowVertOffset");
            // Passing through GetStringValue converts the text's line breaks to
            // Environment.NewLine.
            textInfo.Text = GetStringValue(partElement, "Text");
            textInfo.UnderLineFlag = GetBoolValue(partElement, "UnderLineFlag");
            textInfo.ColumnSpacing = GetIntValue(partElement, "ColumnSpacing");
            textInfo.TypalDir = GetIntValue(partElement, "TypalDir");
            textInfo.TypalCenterX = GetDoubleValue(partElement, "TypalCenterX");
            textInfo.TypalCenterY = GetDoubleValue(partElement, "TypalCenterY");
            // ColorMode has no member for 0, so a 0 read here becomes an unnamed value rather than
            // null.
            textInfo.ColorMode = (ColorMode?)GetIntValue(partElement, "ColorMode");
            textInfo.StartColor = GetColorValue(partElement, "StartColor");
            textInfo.EndColor = GetColorValue(partElement, "EndColor");
            textInfo.ShadowColorMode = (ColorMode?)GetIntValue(partElement, "ShadowColorMode");
            textInfo.ShadowStartColor = GetColorValue(partElement, "ShadowStartColor");
            textInfo.ShadowEndColor = GetColorValue(partElement, "ShadowEndColor");
            return textInfo;
        }

        /// <summary>
        /// PrintCD.exeでEC4ファイルを展開し、設定情報をインスタンスに読み込む
        /// </summary>
        /// <param name="ec4FilePath">EC4ファイルパス</param>
        /// <param name="outputPath">展開先フォルダパス</param>
        /// <returns>設定情報。タイムアウトした場合はnull</returns>
        public static PrintCd LoadEc4File(string ec4FilePath, string outputPath)
        {
            //PrintCD.exeを実行
            if (Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PrintCD.exe"), QuoteArgument(ec4FilePath) + " " + QuoteArgument(outputPath)).WaitForExit(10000))
            {
                // Reached only when the launched process exits within 10000 ms; on timeout the
                // method returns null. The executable is resolved in the directory of this
                // assembly and receives the EC4 path, then the output folder, each wrapped by
                // QuoteArgument so spaces and quotes survive the command line.
                var pritCd = new PrintCd();
                // Info.xml is expected directly inside outputPath, written there by the process;
                // if it is absent, XDocument.Load throws rather than the method returning null.
                var infoXmlPath = Path.Combine(outputPath, "Info.xml");
                var infoXmlDocument = XDocument.Load(infoXmlPath);
                // A document whose root is not named Root gives null here. Every helper then sees
                // a null container, so all fields come out null, BaseSize falls back to 1200 and
                // Managers is empty.
                XElement rootElement = infoXmlDocument.Element("Root");
                pritCd.DocumentType = (DocumentType?)GetIntValue(rootElement, "DocumentType");
                // Falls back to PrintCdBaseSize, 1200, when BaseSize is missing or not an integer,
                // so this property is never left unset.
                pritCd.BaseSize = GetIntValue(rootElement, "BaseSize") ?? PrintCdBaseSize;
                // ToList runs the lazy GetManagers, GetParts and GetPoints chain to completion
                // here, so the returned model no longer depends on the XDocument.
                pritCd.Managers = GetManagers(rootElement).ToList();
                // The raw integer is cast to ProductType; numbers not listed in the enum are kept
                // as unnamed values, and a missing element gives null.
                pritCd.ProductName = (ProductType?)GetIntValue(rootElement, "ProductName");
                return pritCd;
            }
            return null;
        }

        /// <summary>
        /// コマンドライン引数として安全に引用符で囲む
        /// </summary>
        /// <param name="value">引数の値</param>
        /// <returns>引用符で囲まれた引数</returns>
        private static string QuoteArgument(string value)
        {
            // null is treated as empty, producing the argument "" so that it still occupies its
            // own position on the command line.
            var text = value ?? string.Empty;
            // Each run of backslashes directly before a quote is doubled and the quote is escaped,
            // following the Windows rule that 2n+1 backslashes before a quote give n backslashes
            // and a literal quote. Example: a\"b (one backslash, then the quote) becomes a\\\"b
            // (three backslashes), which parses back to a\"b.
            text = Regex.Replace(text, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they do not escape the closing quote added next;
            // e.g. C:\out\ becomes C:\out\\ inside quotes and parses back to C:\out\. Backslashes
            // elsewhere are literal and left alone.
            text = Regex.Replace(text, @"(\\+)$", "$1$1");
            return "\"" + text + "\"";
        }

        /// <summary>
        /// サブエレメントに格納されている文字列値を取得する
        /// </summary>
        /// <param name="container">親エレメント</param>
        /// <param name="elementName">検索するサブエレメント名</param>
        /// <returns>検索するサブエレメントの文字列として取得された値</returns>
        private static string GetStringValue(XContainer container, string elementName)
        {
            // Returns null when the child is missing and an empty string when it exists without
            // content. XML loading normalizes line breaks to \n, so this replacement restores the
            // platform line ending, e.g. \r\n on Windows.
            return container?.Element(elementName)?.Value.Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// サブエレメントに格納されている色値を取得する
        /// </summary>
        /// <param name="container">親エレメント</param>
        /// <param name="elementName">検索するサブエレメント名</param>
        /// <returns>検索するサブエレメントの色として取得された値</returns>
        private static Color? GetColorValue(XContainer container, string elementName)
        {
            // Reuses GetIntValue, so a missing or non-integer child gives null, while any integer,
            // 0 included, gives a colour.
            var intValue = GetIntValue(container, elementName);
            if (intValue.HasValue)
            {
                return ConvertColor(intValue.Value);
            }
            return null;
        }

        /// <summary>
        /// サブエレメントに格納されているbool値を取得する
        /// </summary>
        /// <param name="container">親エレメント</param>
        /// <param name="elementName">検索するサブエレメント名</param>
        /// <returns>検索するサブエレメントのboolとして取得された値</returns>
        private static bool? GetBoolValue(XContainer container, string elementName)
        {
            var intValue = GetIntValue(container, elementName);
            if (intValue.HasValue)
            {
                // Any nonzero value, negatives included, maps to true and only 0 maps to false;
                // callers that need null to count as false compare with == true.
                return intValue != 0 ? true : false;
            }
            return null;
        }

        /// <summary>
        /// サブエレメントに格納されている整数値を取得する
        /// </summary>
        /// <param name="container">親エレメント</param>
        /// <param name="elementName">検索するサブエレメント名</param>
        /// <returns>検索するサブエレメントの整数として取得された値</returns>
        private static int? GetIntValue(XContainer container, string elementName)
        {
            // int.TryParse with the current culture accepts surrounding whitespace and a sign, but
            // decimals such as 1.5, empty text or values beyond the Int32 range all yield null
            // instead of throwing.
            var element = container?.Element(elementName);
            if (element != null)
            {
                if (int.TryParse(element.Value, out int intValue))
                {
                    return intValue;
                }
            }
            return null;
        }

        /// <summary>
        /// サブエレメントに格納されている実数値を取得する
        /// </summary>
        /// <param name="container">親エレメント</param>
        /// <param name="elementName">検索するサブエレメント名</param>
        /// <returns>検索するサブエレメントの実数として取得された値</returns>
        private static double? GetDoubleValue(XContainer container, string elementName)
        {
            var element = container?.Element(elementName);
            if (element != null)
            {
                // double.TryParse uses the thread's current culture, so which decimal separator is
                // accepted depends on that culture; unparsable or empty text yields null.
                if (double.TryParse(element.Value, out double doubleValue))
                {
                    return doubleValue;
                }
            }
            return null;
        }

        /// <summary>
        /// 整数値の色表現を色に変換
        /// </summary>
        /// <param name="intValue">色を表現する整数値</param>
        /// <returns>色</returns>
        public static Color ConvertColor(int intValue)
        {
            // BitConverter.GetBytes returns the bytes in machine order. On a little-endian host
            // the lowest byte becomes red, the next green and the next blue, and the highest byte
            // is dropped. Example: 0x00FF8000 gives bytes 00 80 FF 00, so R=0, G=128, B=255.
            // FromRgb sets alpha to 255, so the colour is opaque.
            var bytes = BitConverter.GetBytes(intValue);
            return Color.FromRgb(bytes[0], bytes[1], bytes[2]);
        }

        /// <summary>
        /// パーツエレメント内Pointsサブエレメントに含まれるPointサブエレメント列挙
        /// </summary>
        /// <param name="partElement">パーツエレメント</param>
        /// <returns>Point列挙</returns>
        public static IEnumerable<Point> GetPoints(XElement partElement)
        {
            // A missing Points child yields nothing; each Point element yields one Point in
            // document order.
            var pointElements = partElement?.Element("Points")?.Elements("Point");
            if (pointElements != null)
            {
                foreach (var pointElement in pointElements)
                {
                    // A point missing X or Y, or holding unparsable text, is not skipped: that
                    // coordinate becomes 0, so list positions stay aligned with the Point elements
                    // that the index-based geometry relies on.
                    var X = GetDoubleValue(pointElement, "X") ?? 0;
                    var Y = GetDoubleValue(pointElement, "Y") ?? 0;
                    yield return new Point(X, Y);
                }
            }
        }

        /// <summary>
        /// 角度を0-360に変換
        /// </summary>
        /// <param name="degree">変換前角度</param>
        /// <returns>変換後角度</returns>
        private static double ConvertValidDegree(double degree)
        {
            // C# % keeps the sign of the dividend, so negative results are shifted up by one turn:
            // -90 stays -90 and then becomes 270, while 450 becomes 90.
            degree %= 360;
            if (degree < 0)
            {
                return degree + 360;
            }
            return degree;
        }

        /// <summary>
        /// 平均値の色を取得
        /// </summary>
        /// <param name="color0">開始色</param>
        /// <param name="color1">終了色</param>
        /// <returns>平均色</returns>
        private static Color GetMediumColor(Color color0, Color color1)
        {
            // Channels are summed as int before halving, so nothing overflows a byte: R values 255
            // and 254 give 509 / 2 = 254, truncated. Input alpha is ignored and the result is
            // opaque.
            return Color.FromRgb((byte)((color0.R + color1.R) / 2), (byte)((color0.G + color1.G) / 2), (byte)((color0.B + color1.B) / 2));
        }

        /// <summary>
        /// PrintCD独自の基本サイズ
        /// 基本サイズ＝1200
        /// </summary>
        private static readonly int PrintCdBaseSize = 1200;
        /// <summary>
        /// PrintCDから読み込んだ設定情報
        /// </summary>
        public class PrintCd
        {
            /// <summary>
            /// ドキュメントタイプ
            /// UNKNOWN　　= 0
            /// LABEL　　　= 1
            /// JACKET　　 = 2
            /// </summary>
            public DocumentType? DocumentType { get; set; }
            /// <summary>
            /// PrintCD独自の基本サイズの値
            /// デフォルト値 = 1200
            /// </summary>
            public int BaseSize { get; set; }
            /// <summary>
            /// マネージャ情報リスト
            /// </summary>
            public List<Manager> Managers { get; set; }

            /// <summary>
            /// テンプレートとして使用されている商品コード
            /// 不明の場合は値がセットされない
            /// ProductType を参照する
            /// </summary>
            public ProductType? ProductName { get; set; }
        }

        /// <summary>
        /// マネージャ情報
        /// </summary>
        public class Manager
        {
            /// <summary>
            /// 背景情報
            /// </summary>
            public BackGround BackGround { get; set; }
            /// <summary>
            /// パーツ情報リスト
            /// </summary>
            public List<Part> Parts { get; set; }
        }

        ///<summary>
        /// 背景の表現情報
        /// </summary>
        public class BackGround
        {
            ///<summary>
            ///以下のコード値が入る
            ///Solid = 0
            ///ハッチ = 1
            ///グラデーション = 2
            ///イメージ = 3
            /// </summary>
            public BackGroundMode? Mode { get; set; }
            ///<summary>
            ///ファイルパスの文字列
            ///Modeによってイメージファイルパス、ハッチファイルパスとなる
            /// </summary>
            public string ImagePath { get; set; }
            ///<summary>
            ///RGB値
            ///Mode = 0(Solid)の場合は、色がsetされる
            /// </summary>
            public Color? Color { get; set; }
            ///<summary>
            ///RGB値
            ///グラデーションモードの場合、開始色がセットされる
            /// </summary>
            public Color? StartColor { get; set; }
            ///<summary>
            ///RGB値
            ///グラデーションモードの場合、終了色がセットされる
            /// </summary>
            public Color? EndColor { get; set; }
            ///<summary>
            ///トリム形状
            /// </summary>
            public TrimType? TrimType { get; set; }
            ///<summary>
            ///切り取り矩形範囲の幅。ユーザー定義画像のみ有効
            /// </summary>
            public int? TrimSizeX { get; set; }
            ///<summary>
            ///切り取り矩形範囲の高さ。ユーザー定義画像のみ有効
            /// </summary>
            public int? TrimSizeY { get; set; }
            ///<summary>
            ///切り取り範囲のxオフセット
            /// </summary>
            public int? TrimOffsX { get; set; }
            ///<summary>
            ///切り取り範囲のyオフセット
            /// </summary>
            public int? TrimOffsY { get; set; }
            ///<summary>
            ///透明色を含むかどうか(0=含まない, !0=含む)
            /// </summary>
            public bool? TransparentFlag { get; set; }
            ///<summary>
            ///TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor0 { get; set; }
            ///<summary>
            ///TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor1 { get; set; }
            ///<summary>
            ///TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor2 { get; set; }
            ///<summary>
            ///TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor3 { get; set; }
            ///<summary>
            ///配置座標との相対的拡大率を%値(100=100%アップ。-50=50%ダウン)
            /// </summary>
            public int? Expansion { get; set; }
            ///<summary>
            ///true = 該当する
            /// </summary>
            public bool? LightColorFlag { get; set; }
            ///<summary>
            ///ぼかし
            ///０はぼかしなし。 10=1px分ぼかす。20=2px分ぼかす
            /// </summary>
            public int? Gauss { get; set; }
            ///<summary>
            /// 画像のモノトーン種別
            /// =0 モノトーン化しない
            /// =1 黒白化する
            /// =2 セピア化する
            /// </summary>
            public MonotoneType? Monotone { get; set; }

            /// <summary>
            /// 背景中間色
            /// </summary>
            public Color? MediumColor
            {
                get
                {
                    // A midpoint needs both gradient ends; if either is missing, the property is
                    // null rather than a partial colour.
                    if (StartColor == null || EndColor == null)
                    {
                        return null;
                    }
                    return GetMediumColor((Color)StartColor, (Color)EndColor);
                }
            }
        }

        /// <summary>
        /// 文字の表現情報
        /// </summary>
        public class TextInfo
        {
            ///<summary>
            /// テキスト
            /// 改行コードは環境の改行コードに変換される
            /// </summary>
            public string Text { get; set; }
            ///<summary>
            /// 角度
            /// </summary>
            public double? Angle { get; set; }
            ///<summary>
            /// フォント名
            /// </summary>
            public string FontName { get; set; }
            ///<summary>
            ///フォントサイズ
            /// </summary>
            public double? FontSize { get; set; }
            ///<summary>
            /// 文字色
            /// </summary>
            public Color? Color { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? BoldFlag { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? ItalicFlag { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? UnderLineFlag { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? OutlineFlag { get; set; }
            ///<summary>
            /// 縁取りの色
            /// </summary>
            public Color? OutlineColor { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? ShadowFlag { get; set; }
            ///<summary>
            /// 影の色
            /// </summary>
            public Color? ShadowColor { get; set; }
            ///<summary>
            /// 影のズレ--＞横
            /// </summary>
            public int? ShadowHorzOffset { get; set; }
            ///<summary>
            /// 影のズレ--＞縦
            /// </summary>
            public int? ShadowVertOffset { get; set; }
            ///<summary>
            /// LEFT = 0,CENTER = 1,RIGHT = 2, JUSTIFY = 3, FIXID = 4,FORCE_JUSTIFY = 5
            /// </summary>
            public TextAlign? Align { get; set; }
            ///<summary>
            ///TATE = 0,YOKO = 1
            /// </summary>
            public TextDirection? Direction { get; set; }
            ///<summary>
            /// true:該当する
            /// </summary>
            public bool? ArchFlag { get; set; }
            ///<summary>
            /// 行間
            /// </summary>
            public int? LineSpacing { get; set; }
            ///<summary>
            /// 字間
            /// </summary>
            public int? ColumnSpacing { get; set; }
            ///<summary>
            /// 円形配置の向き
            /// </summary>
            public int? TypalDir { get; set; }
            ///<summary>
            /// 円形配置の中心点のX座標
            /// </summary>
            public double? TypalCenterX { get; set; }
            ///<summary>
            /// 円形配置の中心点のY座標
            /// </summary>
            public double? TypalCenterY { get; set; }
            ///<summary>
            /// 影の色付け方法
            /// = 1 色(単色)
            /// = 2 ハッチ
            /// =3 グラデーション
            /// =4 ユーザー定義パターン
            /// </summary>
            public ColorMode? ShadowColorMode { get; set; }
            ///<summary>
            /// 影のグラデーションの始点色
            /// ShadowColorModeが「3(グラデーション)」の場合のみ有効
            /// </summary>
            public Color? ShadowStartColor { get; set; }
            ///<summary>
            /// 影のグラデーションの終点色
            /// ShadowColorModeが「3(グラデーション)」の場合のみ有効
            /// </summary>
            public Color? ShadowEndColor { get; set; }
            ///<summary>
            /// 色付け方法
            /// = 1 色(単色)
            /// = 2 ハッチ
            /// =3 グラデーション
            /// =4 ユーザー定義パターン
            /// </summary>
            public ColorMode? ColorMode { get; set; }
            ///<summary>
            /// グラデーションの始点色
            /// ColorModeが「3(グラデーション)」の場合のみ有効
            /// </summary>
            public Color? StartColor { get; set; }
            ///<summary>
            /// グラデーションの終点色
            /// ColorModeが「3(グラデーション)」の場合のみ有効
            /// </summary>
            public Color? EndColor { get; set; }

            /// <summary>
            /// テキスト中間色
            /// </summary>
            public Color? MediumColor
            {
                get
                {
                    // Uses the text gradient ends regardless of ColorMode, so a caller wanting the
                    // midpoint only in gradient mode must check the mode itself.
                    if (StartColor == null || EndColor == null)
                    {
                        return null;
                    }
                    return ConvertPrintCdUtil.GetMediumColor((Color)StartColor, (Color)EndColor);
                }
            }

            /// <summary>
            /// 影の中間色
            /// </summary>
            public Color? ShadowMediumColor
            {
                get
                {
                    // Based on the shadow gradient ends alone, independent of ShadowColorMode;
                    // null unless both exist.
                    if (ShadowStartColor == null || ShadowEndColor == null)
                    {
                        return null;
                    }
                    return ConvertPrintCdUtil.GetMediumColor((Color)ShadowStartColor, (Color)ShadowEndColor);
                }
            }

            /// <summary>
            /// 影の角度
            /// </summary>
            public double? ShadowAngle
            {
                get
                {
                    // Both offsets are required; if either is missing, the angle is null.
                    if (ShadowVertOffset != null && ShadowHorzOffset != null)
                    {
                        // The reference direction is (0,-1), the negative Y axis.
                        // Vector.AngleBetween returns a signed angle in degrees, and
                        // ConvertValidDegree moves it into 0–360. Example: offsets (10,0) give
                        // +90, offsets (-10,0) give -90 and then 270, and offsets (0,10) give 180.
                        var v0 = new Vector(0, -1);
                        var v1 = new Vector((double)ShadowHorzOffset, (double)ShadowVertOffset);
                        return ConvertPrintCdUtil.ConvertValidDegree(Vector.AngleBetween(v0, v1));
                    }
                    return null;
                }
            }

            /// <summary>
            /// 影のズレ量
            /// </summary> 
            public double? ShadowOffset
            {
                get
                {
                    if (ShadowVertOffset != null && ShadowHorzOffset != null)
                    {
                        // lineSpacing holds the Euclidean length of the offset vector: offsets 3
                        // and 4 give 5.
                        var lineSpacing = Math.Sqrt(Math.Pow((double)ShadowVertOffset, 2) + Math.Pow((double)ShadowHorzOffset, 2));
                        // The length is taken as a percentage of twice the font size: FontSize 12
                        // and length 5 give 24 * 5 / 100 = 1.2. If FontSize is null, the lifted
                        // arithmetic returns null even though both offsets exist.
                        return (FontSize * 2) * lineSpacing / 100;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// パーツの表現情報
        /// </summary>
        public class Part
        {
            /// <summary>
            /// パーツのタイプ
            /// </summary>
            public PartType Type { get; set; }
            /// <summary>
            /// Typeがイメージの場合、イメージのファイルパスがセットされる
            /// </summary>
            public string ImagePath { get; set; }
            /// <summary>
            /// テキスト情報
            /// </summary>
            public TextInfo TextInfo { get; set; }
            /// <summary>
            /// 図形要素として描画に使用する座標値リスト
            /// </summary>
            public List<Point> Points { get; set; }
            /// <summary>
            /// シェイプペン情報：線型
            /// PenStyle.Null	0 シェイプなし
            /// PenStyle.Solid	1 実線
            /// PenStyle.Dot	2 点線
            /// PenStyle.Dash	3 破線
            /// PenStyle.DashDot	4 一点鎖線
            /// PenStyle.DashDotDot	5 二点鎖線
            /// </summary>
            public PenStyle? PenStyle { get; set; }
            /// <summary>
            /// シェイプペン情報：描画色
            /// </summary>
            public Color? PenColor { get; set; }
            /// <summary>
            /// シェイプペン情報：線の太さ
            /// </summary>
            public double? PenWidth { get; set; }
            /// <summary>
            /// シェイプタイプ:描画シェイプ
            /// ShapeType.Rectangle	0 矩形
            /// ShapeType.RoundRectangle	1 角丸矩形
            /// ShapeType.Regpoly	2　多角形
            /// ShapeType.Ellipse	3 楕円
            /// ShapeType.Pie	4 扇型
            /// ShapeType.Chord	5 弓形
            /// ShapeType.Arc	6 弧線
            /// </summary>
            public ShapeType? Shape { get; set; }
            /// <summary>
            /// シェイプ塗りつぶし情報：塗りつぶしタイプ
            ///	FillMode.Null	0 塗りつぶしなし
            ///	FillMode.Solid	1 塗りつぶしあり（並び色）
            ///	FillMode.Hatch	2 塗りつぶしあり（ハッチ）
            ///	FillMode.Gradation	3 塗りつぶしあり（グラデーション）
            ///	FillMode.Image	4 塗りつぶしあり（ユーザ定義画像）
            /// </summary>
            public FillMode? FillMode { get; set; }
            /// <summary>
            /// シェイプ塗りつぶし情報　塗りつぶしの色
            /// </summary>
            public Color? FillColor { get; set; }
            /// <summary>
            /// シェイプ塗りつぶし情報　グラデーションの始点色
            /// </summary>
            public Color? FillStartColor { get; set; }
            /// <summary>
            /// シェイプ塗りつぶし情報　グラデーションの終点色
            /// </summary>
            public Color? FillEndColor { get; set; }
            /// <summary>
            /// 線要素情報　線要素の始点X座標
            /// </summary>
            public double? StartX { get; set; }
            /// <summary>
            /// 線要素情報　線要素の始点Y座標
            /// </summary>
            public double? StartY { get; set; }
            /// <summary>
            /// 線要素情報　線要素の終点X座標
            /// </summary>
            public double? EndX { get; set; }
            /// <summary>
            /// 線要素情報　線要素の終点Y座標
            /// </summary>
            public double? EndY { get; set; }
            /// <summary>
            /// シェイプ塗りつぶし情報　ぼかし情報
            /// ０はぼかしなし。 １０=1px分ぼかす。
            /// </summary>
            public int? Gauss { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// トリム形状
            /// </summary>
            public TrimType? TrimType { get; set; }

            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// 切り取り矩形範囲の幅。ユーザー定義画像のみ有効
            /// </summary>
            public int? TrimSizeX { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// 切り取り矩形範囲の高さ。ユーザー定義画像のみ有効
            /// </summary>
            public int? TrimSizeY { get; set; }

            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// 切り取り範囲のxオフセット
            /// </summary>
            public int? TrimOffsX { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// 切り取り範囲のyオフセット
            /// </summary>
            public int? TrimOffsY { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// 透明色を含むかどうか(0=含まない, !0=含む)
            /// </summary>
            public bool? TransparentFlag { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor0 { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor1 { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor2 { get; set; }
            /// <summary>
            /// Typeが「PartType.Image」の場合
            /// TransparentFlagがtrueの場合値が有効となる
            /// </summary>
            public Color? TransColor3 { get; set; }

            /// <summary>
            /// 座標値Enumerable --> VectorのEnumrable
            /// </summary>
            private IEnumerable<Vector> Vectors
            {
                get
                {
                    // A lazy projection of Points; parts built by GetParts always have a non-null
                    // Points list, so enumeration works for them.
                    return Points.Select(point => new Vector(point.X, point.Y));
                }
            }

            /// <summary>
            /// シェイプ塗りつぶし情報の中間色
            /// </summary>
            public Color? FillMediumColor
            {
                get
                {
                    // A midpoint for fill gradients, built from FillStartColor and FillEndColor
                    // whatever FillMode says; null unless both exist.
                    if (FillStartColor == null || FillEndColor == null)
                    {
                        return null;
                    }
                    return ConvertPrintCdUtil.GetMediumColor((Color)FillStartColor, (Color)FillEndColor);
                }
            }

            /// <summary>
            /// ペン幅をpt値に変換
            /// </summary>
            public double? PenWidthPt
            {
                get
                {
                    if (PenWidth != null)
                    {
                        // PenWidth, already divided by 10 at load, is passed to ScreenUtil.MM2PX
                        // and that result to ScreenUtil.PX2PT.
                        return ScreenUtil.PX2PT(ScreenUtil.MM2PX((double)PenWidth));
                    }
                    return null;
                }
            }

            /// <summary>
            /// 中心座標
            /// </summary>
            public Point Center
            {
                get
                {
                    // The midpoint of Points[0] and Points[2], which are opposite corners when
                    // four corners are listed in order. Fewer than three points throws
                    // ArgumentOutOfRangeException. Example: (0,0) and (100,40) give (50,20).
                    var x = (Points[0].X + Points[2].X) / 2;
                    var y = (Points[0].Y + Points[2].Y) / 2;
                    return new Point(x, y);
                }
            }

            /// <summary>
            /// 角度
            /// </summary>
            public double? Angle
            {
                get
                {
                    // Line parts take their direction from Start to End and return null if any of
                    // the four coordinates is missing. Every other Type, Text included, uses
                    // Points[0] to Points[1] and needs at least two points. The radian value from
                    // Math2D.GetRadian is turned into degrees by Math2D.R2D.
                    switch (Type)
                    {
                        case PartType.Line:
                            if (StartX != null && StartY != null && EndX != null && EndY != null)
                            {
                                return Math2D.R2D(Math2D.GetRadian(new Point((double)StartX, (double)StartY), new Point((double)EndX, (double)EndY)));
                            }
                            break;
                        default:
                            return Math2D.R2D(Math2D.GetRadian(Points[0], Points[1]));
                    }
                    return null;
                }
            }

            /// <summary>
            /// サイズ
            /// </summary>
            public Size Size
            {
                get
                {
                    // Width is the Points[0]–Points[1] edge and height the Points[0]–Points[3]
                    // edge, both measured with Math2D.GetDistance, so four points are required.
                    var width = Math2D.GetDistance(Points[0], Points[1]);
                    var height = Math2D.GetDistance(Points[0], Points[3]);
                    return new Size(width, height);
                }
            }

            /// <summary>
            /// 円弧のサイズ
            /// </summary>
            public Size ArcSize
            {
                get
                {
                    // Materializes Vectors so they can be indexed; vx is edge 0→1 and vy is edge
                    // 1→2. The shorter edge is chosen, and a tie picks vy. The radius is Center's
                    // distance from the coordinate origin, plus half that edge, minus 10, and the
                    // size is a square of side 2r.
                    var points = Vectors.ToList();
                    var vx = points[1] - points[0];
                    var vy = points[2] - points[1];
                    var vc = new Vector(Center.X, Center.Y);
                    // Example: corners (0,0),(100,0),(100,40),(0,40) give Center (50,20), at
                    // distance about 53.85; the shorter edge is vy at 40, so r = 53.85 + 20 - 10 =
                    // 63.85 and the size is about 127.7 square.
                    if (vx.Length < vy.Length)
                    {
                        var r = vc.Length + (vx.Length / 2) - 10;
                        return new Size(r * 2, r * 2);
                    }
                    else
                    {
                        var r = vc.Length + (vy.Length / 2) - 10;
                        return new Size(r * 2, r * 2);
                    }
                }
            }

            /// <summary>
            /// 対角線の長さ
            /// </summary>
            public double DiagonalLength
            {
                get
                {
                    // Uses the same pair of points that Center averages, so Center lies on this
                    // diagonal between them.
                    return Math2D.GetDistance(Points[0], Points[2]);
                }
            }

            /// <summary>
            /// 円弧の開始角度の取得
            /// </summary>
            public double ArcStartAngle
            {
                get
                {
                    // The reference vector points along +Y, and only its direction matters to
                    // AngleBetween. A missing StartX or StartY counts as 0, and a zero vector
                    // gives 0. Example: Start (1200, 0) gives -90, normalized to 270; Start (0,
                    // -1200) gives 180.
                    var v0 = new Vector(0, ConvertPrintCdUtil.PrintCdBaseSize);
                    var v1 = new Vector(this.StartX ?? 0, this.StartY ?? 0);
                    return ConvertPrintCdUtil.ConvertValidDegree(Vector.AngleBetween(v0, v1));
                }
            }

            /// <summary>
            /// 円弧の終了角度の取得
            /// </summary>
            public double ArcEndAngle
            {
                get
                {
                    var v0 = new Vector(0, ConvertPrintCdUtil.PrintCdBaseSize);
                    var v1 = new Vector(this.EndX ?? 0, this.EndY ?? 0);
                    // Uses the same reference and normalization as ArcStartAngle, so both arc
                    // angles share one origin and turning direction; a missing EndX or EndY counts
                    // as 0.
                    return ConvertPrintCdUtil.ConvertValidDegree(Vector.AngleBetween(v0, v1));
                }
            }
        }

        /// <summary>
        /// ドキュメントタイプ
        /// </summary>
        public enum DocumentType
        {
            /// <summary>
            /// Cast directly from the DocumentType integer in Info.xml; numbers other than these
            /// three are kept as unnamed values.
            /// </summary>
            Unknown = 0,
            Label = 1,
            Jacket = 2
        }

        /// <summary>
        /// 背景部品のモード
        /// </summary>
        public enum BackGroundMode
        {
            /// <summary>
            /// Read into BackGround.Mode; unlike ColorMode, this enum starts at 0.
            /// </summary>
            Solid = 0,
            Hatch = 1,
            Gradation = 2,
            Image = 3,
        }

        /// <summary>
        /// トリムの種類
        /// </summary>
        public enum TrimType
        {
            /// <summary>
            /// トリムなし
            /// </summary>
            CGXTRIM_NONE = 0,
            CGXTRIM_ELLIPS = 1,
            CGXTRIM_RHOMBUS = 2,
            CGXTRIM_STAR = 3,
            CGXTRIM_TRIANGLE = 4,
            CGXTRIM_SQUARE = 5,
            CGXTRIM_PENTAGON = 6,
            CGXTRIM_HEXAGON = 7,
            CGXTRIM_HEART = 8,
            CGXTRIM_FAN = 9,
            CGXTRIM_ROUNDRECT = 10,
            CGXTRIM_BOM = 11,
            CGXTRIM_CLUB = 12,
            CGXTRIM_SPADE = 13,
            CGXTRIM_SAKURA = 14,
            CGXTRIM_LEAF = 15,
            CGXTRIM_DROP = 16,
            CGXTRIM_CLOUDS = 17,
            CGXTRIM_MOON = 18,
            CGXTRIM_STAR2 = 19,
            CGXTRIM_SHAPE20 = 20,
            CGXTRIM_SHAPE21 = 21,
            CGXTRIM_SHAPE22 = 22,
            CGXTRIM_SHAPE23 = 23,
            CGXTRIM_SHAPE24 = 24,
            CGXTRIM_SHAPE25 = 25,
            CGXTRIM_SHAPE26 = 26,
            CGXTRIM_SHAPE27 = 27,
            CGXTRIM_SHAPE28 = 28,
            CGXTRIM_SHAPE29 = 29,
            CGXTRIM_SHAPE30 = 30,
            CGXTRIM_SHAPE31 = 31,
            CGXTRIM_SHAPE32 = 32,
            CGXTRIM_SHAPE33 = 33,
            CGXTRIM_SHAPE34 = 34,
            CGXTRIM_SHAPE35 = 35,
            CGXTRIM_SHAPE36 = 36,
            CGXTRIM_SHAPE37 = 37,
            CGXTRIM_SHAPE38 = 38,
            CGXTRIM_SHAPE39 = 39,
            CGXTRIM_SHAPE40 = 40,
            CGXTRIM_SHAPE41 = 41,
            CGXTRIM_SHAPE42 = 42,
            CGXTRIM_SHAPE43 = 43,
            CGXTRIM_SHAPE44 = 44,
            CGXTRIM_SHAPE45 = 45,
            CGXTRIM_SHAPE46 = 46,
            CGXTRIM_SHAPE47 = 47,
            CGXTRIM_SHAPE48 = 48,
            CGXTRIM_SHAPE49 = 49,
            CGXTRIM_SHAPE50 = 50,
            CGXTRIM_SHAPE51 = 51,
            CGXTRIM_SHAPE52 = 52,
            CGXTRIM_SHAPE53 = 53,
            CGXTRIM_SHAPE54 = 54,
            /// <summary>
            /// Sits one past the last shape value, so it equals the count of members from
            /// CGXTRIM_NONE through CGXTRIM_SHAPE54.
            /// </summary>
            CGXTRIM_NUM = 55
        }

        /// <summary>
        /// イメージのモノトーン種別
        /// </summary>
        public enum MonotoneType
        {
            /// <summary>
            /// モノトーン化しない
            /// </summary>
            Non = 0,
            /// <summary>
            /// 黒白化する
            /// </summary>
            BlackAndWhite = 1,
            /// <summary>
            /// セピア化する
            /// </summary>
            Sepia = 2,
            /// <summary>
            /// 色あり
            /// </summary>
            Color = 3
        };

        /// <summary>
        /// パーツのタイプ
        /// </summary>
        public enum PartType
        {
            /// <summary>
            /// イメージ
            /// </summary>
            Image = 0,
            /// <summary>
            /// テキスト
            /// </summary>
            Text = 1,
            /// <summary>
            /// 線
            /// </summary>
            Line = 2,
            /// <summary>
            /// 図
            /// </summary>
            Fig = 3
        }


        /// <summary>
        /// 線を書くペンのスタイル
        /// </summary>
        public enum PenStyle
        {
            /// <summary>
            /// シェイプなし
            /// </summary>
            Null = 0,
            /// <summary>
            /// 実線
            /// </summary>
            Solid = 1,
            /// <summary>
            /// 点線
            /// </summary>
            Dot = 2,
            /// <summary>
            /// 破線
            /// </summary>
            Dash = 3,
            /// <summary>
            /// 一点鎖線
            /// </summary>
            DashDot = 4,
            /// <summary>
            /// 二点鎖線
            /// </summary>
            DashDotDot = 5
        }

        /// <summary>
        /// 図形の描画種別
        /// </summary>
        public enum ShapeType
        {
            /// <summary>
            /// 矩形
            /// </summary>
            Rectangle = 0,
            /// <summary>
            /// 角丸矩形
            /// </summary>
            RoundRectangle = 1,
            /// <summary>
            /// 多角形
            /// </summary>
            Regpoly = 2,
            /// <summary>
            /// 楕円
            /// </summary>
            Ellipse = 3,
            /// <summary>
            /// 扇
            /// </summary>
            Pie = 4,
            /// <summary>
            /// 弓
            /// </summary>
            Chord = 5,
            /// <summary>
            /// 弧線
            /// </summary>
            Arc = 6
        }

        /// <summary>
        /// 図形の塗りつぶし表現タイプ
        /// </summary>
        public enum FillMode
        {
            /// <summary>
            /// 塗りつぶしなし
            /// </summary>
            Null = 0,
            /// <summary>
            /// 塗りつぶしあり（並び色）
            /// </summary>
            Solid = 1,
            /// <summary>
            /// 塗りつぶしあり（ハッチ）
            /// </summary>
            Hatch = 2,
            /// <summary>
            /// 塗りつぶしあり（グラデーション）
            /// </summary>
            Gradation = 3,
            /// <summary>
            /// ユーザ定義画像
            /// </summary>
            Image = 4
        }

        /// <summary>
        /// 前景の色付け方法
        /// </summary>
        public enum ColorMode
        {
            /// <summary>
            /// 1	色(単色)
            /// </summary>
            Beta = 1,
            /// <summary>
            /// 2	ハッチ
            /// </summary>
            Hatch = 2,
            /// <summary>
            /// 3	グラデーション
            /// </summary>
            Gradation = 3,
            /// <summary>
            /// 4	ユーザー定義パターン
            /// </summary>
            Image = 4
        }

        /// <summary>
        /// 文字列の描画方向
        /// </summary>
        public enum TextDirection
        {
            /// <summary>
            /// 縦書き
            /// </summary>
            TATE = 0,
            /// <summary>
            /// 横書き
            /// </summary>
            YOKO = 1
        }

        /// <summary>
        /// 文字の整形タイプ
        /// </summary>
        public enum TextAlign
        {
            /// <summary>
            /// These values match the Align integer that GetTextInfo casts directly.
            /// </summary>
            LEFT = 0,
            CENTER = 1,
            RIGHT = 2,
            JUSTIFY = 3,
            /// <summary>
            /// 文字毎に位置調整
            /// </summary>
            FIXID = 4,
            FORCE_JUSTIFY = 5
        }

        /// <summary>
        /// Members are matched by exact integer against the root ProductName element; other
        /// integers pass through unchanged as unnamed values.
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// グループ：ラベル
            /// </summary>
            GROUP_LABEL = 33369,
            /// <summary>
            /// グループ：ジャケット
            /// </summary>
            GROUP_JACKET = 33370,
            /// <summary>
            /// テンプレートタイプ：LABEL
            /// </summary>
            LABEL = 33371,
            /// <summary>
            /// テンプレートタイプ：JACKET1
            /// </summary>
            JACEKT1 = 33372,
            /// <summary>
            /// テンプレートタイプ：JACEKT2
            /// </summary>
            JACEKT2 = 33373,
            /// <summary>
            /// テンプレートタイプ：JACEKT3
            /// </summary>
            JACEKT3 = 33374
        }
    }
}
