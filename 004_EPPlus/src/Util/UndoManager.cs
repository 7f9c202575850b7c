/*
 * Keeps a bounded stack of undo commands and lets callers merge several operations into one entry
 * by setting IsReserving to true and then back to false. UndoRegistration wraps a delegate and its
 * argument object in an UndoCommand, then either adds it to ReservingCommand or pushes it. When
 * the stack grows past its limit, Push drops the oldest entry and deletes that entry's work files
 * unless another holder still uses them. Push, RemoveLast and Undo share one lock. CanUndo raises
 * CanUndoChanged only when its value flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPPlus.Data;
using static EPPlus.UI.EditViewControl;

namespace EPPlus.Util
{
    /// <summary>
    /// 取り消し操作の履歴(RedoManagerの対)。新しいものが上のスタックで、溢れたものの作業ファイルを削除する
    /// </summary>
    internal class UndoManager
    {
        /// <summary>
        /// Backing field for CanUndo, kept separate so the event fires only on a real change.
        /// </summary>
        private bool _canUndo;
        /// <summary>
        /// Newest command on top; Push reassigns it when the oldest entry is trimmed.
        /// </summary>
        private Stack<IUndoCommand> _undo = new Stack<IUndoCommand>();

        /// <summary>
        /// Guards _undo in Push, RemoveLast and Undo; Clear reaches it only through RemoveLast.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Limit on stored entries: pushing an eleventh command drops the oldest, leaving ten.
        /// </summary>
        private int _maxUndoNum = 10;// 操作のUndo回数

        /// <summary>
        /// Undo登録禁止フラグ
        /// </summary>
        public bool PushProhibitedFlag { get; set; }

        /// <summary>
        /// 保留の開始・終了の禁止フラグ(立っている間はIsReservingが変わらず、途中の処理で保留がまとめて登録されない)
        /// </summary>
        public bool ReservationsProhibitedFlag { get; set; }

        /// <summary>
        /// Undo保留中かどうか
        /// </summary>
        private bool isReserving = false;
        /// <summary>
        /// Setting true starts gathering. Setting false pushes what was gathered as one entry and
        /// starts a fresh collector. While ReservationsProhibitedFlag is set, every assignment is
        /// ignored.
        /// </summary>
        public bool IsReserving
        {
            get
            {
                return isReserving;
            }
            set
            {
                if (ReservationsProhibitedFlag) return;
                // 保留の終了で、溜まった操作を1件の履歴として登録する
                if (!value)
                {
                    // A false that arrives while nothing is being reserved changes nothing.
                    if (!(isReserving)) return;
                    // An empty reservation leaves no history entry, so Undo never pops a command
                    // that does nothing.
                    if (ReservingCommand.Count > 0)
                    {
                        Push(ReservingCommand);
                        // A new collector is needed because the pushed one now sits on the stack
                        // and must not receive later operations.
                        ReservingCommand = new ReservableUndoCommand();
                    }
                }
                isReserving = value;
            }
        }

        /// <summary>
        /// Undo保留中に溜まっている操作
        /// </summary>
        public ReservableUndoCommand ReservingCommand { get; set; } = new ReservableUndoCommand();

        public UndoManager()
        {
            Initialize();
        }

        /// <summary>
        /// Clears history, deleting the work files of dropped commands, and lifts the push ban. It
        /// then re-syncs CanUndo, which raises CanUndoChanged if it had been true;
        /// ReservationsProhibitedFlag is left as it was.
        /// </summary>
        public void Initialize()
        {
            Clear();
            PushProhibitedFlag = false;
            CanUndo = _undo.Count > 0;
        }

        /// <summary>
        /// While PushProhibitedFlag is set, the command is discarded rather than queued for later.
        /// </summary>
        public void Push(IUndoCommand command)
        {
            //Undo登録禁止フラグが設定されていれば何もせず終了
            if (PushProhibitedFlag)
                return;

            lock (_lockObj)
            {
                _undo.Push(command);
                // 上限を超えたら最も古いものを捨てる
                if (_undo.Count > _maxUndoNum)
                {
                    // Stack enumeration runs top to bottom, so after Reverse index 0 is the oldest
                    // command. Rebuilding a Stack from the bottom-first list restores the order
                    // minus that entry: with commands 1..11, ToList gives 11..1, reversed 1..11, 1
                    // is removed, and 11 ends on top.
                    var undo_l = _undo.ToList();
                    undo_l.Reverse();
                    var command2 = undo_l[0];
                    undo_l.Remove(command2);
                    _undo = new Stack<IUndoCommand>(undo_l);

                    // The dropped command's files are cleaned up after it has left the stack,
                    // still under the lock.
                    Cleanup(command2);
                }
                CanUndo = _undo.Count > 0;
            }
        }

        /// <summary>
        /// Discards the newest entry without running it and without deleting its work files; on an
        /// empty history it does nothing.
        /// </summary>
        public void RemoveLast()
        {
            lock (_lockObj)
            {
                if (_undo.Count <= 0)
                {
                    return;
                }

                _undo.Pop();

                CanUndo = _undo.Count > 0;
            }
        }

        /// <summary>
        /// Pops the newest command and runs its Undo under the lock; the popped command is not
        /// kept, and an empty history does nothing.
        /// </summary>
        public void Undo()
        {
            lock (_lockObj)
            {
                if (_undo.Any())
                {
                    _undo.Pop().Undo();

                    CanUndo = _undo.Count > 0;
                }
            }
        }

        /// <summary>
        /// Deletes each work file the command names unless TemplateDataManager reports another
        /// holder for it. Null names are skipped, and without a TemplateDataManager nothing is
        /// removed.
        /// </summary>
        private void Cleanup(IUndoCommand command)
        {
            var worknames = command.GetWorkFileNames();

            if (ProjectManager.GetInstance().TemplateDataManager == null)
            {
                return;
            }

            if (worknames != null)
            {
                foreach (var fileName in worknames)
                {
                    if (fileName != null && !ProjectManager.GetInstance().TemplateDataManager.IsOtherHaveResourceFile(fileName))
                    {
                        ProjectManager.GetInstance().TemplateDataManager.RemoveResouceFile(fileName);
                    }
                }
            }
        }

        public void Clear()
        {
            // Iterates a top-first snapshot because RemoveLast changes the stack; each pass pops
            // the top, which is the same command then cleaned up. A pending reservation is
            // discarded without being pushed.
            foreach (var command in _undo.ToList())
            {
                RemoveLast();
                Cleanup(command);
            }
            ReservingCommand = new ReservableUndoCommand();
            isReserving = false;
        }

        /// <summary>
        /// Only this class sets it; each change, and only a change, raises CanUndoChanged.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                return _canUndo;
            }

            private set
            {
                if (_canUndo != value)
                {
                    _canUndo = value;
                    CanUndoChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CanUndoChanged;

        /// <summary>
        /// Pairs a delegate command with the argument it is executed with; a null delegate makes
        /// Undo a no-op. The file names are only reported back for Cleanup.
        /// </summary>
        internal class UndoCommand<T> : IUndoCommand
        {
            private DelegateCommand<T> _undoDelegateCommand;

            private T _parameter;

            private String[] _workFileNames;

            public UndoCommand(DelegateCommand<T> undoDelegateCommand, T parameter, String[] removePhotoFiles = null)
            {
                _undoDelegateCommand = undoDelegateCommand;
                _parameter = parameter;
                _workFileNames = removePhotoFiles;
            }

            public void Undo()
            {
                if (_undoDelegateCommand != null)
                {
                    _undoDelegateCommand.Execute(_parameter);
                }
            }

            public String[] GetWorkFileNames()
            {
                return _workFileNames;
            }
        }

        /// <summary>
        /// 保留可能な取り消しコマンド(複数の操作を1回で取り消す)
        /// </summary>
        internal class ReservableUndoCommand : IUndoCommand
        {
            /// <summary>
            /// Operations in the order they were added; Undo walks them backwards.
            /// </summary>
            List<IUndoCommand> list = new List<IUndoCommand>();
            public int Count
            {
                get
                {
                    return list.Count;
                }
            }
            /// <summary>
            /// Runs once after all other parts and is then cleared, so a second Undo of the same
            /// object skips it.
            /// </summary>
            public IUndoCommand LastUndoCommand { get; set; }

            public void Add(IUndoCommand command)
            {
                list.Add(command);
                // File names are merged without duplicates, so Cleanup sees each name once per
                // entry.
                SetWorkFileNames(command.GetWorkFileNames());
            }

            public void Undo()
            {
                // 取り消しで登録されるやり直しを1件にまとめる
                ProjectManager.GetInstance().RedoManager.IsReserving = true;
                // Reverse order undoes the latest change first: a move followed by a recolor is
                // undone as recolor, then move.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    list[i].Undo();
                }
                //全ての取り消し操作を実行したら、選択オブジェクト変更の遷移を復元する
                if (LastUndoCommand != null)
                {
                    LastUndoCommand.Undo();
                    LastUndoCommand = null;
                }
                // Turned off only after LastUndoCommand has run, so that step also happens while
                // the reservation is on.
                ProjectManager.GetInstance().RedoManager.IsReserving = false;
            }

            List<String> _workFileNames;

            public String[] GetWorkFileNames()
            {
                // Null when no part reported files, the same as an UndoCommand built without file
                // names.
                if (_workFileNames == null) return null;
                // Returns a new array, not the internal list.
                return _workFileNames.ToArray();
            }

            public void SetWorkFileNames(String[] fileNames)
            {
                // Null input is ignored, and the list is created on the first non-null array.
                if (fileNames == null) return;
                if (_workFileNames == null) _workFileNames = new List<string>();
                foreach (String fileName in fileNames)
                {
                    if (!_workFileNames.Contains(fileName))
                    {
                        _workFileNames.Add(fileName);
                    }
                }
            }
        }

        #region 登録メソッド
        /// <summary>
        /// 選択変更の取り消し操作登録(保留中のみ、取り消しの最後に実行する)
        /// </summary>
        public void SetLastCommand<T>(DelegateCommand<T> undoCommand, UndoRedoDelegateCommandArgs param, String[] workFilePath = null)
        {
            // Only selection-change arguments are recorded, and only while reserving; otherwise
            // the call does nothing, and a later call replaces the earlier one.
            if (param is UndoRedoSelectChangeCommandArgs args)
            {
                // d is null when undoCommand is not a DelegateCommand of this argument type, and
                // the resulting UndoCommand then skips execution.
                var d = undoCommand as DelegateCommand<UndoRedoSelectChangeCommandArgs>;
                if (IsReserving)
                    ReservingCommand.LastUndoCommand = new UndoCommand<UndoRedoSelectChangeCommandArgs>(d, args);
            }
        }

        /// <summary>
        /// paramの型で登録するコマンドを選ぶ。保留中は保留中の操作に加え、それ以外は履歴に積む
        /// </summary>
        public void UndoRegistration<T>(DelegateCommand<T> undoCommand, UndoRedoDelegateCommandArgs param, String[] workFilePath = null)
        {
            // Arguments of any other type register nothing. The background-change case passes null
            // file names, so its entry never triggers file deletion.
            if (param is UndoRedoCommonDelegateCommandArgs)
            {
                Register(undoCommand, param as UndoRedoCommonDelegateCommandArgs, workFilePath);
            }
            else if (param is UndoRedoReplaceImageDelegateCommandArgs)
            {
                Register(undoCommand, param as UndoRedoReplaceImageDelegateCommandArgs, workFilePath);
            }
            else if (param is UndoRedoDragDelegateCommandArgs)
            {
                Register(undoCommand, param as UndoRedoDragDelegateCommandArgs, workFilePath);
            }
            else if (param is UndoRedoDragReplaceImageDelegateCommandArgs)
            {
                Register(undoCommand, param as UndoRedoDragReplaceImageDelegateCommandArgs, workFilePath);
            }
            else if (param is UndoRedoBackgroundChangeCommandArgs)
            {
                Register(undoCommand, param as UndoRedoBackgroundChangeCommandArgs, null);
            }
        }

        private void Register<T, U>(DelegateCommand<T> undoCommand, U args, String[] workFilePath)
        {
            // The as-cast yields null when T differs from U, giving an entry whose Undo does
            // nothing.
            var command = new UndoCommand<U>(undoCommand as DelegateCommand<U>, args, workFilePath);
            if (IsReserving)
            {
                ReservingCommand.Add(command);
            }
            else
            {
                Push(command);
            }
        }
        #endregion
    }
}
