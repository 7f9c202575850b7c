/*
 * Builds the informational messages shown while editing: in ID-card two-sided mode it adds one
 * resource string, chosen by whether the front or back side is being edited.
 */
using EPPlus.Data;
using System.Collections.Generic;

namespace EPPlus.Util
{
    /// <summary>
    /// 編集情報ユーティリティです。
    /// </summary>
    internal class EditInformationUtil
    {
        /// <summary>
        /// インフォメッセージのリストを作成します。
        /// </summary>
        /// <returns>インフォメッセージのリスト</returns>
        public static List<string> CreateInfoMessageList()
        {
            List<string> infoMessageList = new List<string>();
            var project = ProjectManager.GetInstance();
            //IDカード表裏インポート　インフォメッセージ
            if (project.IsIdCardTwoSideMode())
            {
                if (project.IsIdCardFrontEdit())  //表編集
                {
                    infoMessageList.Add(EPPlus.Properties.Resources.IDS_IDCARD_INFO_EDIT_FRONT);
                }
                else                             //裏編集
                {
                    infoMessageList.Add(EPPlus.Properties.Resources.IDS_IDCARD_INFO_EDIT_BACK);
                }
            }

            // Outside two-sided mode, the list is returned empty, never null.
            return infoMessageList;
        }
        public EditInformationUtil()
        {
        }
    }
}
