/*
 * Records how to reverse changes as reflected method calls and replays them to undo and redo.
 * Callers wrap changes in Group and Ungroup and call Invoke with the method and arguments that
 * would reverse each change. When the outermost group closes, its calls become one step of
 * history. Undo and Redo replay a step with the mode set so that calls the replayed methods record
 * land on the opposite history. Group depth, mode and pending actions are shared across all these
 * calls, so each Group needs a matching Ungroup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Fenrinix.Core.Utils {
    public class UndoManager {
        private enum UndoMode {
            Default,
            OnUndo,
            OnRedo
        }
        private class UndoAction {
            public readonly object Target;
            public readonly MethodInfo Method;
            public readonly object[] Arguments;

            public UndoAction(object target, MethodInfo method, object[] arguments) {
                Target = target;
                Method = method;
                Arguments = arguments;
            }

            /// <summary>
            /// Exceptions thrown by the target method come out wrapped in
            /// TargetInvocationException.
            /// </summary>
            public void Invoke() {
                Method.Invoke(Target, Arguments);
            }

            public override string ToString() {
                return string.Format(
                    "{0}({1}).{2}({3}/{4})",
                    Target.GetType().Name, Target.GetHashCode(), Method.Name,
                    Arguments.Length, Arguments.Length > 0 ? Arguments[0] : null
                );
            }
        }
        private class UndoGroup {
            public readonly UndoAction[] Actions;

            public UndoGroup(UndoAction[] actions) {
                Actions = actions;
            }

            /// <summary>
            /// Actions run last-recorded first, so recording A then B replays as B then A.
            /// </summary>
            public void Invoke() {
                for (int i = Actions.Length - 1; i >= 0; i--) {
                    Actions[i].Invoke();
                }
            }

            public override string ToString() {
                string str = "group {";
                for (int i = Actions.Length - 1; i >= 0; i--) {
                    str += "\n\t" + Actions[i].ToString();
                }
                str += "\n}";
                return str;
            }
        }

        /// <summary>
        /// Default while callers make changes; OnUndo or OnRedo only during a replay, deciding
        /// where the closing group is stored.
        /// </summary>
        private UndoMode mode;
        /// <summary>
        /// Zero or less means no limit on undo steps.
        /// </summary>
        private int maximumLevels;
        private List<UndoGroup> undoList;
        private Stack<UndoGroup> redoStack;
        private List<UndoAction> groupActions;
        private int groupLevel;
        /// <summary>
        /// True only inside an outermost group opened with Group(true), and cleared when that group
        /// closes.
        /// </summary>
        private bool continous;
        private bool enabled;

        /// <summary>
        /// Grouped fires when the first action of a group is added; Ungrouped fires when a
        /// non-empty outermost group closes, before it is stored.
        /// </summary>
        public UndoManagerEventHandler Grouped;
        public UndoManagerEventHandler Ungrouped;

        public UndoManager()
            : this(0) {
        }

        public UndoManager(int maximumLevels) {
            mode = UndoMode.Default;
            this.maximumLevels = maximumLevels;
            this.undoList = new List<UndoGroup>();
            this.redoStack = new Stack<UndoGroup>();
            this.groupActions = new List<UndoAction>();
            this.groupLevel = 0;
            this.enabled = true;
            this.continous = false;
        }

        public bool IsContinous {
            get { return continous; }
        }

        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }

        public int MaximumLevels {
            get { return maximumLevels; }
            // Changing the limit discards all undo and redo history.
            set {
                if (maximumLevels != value) {
                    maximumLevels = value;
                    Clear();
                }
            }
        }

        /// <summary>
        /// Both are false during a replay, so an Undo or Redo reached from replayed methods does
        /// nothing.
        /// </summary>
        public bool CanUndo { get { return enabled && undoList.Count > 0 && mode == UndoMode.Default; } }
        public bool CanRedo { get { return enabled && redoStack.Count > 0 && mode == UndoMode.Default; } }

        public void Group() { Group(false); }

        public void Group(bool continous) {
            groupLevel++;
            if (groupLevel == 1) {
                this.continous = continous;
            }
        }

        public void Ungroup() { Ungroup(true); }

        public void Ungroup(bool commit) {
            bool undo = false;

            // The exception is thrown and caught only so it can be logged; the caller sees none
            // and the level stays at zero.
            if (groupLevel == 0) {
                try {
                    throw new InvalidOperationException("Unbalanced undo group detected!");
                }
                catch (Exception e) {
                    Log.Warning(e);
                }
                return;
            }

            if (groupLevel == 1) {
                continous = false;
                if (groupActions.Count > 0) {
                    if (Ungrouped != null) {
                        Ungrouped(this);
                    }

                    switch (mode) {
                    case UndoMode.Default:
                        // At the limit the oldest step goes first: with a limit of 3 and three
                        // steps stored, adding one leaves three. A new change also clears redo.
                        if (maximumLevels > 0 && undoList.Count == maximumLevels) {
                            undoList.RemoveAt(0);
                        }
                        undoList.Add(new UndoGroup(groupActions.ToArray()));
                        redoStack.Clear();
                        break;
                    // A redo replay adds its recorded calls back to the undo list without trimming
                    // it or clearing the remaining redo steps.
                    case UndoMode.OnRedo:
                        undoList.Add(new UndoGroup(groupActions.ToArray()));
                        break;
                    case UndoMode.OnUndo:
                        redoStack.Push(new UndoGroup(groupActions.ToArray()));
                        break;
                    }

                    groupActions.Clear();
                    // Ungroup(false) rolls the closed group back: it is undone once the level is
                    // zero, and the redo entry that undo creates is cleared so the rollback cannot
                    // be redone.
                    undo = commit == false;
                }
            }

            groupLevel--;

            if (undo) {
                Undo();
                redoStack.Clear();
            }
        }

        public void Invoke(object target, string name, params object[] arguments) {
            Invoke(false, target, name, arguments);
        }

        public void Invoke(bool continous, object target, string name, object[] arguments) {
            // When disabled, Invoke records nothing and checks no arguments.
            if (enabled) {
                MethodInfo method = null;

                if (target == null) {
                    throw new ArgumentException(null, "target");
                }
                if (name == null) {
                    throw new ArgumentException(null, "name");
                }

                Type type = target.GetType();

                try {
                    // Looking up by name alone finds only public methods and throws
                    // AmbiguousMatchException for overloads; that is logged and the lookup falls
                    // back to argument types.
                    method = type.GetMethod(name);
                }
                catch (Exception e) {
                    Log.Warning(e);
                }

                if (method == null && arguments.Length > 0) {
                    Type[] argTypes = new Type[arguments.Length];
                    for (int i = 0; i < arguments.Length; i++) {
                        // A null argument leaves a null entry in the type array, which makes
                        // GetMethod throw; that is logged and the call ends in
                        // MissingMethodException.
                        argTypes[i] = arguments[i] != null ? arguments[i].GetType() : null;
                    }

                    try {
                        method = type.GetMethod(name, argTypes);
                    }
                    catch (Exception e) {
                        Log.Error(e);
                    }
                }

                if (method != null) {
                    // In a continuous group a repeated call for the same target and method is
                    // ignored, so only the first such call is kept.
                    if (this.continous && continous) {
                        foreach (UndoAction action in groupActions) {
                            if (action.Target == target && action.Method.Equals(method)) {
                                return;
                            }
                        }
                    }
                    // Its own Group makes a lone Invoke one undo step, while inside an open group
                    // it joins the pending actions.
                    Group();
                    if (groupActions.Count == 0 && Grouped != null) {
                        // The handler is detached while it runs because it fires before the action
                        // is added; an Invoke from the handler would otherwise see an empty group
                        // and fire it again.
                        UndoManagerEventHandler grouped = Grouped;
                        Grouped = null;
                        grouped(this);
                        Grouped = grouped;
                    }
                    groupActions.Add(new UndoAction(target, method, arguments));
                    Ungroup();
                }
                else {
                    throw new MissingMethodException(type.Name, name);
                }
            }
        }

        /// <summary>
        /// Pending actions of an open group are kept.
        /// </summary>
        public void Clear() {
            undoList.Clear();
            redoStack.Clear();
        }

        public void Undo() {
            if (CanUndo) {
                UndoGroup undoGroup = undoList[undoList.Count - 1];
                undoList.RemoveAt(undoList.Count - 1);

                // The mode sends calls recorded by the replayed methods to the redo stack, and the
                // group makes them one redo step.
                mode = UndoMode.OnUndo;
                Group();
                undoGroup.Invoke();
                Ungroup();
                mode = UndoMode.Default;
            }
        }

        public void Redo() {
            if (CanRedo) {
                UndoGroup redoGroup = redoStack.Pop();

                // The mode sends calls recorded by the replayed methods back to the undo list, and
                // the group makes them one undo step.
                mode = UndoMode.OnRedo;
                Group();
                redoGroup.Invoke();
                Ungroup();
                mode = UndoMode.Default;
            }
        }

        public override string ToString() {
            string str = "UndoManager(" + groupLevel + ", " + mode + ", " + enabled + ")\n\n";
            str += "* undoList(" + undoList.Count + "):\n\n";
            foreach (UndoGroup group in undoList) {
                str += group.ToString() + "\n";
            }
            str += "\n* redoList(" + redoStack.Count + "):\n\n";
            // A Stack enumerates from the top, so redo steps list from the next one to be redone.
            foreach (UndoGroup group in redoStack) {
                str += group.ToString() + "\n";
            }
            str += "\n";
            return str;
        }
    }
}
