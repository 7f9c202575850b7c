/*
 * Packs the photo count and the four edit-tool flags from the photo-selection screen into two GA4
 * custom parameters, select_photo_count and photo_select_edit.
 */
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsPhotoSelectInfo
    {
        private static string CustomParamKey_SelectPhotoCount = "select_photo_count";
        
        private static string CustomParamKey_PhotoSelectEdit = "photo_select_edit";

        /// <summary>
        /// 編集ボタンで選択された写真の枚数
        /// </summary>
        public int SelectPhotoCount { get; set; }

        /// <summary>
        /// 編集ボタンを押した際、全て選択ボタンを利用したか
        /// </summary>
        public bool SelectPhotoEditAllSelect { get; set; }
        /// <summary>
        /// 編集ボタンを押した際、上下移動ボタンを利用したか
        /// </summary>
        public bool SelectPhotoEditUpDown { get; set; }
        /// <summary>
        /// 編集ボタンを押した際、コピーボタンを利用したか
        /// </summary>
        public bool SelectPhotoEditCopy { get; set; }
        /// <summary>
        /// 編集ボタンを押した際、選択解除ボタンを利用したか
        /// </summary>
        public bool SelectPhotoEditDeselect { get; set; }

        public System.Collections.Generic.Dictionary<string, object> sendParams()
        {
            var param = new CustomDictionary<string, object>();

            // The count is sent as a decimal string, so zero is sent as "0" rather than dropped as
            // a null value.
            param.AddIfNotNull(CustomParamKey_SelectPhotoCount, SelectPhotoCount.ToString());
            param.AddIfNotNull(CustomParamKey_PhotoSelectEdit, GetPhotoSelectEditValue());
            
            return param;
        }

        /// <summary>
        /// Encodes the flags as a bit sum: all-select is 1, up/down is 2, copy is 4 and deselect is
        /// 8. For example, up/down plus deselect gives 2 | 8 = 10. The result always lies between
        /// "0" and "15".
        /// </summary>
        private string GetPhotoSelectEditValue()
        {
            int flgNum = 0;

            if(SelectPhotoEditAllSelect)
            {
                flgNum |= 1;
            }
            if(SelectPhotoEditUpDown)
            {
                flgNum |= 2;
            }
            if(SelectPhotoEditCopy)
            {
                flgNum |= 4;
            }
            if(SelectPhotoEditDeselect)
            {
                flgNum |= 8;

            }

            return flgNum.ToString();
        }
    }
}
