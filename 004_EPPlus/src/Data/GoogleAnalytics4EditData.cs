using System;

namespace EPPlus.Data
{
    /// <summary>
    /// 編集機能使用状況データ
    /// </summary>
    public class GoogleAnalytics4EditData
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GoogleAnalytics4EditData()
        {
            // Editing time is counted from construction, so create a new instance whenever editing
            // starts.
            this.EditStartTime = DateTime.Now;
        }

        #endregion

        #region プロパティ

        // 写真フレーム入れ替え回数
        public int PhotoFrameSwap { get; set; } = 0;
        // 写真フレーム交換回数
        public int PhotoFrameReplace { get; set; } = 0;
        // 写真スタンプ配置回数
        public int PhotoStampCount { get; set; } = 0;
        /// <summary>
        /// 明るさ等自動補正ボタンを押したか
        /// </summary>
        public bool PhotoEditAPF { get; set; } = false;
        /// <summary>
        /// 逆光補正ボタンを押したか
        /// </summary>
        public bool PhotoEditBacklit { get; set; } = false;
        /// <summary>
        /// 写真補正パネルで補正を行ったか
        /// </summary>
        public bool PhotoEditCorrection { get; set; } = false;
        /// <summary>
        /// 写真補正パネルで透明度を変更を行ったか
        /// </summary>
        public bool PhotoEditTransparency { get; set; } = false;
        /// <summary>
        /// 写真補正パネルでぼかしを行ったか
        /// </summary>
        public bool PhotoEditBlur { get; set; } = false;
        /// <summary>
        /// 焼き込みボタンを押したか
        /// </summary>
        public bool PhotoEditApply { get; set; } = false;
        /// <summary>
        /// トリミングボタンを押したか
        /// </summary>
        public bool PhotoEditTrimming { get; set; } = false;
        /// <summary>
        /// 写真を入れ替えたか
        /// </summary>
        public bool PhotoEditReplacement { get; set; } = false;
        // QRスタンプ配置回数
        public int QRStampCount { get; set; } = 0;
        /// <summary>
        /// テキストフレームで影を使用したか
        /// </summary>
        public bool TextEditShadow { get; set; } = false;
        /// <summary>
        /// テキストフレームで文字の向きを使用したか
        /// </summary>
        public bool TextEditDirection { get; set; } = false;
        /// <summary>
        /// テキストフレームで図形編集を使用したか
        /// </summary>
        public bool TextEditArc { get; set; } = false;
        /// <summary>
        /// 背景色を変更したか
        /// </summary>
        public bool BackgroundEditColor { get; set; } = false;
        /// <summary>
        /// 背景柄を変更したか
        /// </summary>
        public bool BackgroundEditPattern { get; set; } = false;
        /// <summary>
        /// 背景柄のオリジナル画像を使用したか
        /// </summary>
        public bool BackgroundEditOriginalPattern { get; set; } = false;
        /// <summary>
        /// 拡大揃えボタンを使用したか
        /// </summary>
        public bool StandardEditScale { get; set; } = false;
        /// <summary>
        /// 前面揃えボタンを使用したか
        /// </summary>
        public bool StandardEditFrontBack { get; set; } = false;
        /// <summary>
        /// 回転揃えボタンを使用したか
        /// </summary>
        public bool StandardEditRotate { get; set; } = false;
        /// <summary>
        /// 中央揃えボタンを使用したか
        /// </summary>
        public bool StandardEditCentering { get; set; } = false;
        /// <summary>
        /// オブジェクトをそろえるパネルから揃えたか
        /// </summary>
        public bool StandardEditAlignment { get; set; } = false;
        /// <summary>
        /// リピートボタンを使用したか
        /// </summary>
        public bool StandardEditDetile { get; set; } = false;
        /// <summary>
        /// 編集開始時間
        /// </summary>
        public DateTime EditStartTime { get; set; }

        /// <summary>
        /// 編集画面が表示されていた時間
        /// </summary>
        /// <returns>編集画面が表示されていた時間（単位:秒）</returns>
        public int GetEditTime()
        {
            // Measured up to the moment of the call, so calling it later reports a longer time.
            var endTime = DateTime.Now;

            if (this.EditStartTime == default(DateTime) || endTime == default(DateTime)) { return 0; }
            // Local clock: a backward clock change gives 0.
            if (endTime < this.EditStartTime) { return 0; }

            var timeSpan = endTime - this.EditStartTime;

            return (int)timeSpan.TotalSeconds;
        }

        #endregion
    }
}
