/*
 * Describes one screen-transition cycle and how often it happened, and turns that into two string
 * parameters: the cycle's snake-case ID and the count. Each call to sendParams reads the current
 * property values.
 */
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsScreenTransitionInfo
    {
        // GA4の画面遷移ID用画面ID
        public enum ScreenIdForTransition
        {
            Edit = 0,         // 編集
            FrameSelect = 1,  // フレーム選択
            PhotoSelect = 2,  // 写真選択
            Top = 3,          // トップ
        }

        // GAの画面遷移ID
        public enum TransitionIdForGA4
        {
            // 01/ レイアウト選択から決定するまで
            DesignEditCycle = 0,
            // 03/ 編集完了からレイアウト選択
            DesignEditCycle_2 = 1,
            // 11/ 編集完了から写真選択
            EditPhotoselectCycle = 2,
            // 21/ 編集完了からトップ
            EditTopCycle = 3
        };

        private static string CustomParamKey_TransitionId = "transition_id";
        public TransitionIdForGA4 TransitionId { get; set; }

        private static string CustomParamKey_TransitionCount = "transition_count";
        public int TransitionCount { get; set; }

        private static string TransitionId_DesignEditCycle = "design_edit_cycle";
        private static string TransitionId_DesignEditCycle_2 = "design_edit_cycle_2";
        private static string TransitionId_EditPhotoselectCycle = "edit_photoselect_cycle";
        private static string TransitionId_EditTopCycle = "edit_top_cycle";

        public Dictionary<string, object> sendParams()
        {
            // The transition count is sent as the raw number, without the bucketing applied to
            // counts in the other parameter classes.
            var p = new CustomDictionary<string, object>();

            // 画面遷移ID
            p.AddIfNotNull(CustomParamKey_TransitionId, GetTransitionIdValue());

            // 画面遷移回数
            p.AddIfNotNull(CustomParamKey_TransitionCount,
                           TransitionCount.ToString());

            return p;
        }

        private string GetTransitionIdValue()
        {
            // sendParams outputs these strings, not the enum numbers. Renaming an enum member
            // changes nothing in the output, but editing one of the strings changes the reported
            // ID.
            if (TransitionId == TransitionIdForGA4.DesignEditCycle) { return TransitionId_DesignEditCycle; }
            if (TransitionId == TransitionIdForGA4.DesignEditCycle_2) { return TransitionId_DesignEditCycle_2; }
            if (TransitionId == TransitionIdForGA4.EditPhotoselectCycle) { return TransitionId_EditPhotoselectCycle; }
            if (TransitionId == TransitionIdForGA4.EditTopCycle) { return TransitionId_EditTopCycle; }

            // A value outside the four members can arrive only through a cast, and it is reported
            // as design_edit_cycle.
            return TransitionId_DesignEditCycle;
        }
    }
}
