/*
 * Keeps a bounded stack of redo commands for the editor, each wrapping a delegate command, its
 * argument and the work files it depends on. RedoRegistration picks a wrapper from the runtime
 * type of the argument. It either pushes the wrapper or, while IsReserving is true, collects it
 * into ReservingCommand, so a group of steps is pushed as one entry when the reservation ends.
 * Redo pops and runs the newest entry. Entries dropped by Push beyond MaxRedoNum, or removed by
 * Clear, have their work files released through TemplateDataManager. CanRedoChanged is raised
 * whenever the stack's emptiness flips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPPlus.Data;
using static EPPlus.UI.EditViewControl;

namespace EPPlus.Util
{
    internal class RedoManager
    {
        /// <summary>
        /// 操作の再生を実施するか否か
        /// </summary>
        private bool _canRedo;
        /// <summary>
        /// The top of the stack is the newest entry; ToList enumerates from the top, and the
        /// trimming code relies on that order.
        /// </summary>
        private Stack<IRedoCommand> _redo = new Stack<IRedoCommand>();

        /// <summary>
        /// Push, RemoveLast, Redo and the MaxRedoNum setter hold this lock while they change or
        /// replace _redo; the other readers take a ToList snapshot without it.
        /// </summary>
        private readonly object _lockObj = new object();

        private int _maxRedoNum = 10;// 操作のRedo回数   

        /// <summary>
        /// 操作の再生回数
        /// </summary>
        public int MaxRedoNum
        {
            get { return _maxRedoNum; }
            set
            {
                lock (_lockObj)
                {
                    // Negative values become 1 while 0 is kept. Trimming example: with 12 entries
                    // and a new limit of 10, the top-first list loses indices 10 and 11 (the two
                    // oldest), is reversed to oldest-first, and is rebuilt so the newest entry is
                    // on top again.
                    _maxRedoNum = value >= 0 ? value : 1;
                    if (_redo.Count > _maxRedoNum)
                    {
                        var undo_l = _redo.ToList();
                        undo_l.RemoveRange(_maxRedoNum, _redo.Count - _maxRedoNum);
                        undo_l.Reverse();
                        _redo = new Stack<IRedoCommand>(undo_l);
                    }
                }
            }
        }
        /// <summary>
        /// Undo登録禁止フラグ
        /// </summary>
        public bool PushProhibitedFlag { get; set; }

        /// <summary>
        /// Redo保留中かどうか
        /// </summary>
        private bool isReserving = false;
        public bool IsReserving
        {
            get 
            {
                return isReserving;
            }
            set 
            {
                // Ending a reservation pushes the collected steps as a single entry, so one Redo
                // replays them all. An empty collection is not pushed and stays in place, keeping
                // any LastRedoCommand already set on it.
                if(!value)
                {
                    //現在保留中でなければ何もしない
                    if (!(isReserving)) return;
                    //登録しているものがあるなら取り消し操作を登録
                    if (ReservingCommand.Count > 0)
                    {
                        Push(ReservingCommand);
                        // A fresh collector is needed because the pushed one now belongs to the
                        // stack and must not receive later steps.
                        ReservingCommand = new ReservableRedoCommand();
                    }
                }
                // Setting true only flips the flag; steps are collected from then on, when
                // RedoRegistration sees it.
                isReserving = value;
            }
        }

        /// <summary>
        /// Redo保留中に溜まっている操作
        /// </summary>
        public ReservableRedoCommand ReservingCommand { get; set; } = new ReservableRedoCommand();

        public RedoManager()
        {
            Initialize();
        }

        public void Initialize()
        {
            // 初期化状態とする
            Clear();

            // Clear has emptied the stack, so this sets CanRedo to false and raises CanRedoChanged
            // only if it was true.
            CanRedo = _redo.Count > 0;
        }

        public List<String> GetBackupFileNames()
        {
            List<String> list = new List<string>();
            
            // Names come newest entry first and are not deduplicated across entries; entries with
            // no names are skipped.
            foreach(var c in _redo.ToList())
            {
                var filenames = c.GetWorkFileNames();
                if(filenames!=null)
                {
                    foreach(var filename in filenames)
                    {
                        list.Add(filename);
                    }
                }
            }
            return list;
        }

        public void Push(IRedoCommand command)
        {
            //Undo登録禁止フラグが設定されていれば何もせず終了
            if(PushProhibitedFlag)
                return;

            lock (_lockObj)
            {
                _redo.Push(command);
                // Overflow example: with MaxRedoNum 10, the eleventh push reverses the snapshot to
                // oldest-first, removes that oldest entry, rebuilds with the newest on top and
                // releases the removed entry's files. With MaxRedoNum 0, the command just pushed
                // is the one removed.
                if(_redo.Count > MaxRedoNum)
                {
                    var undo_l = _redo.ToList();
                    undo_l.Reverse();
                    var command2 = undo_l[0];
                    undo_l.Remove(command2);
                    _redo = new Stack<IRedoCommand>(undo_l);

                    Cleanup(command2);
                }
                CanRedo = _redo.Count > 0;                
            }
        }

        public void RemoveLast()
        {
            lock (_lockObj)
            {
                if (_redo.Count <= 0)
                {
                    return;
                }

                // Only pops; unlike Clear, it leaves the popped entry's work files in place.
                _redo.Pop();

                CanRedo = _redo.Count > 0;
            }
        }

        public void Redo()
        {
            lock (_lockObj)
            {
                if (_redo.Any())
                {
                    // The entry is popped before its Redo runs, so it is gone from the stack even
                    // if Redo throws; Redo runs while the lock is held.
                    _redo.Pop().Redo();

                    CanRedo = _redo.Count > 0;
                }
            }
        }

        private void Cleanup(IRedoCommand command)
        {
            var worknames = command.GetWorkFileNames();

            // Without a TemplateDataManager, no file is deleted.
            if (ProjectManager.GetInstance().TemplateDataManager == null)
            {
                return;
            }

            if (worknames != null)
            {
                foreach (var fileName in worknames)
                {
                    // A file is removed only when IsOtherHaveResourceFile reports no other holder,
                    // so files shared with remaining steps survive.
                    if (fileName != null && !ProjectManager.GetInstance().TemplateDataManager.IsOtherHaveResourceFile(fileName))
                    {
                        ProjectManager.GetInstance().TemplateDataManager.RemoveResouceFile(fileName);
                    }
                }
            }
        }
        public void Clear()
        {
            // Iterates a top-first snapshot while RemoveLast pops from the top, so each popped
            // entry is the same snapshot element that is then passed to Cleanup.
            foreach (var command in _redo.ToList())
            {
                RemoveLast();
                Cleanup(command);
            }
        }

        public bool CanRedo
        {
            get
            {
                return _canRedo;
            }

            private set
            {
                // The event fires only on a real change of value, so repeated pushes onto a
                // non-empty stack raise it once.
                if (_canRedo != value)
                {
                    _canRedo = value;
                    if (CanRedoChanged != null)
                    {
                        CanRedoChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler CanRedoChanged;

        /// <summary>
        /// Binds a delegate command to its argument so that Redo can replay it later. A null
        /// delegate, such as one from a failed cast in RedoRegistration, makes Redo do nothing.
        /// </summary>
        internal class RedoCommand<T> : IRedoCommand
        {
            private DelegateCommand<T> _redoDelegateCommand;


            private T _parameter;

            private String[] _workFileNames;


            public RedoCommand(DelegateCommand<T> redoDelegateCommand, T parameter) : this(redoDelegateCommand, parameter, null)
            {
            }

            public RedoCommand(DelegateCommand<T> redoDelegateCommand, T parameter, String[] backupFileNames)
            {
                _redoDelegateCommand = redoDelegateCommand;
                _parameter = parameter; ;
                _workFileNames = backupFileNames;
            }

            public void Redo()
            {
                if (_redoDelegateCommand != null)
                {
                    _redoDelegateCommand.Execute(_parameter);
                }
            }

            public String[] GetWorkFileNames()
            {
                return _workFileNames;
            }
        }

        /// <summary>
        /// 保留可能な取り消しコマンド(主に制御やコントロールの表示順序変更用)
        /// </summary>
        internal class ReservableRedoCommand : IRedoCommand
        {
            /// <summary>
            /// Holds the steps in registration order; Redo walks the list backwards.
            /// </summary>
            List<IRedoCommand> list = new List<IRedoCommand>();
            public int Count
            {
                get
                {
                    return list.Count;
                }
            }
            /// <summary>
            /// Set by SetLastCommand; it runs once after all steps and is then cleared, so a
            /// repeated Redo does not run it again.
            /// </summary>
            public IRedoCommand LastRedoCommand { get; set; }

            public void Add(IRedoCommand command)
            {
                list.Add(command);
                // File names from every added step are merged into one list without duplicates, so
                // Cleanup sees their union.
                SetWorkFileNames(command.GetWorkFileNames());
            }

            public void Redo()
            {
                // Marks ProjectManager's UndoManager as reserving for the whole replay; the flag
                // is cleared only after LastRedoCommand has run.
                ProjectManager.GetInstance().UndoManager.IsReserving = true;
                // Reverse order means the last step added runs first: steps A, B, C replay as C,
                // B, A.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    list[i].Redo();
                }
                //全ての取り消し操作を実行したら、LastRedoCommandに設定されていた選択オブジェクト変更の遷移を復元する
                if(LastRedoCommand!= null)
                {
                    LastRedoCommand.Redo();
                    LastRedoCommand = null;
                }
                ProjectManager.GetInstance().UndoManager.IsReserving = false;
                
            }

            List<String> _workFileNames;

            public String[] GetWorkFileNames()
            {
                // Returns null, not an empty array, when no added step carried file names;
                // otherwise it returns a copy, so callers cannot alter the merged list.
                if (_workFileNames == null) return null;
                return _workFileNames.ToArray();
            }

            public void SetWorkFileNames(String[] fileNames)
            {
                if (fileNames == null) return;
                if (_workFileNames == null) _workFileNames = new List<string>();
                foreach(String fileName in fileNames)
                {
                    if (!_workFileNames.Contains(fileName))
                    {
                        _workFileNames.Add(fileName);
                    }
                }
            }
        }

        #region 登録メソッド
        public void RemoveWorkFile(String name)
        {
            // The name is taken relative to TemplateDataDirPath, and any exception from
            // File.Delete is swallowed, so callers never see a failed delete.
            String path = Path.Combine(ProjectManager.GetInstance().TemplateDataManager.TemplateDataDirPath, name);
            try
            {
                File.Delete(path);
            }
            catch
            {
                // これより上位に例外を上げない
            }
        }



        /// <summary>
        /// 選択変更の取り消し操作登録
        /// UndoManagerが保留中の場合のみ保存し、取り消し時登録の最後に実行する
        /// (最後の操作に保存した状態で選択が行われていない場合以外は登録せず、保留中でない場合は実行しない)
        /// </summary>
        public void SetLastCommand<T>(DelegateCommand<T> redoCommand, UndoRedoDelegateCommandArgs param, String[] workFilePath = null)
        {
            // Only select-change arguments are kept, and only during a reservation; a later call
            // replaces the earlier LastRedoCommand, so the last selection state wins.
            if (param is UndoRedoSelectChangeCommandArgs)
            {
                UndoRedoSelectChangeCommandArgs args = param as UndoRedoSelectChangeCommandArgs;
                DelegateCommand<UndoRedoSelectChangeCommandArgs> d = redoCommand as DelegateCommand<UndoRedoSelectChangeCommandArgs>;
                if(IsReserving)
                    ReservingCommand.LastRedoCommand = new RedoCommand<UndoRedoSelectChangeCommandArgs>(d, args);
            }
        }



        public void RedoRegistration<T>(DelegateCommand<T> redoCommand, UndoRedoDelegateCommandArgs param, String[] workFilePath = null)
        {
            // The first branch whose type test matches the runtime type of param decides the
            // wrapper. The cast of redoCommand must agree with that type, or the stored delegate
            // is null and its Redo does nothing. Arguments of any other type are ignored.
            if (param is UndoRedoCommonDelegateCommandArgs)
            {
                UndoRedoCommonDelegateCommandArgs args = param as UndoRedoCommonDelegateCommandArgs;
                DelegateCommand<UndoRedoCommonDelegateCommandArgs> d = redoCommand as DelegateCommand<UndoRedoCommonDelegateCommandArgs>;
                // While reserving, the step joins ReservingCommand instead of the stack and is
                // pushed with its group when IsReserving is set to false.
                if (IsReserving)
                {
                    ReservingCommand.Add(new RedoCommand<UndoRedoCommonDelegateCommandArgs>(d, args, workFilePath));
                }
                else
                    Push(new RedoCommand<UndoRedoCommonDelegateCommandArgs>(d, args, workFilePath));
            }
            else if (param is UndoRedoReplaceImageDelegateCommandArgs)
            {
                UndoRedoReplaceImageDelegateCommandArgs args = param as UndoRedoReplaceImageDelegateCommandArgs;
                DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs> d = redoCommand as DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs>;

                if (IsReserving)
                {
                    ReservingCommand.Add(new RedoCommand<UndoRedoReplaceImageDelegateCommandArgs>(d, args, workFilePath));
                }
                else
                    Push(new RedoCommand<UndoRedoReplaceImageDelegateCommandArgs>(d, args, workFilePath));

            }
            else if (param is UndoRedoDragDelegateCommandArgs)
            {
                UndoRedoDragDelegateCommandArgs args = param as UndoRedoDragDelegateCommandArgs;
                DelegateCommand<UndoRedoDragDelegateCommandArgs> d = redoCommand as DelegateCommand<UndoRedoDragDelegateCommandArgs>;

                if (IsReserving)
                {
                    ReservingCommand.Add(new RedoCommand<UndoRedoDragDelegateCommandArgs>(d, args, workFilePath));
                }
                else
                    Push(new RedoCommand<UndoRedoDragDelegateCommandArgs>(d, args, workFilePath));

            }
            else if (param is UndoRedoDragReplaceImageDelegateCommandArgs)
            {
                UndoRedoDragReplaceImageDelegateCommandArgs args = param as UndoRedoDragReplaceImageDelegateCommandArgs;
                DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs> d = redoCommand as DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs>;

                if (IsReserving)
                {
                    ReservingCommand.Add(new RedoCommand<UndoRedoDragReplaceImageDelegateCommandArgs>(d, args, workFilePath));
                }
                else
                    Push(new RedoCommand<UndoRedoDragReplaceImageDelegateCommandArgs>(d, args, workFilePath));

            }
            else if (param is UndoRedoBackgroundChangeCommandArgs)
            {
                UndoRedoBackgroundChangeCommandArgs args = param as UndoRedoBackgroundChangeCommandArgs;
                DelegateCommand<UndoRedoBackgroundChangeCommandArgs> d = redoCommand as DelegateCommand<UndoRedoBackgroundChangeCommandArgs>;

                if (IsReserving)
                {
                    // This branch passes no file names, so Cleanup and GetBackupFileNames find
                    // none for background changes.
                    ReservingCommand.Add(new RedoCommand<UndoRedoBackgroundChangeCommandArgs>(d, args));
                }
                else
                    Push(new RedoCommand<UndoRedoBackgroundChangeCommandArgs>(d, args));

            }
        }
        #endregion
    }
}
