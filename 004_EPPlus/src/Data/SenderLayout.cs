/*
 * Holds the ratio rectangles that place each sender field (postcode, two address lines, names,
 * phone and e-mail) when an envelope is drawn. SenderNameSetLayout groups the family, first and
 * joint name rectangles between a top and a bottom margin rectangle. SenderRect is a plain holder
 * of position, size, text direction and alignment.
 */
using System.Windows;

namespace EPPlus.Data
{
    /// <summary>
    /// 封筒作成での宛名項目を作図するための、作成比率情報をまとめたクラス
    /// </summary>
    public class SenderLayout
    {
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// 郵便番号を作図する比率
        /// </summary>
        public SenderRect Postcode { get; set; }
        /// <summary>
        /// 住所１を作図する比率
        /// </summary>
        public SenderRect Address1 { get; set; }
        /// <summary>
        /// 住所２を作図する比率
        /// </summary>
        public SenderRect Address2 { get; set; }
        /// <summary>
        /// 姓名（および連名）を作図する比率
        /// </summary>
        public SenderNameSetLayout SenderNameSetLayout { get; set; }
        /// <summary>
        /// 電話番号を作図する比率
        /// </summary>
        public SenderRect Phone { get; set; }
        /// <summary>
        /// ｅメールアドレスを作図する比率
        /// </summary>
        public SenderRect EMail { get; set; }
    }
    /// <summary>
    /// 姓名（および連名）を作図する割合情報のクラス
    /// </summary>
    public class SenderNameSetLayout
    {
        /// <summary>
        /// 姓名の上余白の作図比率
        /// </summary>
        public SenderRect TopMargin { get; set; }
        /// <summary>
        /// 姓の作図比率
        /// </summary>
        public SenderRect FamilyName { get; set; }
        /// <summary>
        /// 名の作図比率
        /// </summary>
        public SenderRect FirstName { get; set; }
        /// <summary>
        /// 連名の作図比率の参照配列
        /// </summary>
        public SenderRect[] JointNames { get; set; }
        /// <summary>
        /// 姓名の下余白の作図比率
        /// </summary>
        public SenderRect BottomMargin { get; set; }
        /// <summary>
        /// 姓名の作図外形
        /// </summary>
        public Rect Rect
        {
            // The outline runs from margin to margin. For non-horizontal text, X goes from
            // BottomMargin.X to TopMargin's right edge, and Y and height come from BottomMargin.
            // For horizontal text, TopMargin gives X and width, and the height runs down to
            // BottomMargin's bottom. For example, vertical text with TopMargin X 0.8 and width
            // 0.1, and BottomMargin X 0.2, Y 0.1 and height 0.7, gives Rect(0.2, 0.1, 0.7, 0.7).
            // FamilyName, TopMargin and BottomMargin must be set.
            get
            {
                if (FamilyName.Direction != SenderTextDirection.Horizontal)
                    return new Rect( BottomMargin.X, BottomMargin.Y, TopMargin.X + TopMargin.Width - BottomMargin.X, BottomMargin.Height );
                else
                    return new Rect( TopMargin.X, TopMargin.Y, TopMargin.Width, BottomMargin.Y + BottomMargin.Height - TopMargin.Y );
            }
        }
    }

    /// <summary>
    /// 封筒作成での宛名項目を作図するための、作図比率要素を格納したクラス
    /// </summary>
    public class SenderRect
    {
        /// <summary>
        /// Coordinates default to zero, and text defaults to horizontal and left-aligned, as in the
        /// four-value constructor.
        /// </summary>
        public SenderRect()
        {
            Direction = SenderTextDirection.Horizontal;
            Alignment = SenderTextAlignment.Left;
        }
        public SenderRect( double x, double y, double w, double h )
        {
            X = x;
            Y = y;
            Width = w;
            Height = h;
            Direction = SenderTextDirection.Horizontal;
            Alignment = SenderTextAlignment.Left;
        }
        public SenderRect( double x, double y, double w, double h, SenderTextDirection direction, SenderTextAlignment alignment )
        {
            X = x;
            Y = y;
            Width = w;
            Height = h;
            Direction = direction;
            Alignment = alignment;
        }

        public SenderTextDirection Direction { get; set; }
        public SenderTextAlignment Alignment { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
