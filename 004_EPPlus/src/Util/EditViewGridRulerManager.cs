/*
 * Holds, as one lazily created shared instance, the edit view's measurements that other code
 * assigns: the viewbox and paper sizes, the display scale, the grid origin and its offsets.
 * Derived members turn paper-based values into display units by multiplying by
 * ViewboxDisplayRatio, and also by Scale for grid intervals and item sizes. GetSnappedLeftTopPoint
 * uses these same factors to move an item's top-left point onto nearby grid lines. The properties
 * must be set before the derived values are read, because zero sizes or a zero Scale make the
 * derived values zero.
 */
using System;
using System.Windows;
using EPPlus.UI;

namespace EPPlus.Util
{
    /// <summary>
    /// 編集側PreviewGrid線＆定規管理用クラス
    /// </summary>
    class EditViewGridRulerManager
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        private static EditViewGridRulerManager _instance;

        /// <summary>
        /// インスタンス取得処理
        /// </summary>
        /// <returns></returns>
        public static EditViewGridRulerManager GetInstance()
        {
            // The instance is created on the first call and reused after that, so every caller
            // shares the same measurements.
            if (_instance == null)
            {
                _instance = new EditViewGridRulerManager();
            }
            return _instance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private EditViewGridRulerManager() { }

        /// <summary>
        /// Viewbox表示幅
        /// </summary>
        public double EditViewboxWidth { get; set; }

        /// <summary>
        /// Viewbox表示の高さ
        /// </summary>
        public double EditViewboxHeight { get; set; }

        /// <summary>
        /// 用紙Width
        /// </summary>
        public double PaperWidth { get; set; }

        /// <summary>
        /// 用紙Height
        /// </summary>
        public double PaperHeight { get; set; }

        /// <summary>
        /// 編集エリア表示スケール
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// 編集エリアGird線表示幅
        /// </summary>
        public double EditViewWidth { get; set; }

        /// <summary>
        /// 編集エリアGird線表示高さ
        /// </summary>
        public double EditViewHeight { get; set; }

        /// <summary>
        /// 編集エリアGird線‐基点原点からの移動X軸幅
        /// </summary>
        public double CenterOffsetX { get; set; }

        /// <summary>
        /// 編集エリアGird線‐基点原点からの移動Y軸幅
        /// </summary>
        public double CenterOffsetY { get; set; }

        /// <summary>
        /// Grid線起点(左上座標)
        /// </summary>
        public Point BasePosition { get; set; }

        /// <summary>
        /// 倍率補正係数
        /// </summary>
        public double ViewboxDisplayRatio
        {
            // The width ratio is preferred, and the height ratio is used only when a width is not
            // positive. A result of 0 means there is no usable size. Example: EditViewboxWidth 800
            // and PaperWidth 400 give 2.
            get
            {
                if (EditViewboxWidth > 0 && PaperWidth > 0)
                {
                    return EditViewboxWidth / PaperWidth;
                }
                if (EditViewboxHeight > 0 && PaperHeight > 0)
                {
                    return EditViewboxHeight / PaperHeight;
                }
                return 0;
            }
        }

        /// <summary>
        /// 表示倍率補正FrameのX値からの移動幅
        /// </summary>
        public double CenterOffsetXWithDisplay
        {
            get
            {
                // Example: CenterOffsetX 15 with a ratio of 2 gives 30. With no usable ratio the
                // result is 0, not the raw offset.
                if (ViewboxDisplayRatio <= 0)
                {
                    return 0;
                }
                return this.CenterOffsetX * ViewboxDisplayRatio;
            }
        }

        /// <summary>
        /// 表示倍率補正FrameのY値からの移動幅
        /// </summary>
        public double CenterOffsetYWithDisplay
        {
            get
            {
                if (ViewboxDisplayRatio <= 0)
                {
                    return 0;
                }
                return this.CenterOffsetY * ViewboxDisplayRatio;
            }
        }

        /// <summary>
        /// 表示倍率補正Frameの画像間隔
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public double GetIntervalWithDisplay(double interval)
        {
            // The interval goes through ScreenUtil.MM2PX, then Scale and the viewbox ratio are
            // applied. Example: if MM2PX returns 40, Scale 0.5 and ratio 2 give 40. The result is
            // 0 when either factor is not positive.
            if (this.Scale <= 0 || ViewboxDisplayRatio <= 0)
            {
                return 0;
            }
            return ScreenUtil.MM2PX(interval ) * this.Scale * this.ViewboxDisplayRatio;
        }

        /// <summary>
        /// スナップによって調整された座標取得
        /// </summary>
        /// <param name="item">貼り付けオブジェクト</param>
        /// <param name="itemLeftTopPoint">オブジェクト左上座標</param>
        /// <returns>スナップによって調整された座標</returns>
        public Point GetSnappedLeftTopPoint(EditViewItemBase item, Point itemLeftTopPoint)
        {
            // The grid interval comes from AppConfig and is converted into the same display units
            // as BasePosition and itemLeftTopPoint.
            double interval = this.GetIntervalWithDisplay(AppConfig.GetInstance().GridInterval);

            //グリッド・アライメント補正位置
            Point basePosition = this.BasePosition;

            //配置アイテムのサイズを元に回転後を加味した枠を作成
            Size itemSizeForSnap = item.GetItemSizeForSnap();
            // The item's snap size is scaled by the same Scale and ratio as the interval, so the
            // box and the grid are measured alike.
            Rect itemRctForSnap = new Rect(itemLeftTopPoint.X, itemLeftTopPoint.Y, itemSizeForSnap.Width * this.Scale * this.ViewboxDisplayRatio, itemSizeForSnap.Height * this.Scale * this.ViewboxDisplayRatio);
            // Angles such as 45 or 135 return the point exactly as given and skip the rotation and
            // rounding steps.
            if (item.RotateAngle % 90 != 0)
            {
                //垂直・水平以外はスナップしない
                return itemLeftTopPoint;
            }

            //回転時の座標補正
            bool isRotateAjustX = item.RotateAngle == 90 || item.RotateAngle == 270;
            // At 90 or 270 degrees the visible box has its width and height swapped about the same
            // centre. Example: a 100 by 40 box at (0,0) becomes a 40 by 100 box at (30,-30), and
            // both have the centre (50,20).
            if (isRotateAjustX)
            {
                double leftX = itemRctForSnap.Left + (itemRctForSnap.Width - itemRctForSnap.Height) / 2;
                double topY = itemRctForSnap.Top + (itemRctForSnap.Height - itemRctForSnap.Width) / 2;
                itemRctForSnap = new Rect(leftX, topY, itemRctForSnap.Height, itemRctForSnap.Width);
            }


            //スナップをかける図形の左上座標決める
            Point snapApliedLeftTopPoint = new Point(itemRctForSnap.X, itemRctForSnap.Y);
            // Each edge is expressed in grid steps from BasePosition. Example: interval 10, base X
            // 5 and left 26.5 give 2.15.
            double itemLeft = (itemRctForSnap.Left - basePosition.X) / interval;
            double itemRight = (itemRctForSnap.Right - basePosition.X) / interval;
            double itemTop = (itemRctForSnap.Top - basePosition.Y) / interval;
            double itemBottom = (itemRctForSnap.Bottom - basePosition.Y) / interval;

            //スナップ付加
            bool isSnapedLeft = false;
            bool isSnapedRight = false;

            bool isSnapedTop = false;
            bool isSnapedBottom = false;


            //四捨五入で最寄りのグリッド位置を算出
            double left = Math.Round(itemLeft, MidpointRounding.AwayFromZero);
            double right = Math.Round(itemRight, MidpointRounding.AwayFromZero);
            double top = Math.Round(itemTop, MidpointRounding.AwayFromZero);
            double bottom = Math.Round(itemBottom, MidpointRounding.AwayFromZero);

            //スナップをかける判定
            if (Math.Abs(left - itemLeft) < 0.2)
            {
                isSnapedLeft = true;
            }
            if (Math.Abs(right - itemRight) < 0.2)
            {
                isSnapedRight = true;
            }
            if (Math.Abs(top - itemTop) < 0.2)
            {
                isSnapedTop = true;
            }
            if (Math.Abs(bottom - itemBottom) < 0.2)
            {
                isSnapedBottom = true;
            }

            //新XY座標計算
            if (isSnapedLeft && !isSnapedRight)
            {
                //左側だけにスナップをかける
                snapApliedLeftTopPoint.X = basePosition.X + (left * interval);
            }
            else if (!isSnapedLeft && isSnapedRight)
            {
                //右側だけにスナップをかける
                snapApliedLeftTopPoint.X = basePosition.X + (right * interval) - itemRctForSnap.Width;
            }
            else if (isSnapedLeft && isSnapedRight)
            {
                // When both edges are close, the one with the smaller gap wins, and an equal gap
                // goes to the left edge. A right snap subtracts the box width so that the right
                // edge, not the left, lands on the line.
                bool isNearLeft = Math.Abs(left - itemLeft) <= Math.Abs(right - itemRight);
                if (isNearLeft)
                {
                    //左側に近い判定で左側にスナップをかける
                    snapApliedLeftTopPoint.X = basePosition.X + (left * interval);
                }
                else
                {
                    //右側に近い判定で右側にスナップをかける
                    snapApliedLeftTopPoint.X = basePosition.X + (right * interval) - itemRctForSnap.Width;
                }
            }
            else
            {
                //[do noting]
            }

            // The vertical axis follows the same rules, with the top edge taking ties.
            if (isSnapedTop && !isSnapedBottom)
            {
                //上側だけにスナップをかける
                snapApliedLeftTopPoint.Y = basePosition.Y + (top) * interval;
            }
            else if (!isSnapedTop && isSnapedBottom)
            {
                //下側だけにスナップをかける
                snapApliedLeftTopPoint.Y = basePosition.Y + (bottom) * interval - itemRctForSnap.Height;
            }
            else if (isSnapedTop && isSnapedBottom)
            {
                bool isNearTop = Math.Abs(top - itemTop) <= Math.Abs(bottom - itemBottom);
                if (isNearTop)
                {
                    //上側に近い判定で上側にスナップをかける
                    snapApliedLeftTopPoint.Y = basePosition.Y + top * interval;
                }
                else
                {
                    //下側に近い判定で下側にスナップをかける
                    snapApliedLeftTopPoint.Y = basePosition.Y + (bottom * interval) - itemRctForSnap.Height;
                }
            }
            else
            {
                //[do noting]
            }

            //回転時の座標補正
            if (isRotateAjustX)
            {
                // This undoes the earlier swap, so the result is the top-left of the item's own
                // box. Example: the snapped 40 by 100 box at (30,-30) gives left 30 − 30 = 0 and
                // top −30 + 30 = 0, which is the original (0,0).
                Rect snapApliedLeftTopPointRct = new Rect(snapApliedLeftTopPoint.X, snapApliedLeftTopPoint.Y, itemRctForSnap.Width, itemRctForSnap.Height);//操作用枠情報補正
                double adjustLeftX = snapApliedLeftTopPointRct.Left - (snapApliedLeftTopPointRct.Height - snapApliedLeftTopPointRct.Width) / 2;
                double adjustTopY = snapApliedLeftTopPointRct.Top + (snapApliedLeftTopPointRct.Height - snapApliedLeftTopPointRct.Width) / 2;

                snapApliedLeftTopPointRct = new Rect(adjustLeftX, adjustTopY, snapApliedLeftTopPointRct.Height, snapApliedLeftTopPointRct.Width);

                snapApliedLeftTopPoint.X = snapApliedLeftTopPointRct.Left;
                snapApliedLeftTopPoint.Y = snapApliedLeftTopPointRct.Top;
            }
            // On an axis where no edge snapped, the coordinate equals the input one, also for
            // rotated items, because the swap and its inverse cancel out.
            return snapApliedLeftTopPoint;
        }
    }
}
