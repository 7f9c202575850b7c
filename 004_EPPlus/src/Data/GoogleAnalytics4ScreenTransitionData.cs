/*
 * Keeps a short history of visited screens and counts how often it ends in one of four fixed
 * back-and-forth cycles. AddTransitionCache records each screen, skips a screen repeated back to
 * back, trims the history to four entries and then calls CheckTransition. CheckTransition compares
 * the end of the history with each pattern and, on a match, has AddTransitionInfo raise the count
 * for that cycle in TransitionDatas. The history and the counts both grow over the object's
 * lifetime, and nothing here clears them.
 */
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EPPlus.Data
{
    /// <summary>
    /// 画面遷移情報(WebGL)
    /// </summary>
    public class GoogleAnalytics4ScreenTransitionData
    {
        /// <summary>
        /// 画面ID遷移キャッシュ
        /// </summary>
        public List<AnalyticsScreenTransitionInfo.ScreenIdForTransition> ScreenIdCache;
        /// <summary>
        /// 遷移ケースの配列
        /// </summary>
        public List<TransitionData> TransitionDatas { get; private set; }
        /// <summary>
        /// ある遷移ケースのパターン1
        /// </summary>
        private List<AnalyticsScreenTransitionInfo.ScreenIdForTransition> EditCyclePattern { get; set; }
        /// <summary>
        /// ある遷移ケースのパターン2
        /// </summary>
        private List<AnalyticsScreenTransitionInfo.ScreenIdForTransition> EditCycle2Pattern { get; set; }
        /// <summary>
        /// ある遷移ケースのパターン3
        /// </summary>
        private List<AnalyticsScreenTransitionInfo.ScreenIdForTransition> EditPhotoSelectCyclePattern { get; set; }
        /// <summary>
        /// ある遷移ケースのパターン4
        /// </summary>
        private List<AnalyticsScreenTransitionInfo.ScreenIdForTransition> EditTopCyclePattern { get; set; }
        /// <summary>
        /// 初期化
        /// </summary>
        public GoogleAnalytics4ScreenTransitionData()
        {
            // Holds at most four entries when filled only through AddTransitionCache.
            ScreenIdCache = new List<AnalyticsScreenTransitionInfo.ScreenIdForTransition>();
            TransitionDatas = new List<TransitionData>();

            EditCyclePattern = new List<AnalyticsScreenTransitionInfo.ScreenIdForTransition>()
            {
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.FrameSelect,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
            };

            // This is the longest pattern at four entries, which is why the history is capped at
            // four.
            EditCycle2Pattern = new List<AnalyticsScreenTransitionInfo.ScreenIdForTransition>()
            {
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.PhotoSelect,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.FrameSelect,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
            };

            EditPhotoSelectCyclePattern = new List<AnalyticsScreenTransitionInfo.ScreenIdForTransition>()
            {
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.PhotoSelect,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
            };

            // This is the only pattern that ends on Top instead of Edit.
            EditTopCyclePattern = new List<AnalyticsScreenTransitionInfo.ScreenIdForTransition>()
            {
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Edit,
                AnalyticsScreenTransitionInfo.ScreenIdForTransition.Top,
            };
        }
        /// <summary>
        /// 画面遷移情報に追加する
        /// </summary>
        /// <param name="screenId">画面ID</param>
        public void AddTransitionCache(AnalyticsScreenTransitionInfo.ScreenIdForTransition screenId)
        {
            // The Count check matters because LastOrDefault on an empty list returns the enum's
            // default member, which could equal screenId and wrongly drop the first screen.
            // Staying on one screen, such as Edit followed by Edit, adds nothing.
            if(ScreenIdCache.Count > 0 && ScreenIdCache.LastOrDefault() == screenId)
            {
                return;
            }

            ScreenIdCache.Add(screenId);

            // Drops the oldest entry. For example, [Top, Edit, PhotoSelect, FrameSelect] plus Edit
            // becomes [Edit, PhotoSelect, FrameSelect, Edit], which matches EditCycle2Pattern.
            if(ScreenIdCache.Count > 4)
            {
                ScreenIdCache.RemoveAt(0);
            }

            // Any exception from matching or counting is swallowed, so the screen stays recorded
            // even if counting fails.
            try
            {
                CheckTransition();
            }
            catch { }
        }
        /// <summary>
        /// 遷移キャッシュとケースを照らし合わせる
        /// </summary>
        public void CheckTransition()
        {
            // The endings of the four patterns differ, so at most one matches per call. A cycle
            // counts again each time it completes: Edit, FrameSelect, Edit, FrameSelect, Edit
            // counts DesignEditCycle at the third and fifth screen, because after trimming the
            // history is [FrameSelect, Edit, FrameSelect, Edit].
            if(this.EndsWithSequence(ScreenIdCache,EditCyclePattern))
            {
                AddTransitionInfo(AnalyticsScreenTransitionInfo.TransitionIdForGA4.DesignEditCycle);
                return;
            }

            if(this.EndsWithSequence(ScreenIdCache, EditCycle2Pattern))
            {
                AddTransitionInfo(AnalyticsScreenTransitionInfo.TransitionIdForGA4.DesignEditCycle_2);
                return;
            }

            if(this.EndsWithSequence(ScreenIdCache, EditPhotoSelectCyclePattern))
            {
                AddTransitionInfo(AnalyticsScreenTransitionInfo.TransitionIdForGA4.EditPhotoselectCycle);
                return;
            }

            if(this.EndsWithSequence(ScreenIdCache, EditTopCyclePattern))
            {
                AddTransitionInfo(AnalyticsScreenTransitionInfo.TransitionIdForGA4.EditTopCycle);
                return;
            }
        }
        /// <summary>
        /// 遷移カウントを追加する
        /// </summary>
        /// <param name="transitionId">遷移ケースのID</param>
        private void AddTransitionInfo(AnalyticsScreenTransitionInfo.TransitionIdForGA4 transitionId)
        {
            // This is a linear search, and TransitionDatas keeps one entry per transition ID, so
            // the first entry found is the only one.
            foreach (var transitionData in TransitionDatas)
            {
                if(transitionData.TransitionId == transitionId)
                {
                    transitionData.TransitionCount += 1;
                    return;
                }
            }

            // The first time a cycle is seen, its count starts at 1.
            var newData = new TransitionData(transitionId,1);
            TransitionDatas.Add(newData);
        }
        /// <summary>
        /// 遷移ケースの格納
        /// </summary>
        public class TransitionData
        {
            public TransitionData(AnalyticsScreenTransitionInfo.TransitionIdForGA4 transitionId,int transitionCount)
            {
                TransitionId = transitionId;
                TransitionCount = transitionCount;
            }
            /// <summary>
            /// 遷移ケースのID
            /// </summary>
            public AnalyticsScreenTransitionInfo.TransitionIdForGA4 TransitionId { get; set; }
            /// <summary>
            /// 遷移ケースのカウント
            /// </summary>
            public int TransitionCount { get; set; }
        }
        /// <summary>
        /// リストが部分リストと一致するか
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="targetList">判定を行うリスト</param>
        /// <param name="patternList">指定したリストに含まれているリスト</param>
        /// <returns>含まれているか</returns>
        public bool ContainsSubsequence<T>(List<T> targetList, List<T> patternList)
        {
            // An empty pattern gives false here, unlike StartsWithSequence and EndsWithSequence,
            // which return true for an empty pattern.
            if (patternList.Count == 0 || patternList.Count > targetList.Count)
            {
                return false;
            }

            // Tries each start position from which the pattern still fits. For example, a target
            // of 4 and a pattern of 3 tries i = 0 and i = 1.
            for (int i = 0; i <= targetList.Count - patternList.Count; i++)
            {
                bool match = true;
                for (int j = 0; j < patternList.Count; j++)
                {
                    // EqualityComparer<T>.Default lets the generic method compare enum values or
                    // any other T by their default equality.
                    if (!EqualityComparer<T>.Default.Equals(targetList[i + j], patternList[j]))
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 判定リストの先頭が指定リスト通りかを判定
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="fullList">判定するリスト</param>
        /// <param name="prefixList">指定リスト</param>
        /// <returns>先頭がパターン通りか</returns>
        private bool StartsWithSequence<T>(List<T> fullList, List<T> prefixList)
        {
            // An empty prefix skips the loop and returns true.
            if (prefixList.Count > fullList.Count)
                return false;

            for (int i = 0; i < prefixList.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(fullList[i], prefixList[i]))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// 判定リストの末尾が指定リスト通りかを判定
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="fullList">判定するリスト</param>
        /// <param name="suffixList">指定リスト</param>
        /// <returns>末尾がパターン通りか</returns>
        private bool EndsWithSequence<T>(List<T> fullList, List<T> suffixList)
        {
            // An empty suffix skips the loop and returns true.
            if (suffixList.Count > fullList.Count)
                return false;

            // Aligns the suffix with the end of the list. For example, with a list of 4 and a
            // suffix of 3, offset is 1 and positions 1 to 3 are compared.
            int offset = fullList.Count - suffixList.Count;

            for (int i = 0; i < suffixList.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(fullList[offset + i], suffixList[i]))
                    return false;
            }

            return true;
        }
    }
}
