/*
 * Builds resource paths for window images; TitleBarClose joins the resource folder and the
 * close-button file name with Path.Combine on each read.
 */
using System;
using System.IO;
using EPPlus.Util;

namespace EPPlus.Data
{
	static class ImagePathData
    {

        private const string BASE_PATH
            = @"/EPPlus;component/Resources";
        private const string TITLEBAR_CLOSE
            = "btn_wd_close.png";

        /// <summary>
        /// タイトルバー閉じる
        /// </summary>
        public static String TitleBarClose
        {
            get
            {
                return Path.Combine(BASE_PATH, TITLEBAR_CLOSE);
            }
        }
    }
}
