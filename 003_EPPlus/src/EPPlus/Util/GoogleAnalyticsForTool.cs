/*
 * Tracks how often each tool action is used. It keeps a count per action in memory and stores
 * totals as values under one key in the current user's registry hive. Callers get a shared
 * instance through GetInstance, record actions with Add, then call Regist. Regist writes this
 * assembly's file version and adds each in-memory count to its stored total through UpdateCounter.
 * GetCount and GetAppVersionFromReg read the registry, not the in-memory list, so a count appears
 * there only after Regist. Registry errors are caught rather than thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Net.Http;

namespace EPPlus.Util
{
    /// <summary>
    /// Mivolix Photo+Tool の Google Analytics のカウンターを管理するクラス
    /// </summary>
    public class GoogleAnalyticsForTool
    {
        #region 定数定義
        /// <summary>
        /// Subkey opened under HKEY_CURRENT_USER; the constants that follow name the values inside
        /// it, one for the version and one per counter.
        /// </summary>
        private static readonly string GA_REG_KEY = @"Software\MIVOLIX\Mivolix Photo+ Tool";
        private static readonly string GA_REGENTRY_APPVER = "App_Version";
        private static readonly string GA_REGENTRY_DROP_PHOTO = "Drop_Photo";
        private static readonly string GA_REGENTRY_DROP_DOC = "Drop_Document";
        private static readonly string GA_REGENTRY_CLIP_BLOCK = "Clip_Block";
        private static readonly string GA_REGENTRY_CLIP_WINDOW = "Clip_Window";
        private static readonly string GA_REGENTRY_CLIP_FULL = "Clip_Full";
        #endregion
        #region カウンタークラス定義
        /// <summary>
        /// Pairs a CountType with its pending in-memory count and the registry value name its total
        /// is stored under.
        /// </summary>
        private class GACounter
        {
            public GACounter(CountType type, int count, string regEntry)
            {
                this.Type = type;
                this.Count = count;
                this.RegEntry = regEntry;
            }
            /// <summary>
            /// カウンタータイプ
            /// </summary>
            public CountType Type
            {
                get;
                private set;
            }
            /// <summary>
            /// カウンター
            /// </summary>
            public int Count
            {
                get;
                set;
            }
            /// <summary>
            /// レジストリキー
            /// </summary>
            public string RegEntry
            {
                get;
                private set;
            }
        }
        #endregion
        #region カウント制限列挙
        /// <summary>
        /// Selects whether UpdateCounter adds the pending count to the stored total or writes it
        /// over the total.
        /// </summary>
        private enum UpdateCountFlag
        {
            /// <summary>
            /// 増加
            /// </summary>
            ucfIncrease,
            /// <summary>
            /// 更新
            /// </summary>
            ucfUpdate
        }
        /// <summary>
        /// カウンター種別列挙
        /// </summary>
        public enum CountType
        { 
            /// <summary>
            /// ドロップ　-写真
            /// </summary>
            DropPhoto,
            /// <summary>
            /// ドロップ　-文書
            /// </summary>
            DropDocument,
            /// <summary>
            /// クリップ　-枠指定
            /// </summary>
            ClipBlock,
            /// <summary>
            /// クリップ　-枠指定-ウインドウキャプチャ
            /// </summary>
            ClipWindow,
            /// <summary>
            /// クリップ　-全体
            /// </summary>
            ClipFull
        }
        #endregion
        // インスタンス
        private static GoogleAnalyticsForTool _instance = null;
        /// <summary>
        /// Holds one GACounter per CountType, filled by the constructor; counts here are pending
        /// amounts, not stored totals.
        /// </summary>
        private List<GACounter> listGACounter; // カウンターリスト

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        /// <returns></returns>
        public static GoogleAnalyticsForTool GetInstance()
        {
            // Created on the first call and reused by every later call.
            if(_instance == null)
            {
                _instance = new GoogleAnalyticsForTool();
            }
            return _instance;
        }
        #region 公開プロパティ

        /// <summary>
        /// アプリケーションバージョン
        /// </summary>
        public string AppVersion
        {
            // Each read goes to the registry, so it shows what was last written there, or "" when
            // the key is absent.
            get { return GetAppVersionFromReg(); }
            private set { SetAppVersionToReg(value); }
        }
        #endregion
        #region ctor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GoogleAnalyticsForTool()
        {
            // One counter per CountType, each starting at 0 pending.
            listGACounter = new List<GACounter>();
            listGACounter.Add(new GACounter(CountType.DropPhoto, 0, GA_REGENTRY_DROP_PHOTO));
            listGACounter.Add(new GACounter(CountType.DropDocument, 0, GA_REGENTRY_DROP_DOC));
            listGACounter.Add(new GACounter(CountType.ClipBlock, 0, GA_REGENTRY_CLIP_BLOCK));
            listGACounter.Add(new GACounter(CountType.ClipWindow, 0, GA_REGENTRY_CLIP_WINDOW));
            listGACounter.Add(new GACounter(CountType.ClipFull, 0, GA_REGENTRY_CLIP_FULL));
        }
        #endregion

        /// <summary>
        /// 指定のカウンタータイプのカウンターを増加させる。
        /// </summary>
        /// <param name="type">増加させるカウンタータイプ</param>
        public void Add(CountType type)
        {
            foreach (var item in listGACounter)
            {
                item.Count = 0;
                if(item.Type == type)
                {
                    item.Count += 1;
                }
            }
        }

        /// <summary>
        /// 指定したカウンタータイプのカウント数を取得。
        /// </summary>
        /// <param name="type">取得するカウンタータイプ</param>
        /// <returns>指定のカウンタータイプのカウント数</returns>
        public int GetCount(CountType type)
        {
            int? ret = 0;

            // The constructor adds an entry for every CountType, so the null branch only matters
            // for a value outside the enum.
            var target = listGACounter.Find(o => o.Type == type);
            if(target == null)
                return 0;
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(GA_REG_KEY);

                if (key != null)
                {
                    // The as cast yields null when the value is missing or not stored as an int,
                    // and the check below turns that into 0; an exception also leaves the result
                    // at 0.
                    ret = key.GetValue(target.RegEntry) as int?;
                }
            }
            catch (Exception)
            {
            }
            if (ret == null)
                return 0;

            return (int)ret;
        }

        /// <summary>
        /// レジストリにカウンターを登録する。
        /// </summary>
        public void Regist()
        {
            // The version comes from the file that holds this code and is written through the
            // private AppVersion setter.
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            AppVersion = ver.FileVersion;

            foreach (var item in listGACounter)
            {
                // Adds each pending count to its stored total; the bool result is not checked, so
                // a failed write raises nothing here.
                UpdateCounter(item, UpdateCountFlag.ucfIncrease);
            }
        }

        /// <summary>
        /// 全ての カウンターをリセット
        /// </summary>
        public void ResetAll()
        {
            foreach (var item in listGACounter)
            {
                // Pending count and stored total both end at 0.
                item.Count = 0;
                // ucfUpdate writes the 0 straight over the stored total instead of adding to it.
                UpdateCounter(item, UpdateCountFlag.ucfUpdate);
            }
        }

        /// <summary>
        /// アプリケーションバージョンをレジストリから取得。
        /// </summary>
        /// <returns>アプリケーションバージョン</returns>
        public string GetAppVersionFromReg()
        {
            string ret = "";
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(GA_REG_KEY);
                if (key != null)
                {
                    // Returns null, not "", when the value exists but is not a string.
                    ret = key.GetValue(GA_REGENTRY_APPVER) as string;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// アプリケーションバージョンをレジストリに登録する
        /// </summary>
        /// <param name="appVersion">アプリケーションバージョン</param>
        public void SetAppVersionToReg(string appVersion)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so a write works even before any value
                // has been stored.
                var key = Registry.CurrentUser.CreateSubKey(GA_REG_KEY);
                if (key != null)
                {
                     key.SetValue(GA_REGENTRY_APPVER, appVersion);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 指定したカウンターをレジストリに登録する
        /// </summary>
        /// <param name="counter">更新するカウンター</param>
        /// <param name="flag">レジストリに登録する方法</param>
        /// <returns></returns>
        private bool UpdateCounter(GACounter counter, UpdateCountFlag flag)
        {
            try
            {
                // Create rather than open, so the first increment has a key to write into.
                var key = Registry.CurrentUser.CreateSubKey(GA_REG_KEY);
                if (key == null)
                    throw new Exception();
                int? now = null;
                switch (flag)
                {
                    // Example: a stored total of 5 and a pending Count of 1 write 6; a missing or
                    // non-int value counts as 0, so the result is just Count.
                    case UpdateCountFlag.ucfIncrease:
                        // 現在の値を取得して加算
                        now = key.GetValue(counter.RegEntry) as int?;
                        if (now == null)
                            now = 0;
                        now += counter.Count;
                        break;
                    // Used by ResetAll to overwrite the total with the current pending count.
                    case UpdateCountFlag.ucfUpdate:
                        // そのまま値を登録
                        now = counter.Count;
                        break;
                    default:
                        throw new Exception();
                }
                // now is never null at this point, so it is stored as an int value.
                key.SetValue(counter.RegEntry, now);
            }
            catch (Exception)
            {
                // Any failure, including an unknown flag, reports false instead of throwing.
                return false;
            }
            return true;
        }
    }
}
