/*
 * Keeps an undo/redo history for one element as two stacks of actions and mirrors each stack's top
 * item and size into light answer properties. Protected Do overloads wrap an answer value change
 * or a collection change into an action and push it onto the undo stack, which also empties the
 * redo stack. Undo and Redo move actions between the stacks, reverting or performing each one,
 * either one step or up to a chosen action. CollectionChanged handlers keep NextUndo, NextRedo,
 * UndoCount and RedoCount in step with the stacks.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    public partial class UndoRedo : CalculatorBase
    {
        /// <summary>
        /// Static, so one timestamp is shared by every instance; each public Undo and Redo overload
        /// sets it first.
        /// </summary>
        public static DateTime _LastTime = DateTime.Now;

        /// <summary>
        /// The stacks are read right after the base constructor runs, so they must already be
        /// assigned by then.
        /// </summary>
        public UndoRedo(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null)
        {
            UndoStack.CollectionChanged += UndoStack_CollectionChanged;
            RedoStack.CollectionChanged += RedoStack_CollectionChanged;
        }

        /// <summary>
        /// Handlers are detached first, so clearing the stacks doesn't update the mirrored
        /// properties of an element being disposed.
        /// </summary>
        public override void Dispose()
        {
            UndoStack.CollectionChanged -= UndoStack_CollectionChanged;
            RedoStack.CollectionChanged -= RedoStack_CollectionChanged;
            UndoStack.Clear();
            RedoStack.Clear();
            base.Dispose();
        }

        [PropID((int) Props.UndoRedo_UndoStack)]
        public UndoCol UndoStack { get; internal set; }

        [PropID((int) Props.UndoRedo_RedoStack)]
        public UndoCol RedoStack { get; internal set; }

        [PropID((int) Props.UndoRedo_NextUndo)]
        public AnswerLight<ActionBase> NextUndo { get; internal set; }

        [PropID((int) Props.UndoRedo_NextRedo)]
        public AnswerLight<ActionBase> NextRedo { get; internal set; }

        [PropID((int) Props.UndoRedo_UndoCount)]
        public AnswerLight<int> UndoCount { get; internal set; }

        [PropID((int) Props.UndoRedo_RedoCount)]
        public AnswerLight<int> RedoCount { get; internal set; }

        /// <summary>
        /// Returns int.MinValue without recording when both values are null or a non-null new value
        /// equals the old one; e.g. 5 to 5 is skipped, while 5 to null is recorded. Otherwise
        /// returns the undo count after recording.
        /// </summary>
        protected int Do(AnswerLightBase target, object oldvalue, object newvalue, string user, DateTime ts)
        {
            if ((oldvalue == null && newvalue == null) || (newvalue != null && newvalue.Equals(oldvalue)))
            {
                return int.MinValue;
            }
            UndoRedoAction_Answer action = new UndoRedoAction_Answer(this, null, (int) Props.UndoRedoAction);
            action.SetValues(target, oldvalue, newvalue, user, ts);
            return Do(action);
        }

        protected int Do(IThreadSafeCollection target, Type childType, PropertyInfo childParentProperty, int childPropID, string data, int pos, NotifyCollectionChangedAction collectionAction, string user, DateTime ts)
        {
            // Null or empty data leaves nothing to record, so int.MinValue is returned.
            if (string.IsNullOrEmpty(data))
            {
                return int.MinValue;
            }
            UndoRedoAction_Collection action = new UndoRedoAction_Collection(this, null, (int) Props.UndoRedoAction);
            action.SetValues(target, childType, childParentProperty, childPropID, data, pos, collectionAction, user, ts);
            return Do(action);
        }

        private int Do(ActionBase action)
        {
            return Do(action, true);
        }

        /// <summary>
        /// If UndoStack.Any reports the action, nothing is pushed and redo is left alone; the count
        /// is returned either way. Clearing redo after a push keeps history linear: after undoing B
        /// and recording C, B can't be redone.
        /// </summary>
        private int Do(ActionBase action, bool clearRedoStack)
        {
            if (UndoStack.Any(action))
            {
                return UndoStack.Count;
            }
            UndoStack.Push(action);
            if (clearRedoStack)
            {
                RedoStack.Clear();
                NextRedo.SetValue(null);
            }
            return UndoStack.Count;
        }

        /// <summary>
        /// Performs the newest undo action again and hands the same instance to Do, which pushes it
        /// and clears redo only when UndoStack.Any doesn't report it.
        /// </summary>
        public void Repeat()
        {
            if (UndoStack.Count > 0)
            {
                UndoStack.Peek().Perform();
                Do(UndoStack.Peek());
            }
        }

        /// <summary>
        /// Exceptions are swallowed and true is still returned; if Revert throws, the popped action
        /// ends up on neither stack. False means the undo stack was empty.
        /// </summary>
        public bool Undo()
        {
            _LastTime = DateTime.Now;
            if (UndoStack.Count > 0)
            {
                try
                {
                    ActionBase action = UndoStack.Pop();
                    action.Revert();
                    RedoStack.Push(action);
                }
                catch (Exception)
                {
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverts actions newest first, moving each to redo, up to and including the given one by
        /// reference; e.g. with A, B, C (C newest), Undo(B) reverts C then B and leaves A. An
        /// absent action undoes the whole stack; null entries are dropped. On an exception the
        /// action in hand goes back onto the undo stack and false is returned.
        /// </summary>
        public bool Undo(ActionBase action)
        {
            _LastTime = DateTime.Now;
            if (UndoStack.Count > 0)
            {
                ActionBase undone = null;
                try
                {
                    // Captured first because each Pop shrinks the stack; testing UndoStack.Count
                    // in the loop would stop early, e.g. after 2 of 4 entries.
                    int count = UndoStack.Count;
                    for (int i = 0; i < count; i++)
                    {
                        undone = UndoStack.Pop();
                        if (undone != null)
                        {
                            undone.Revert();
                            RedoStack.Push(undone);
                            if (ReferenceEquals(undone, action))
                            {
                                break;
                            }
                            // Reset after a completed move so the catch block doesn't push back an
                            // action already on the redo stack.
                            undone = null;
                        }
                    }
                }
                catch (Exception)
                {
                    if (undone != null)
                    {
                        UndoStack.Push(undone);
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null entry is dropped but still returns true. Exceptions from Perform aren't caught,
        /// leaving the popped action on neither stack.
        /// </summary>
        public bool Redo()
        {
            _LastTime = DateTime.Now;
            if (RedoStack.Count > 0)
            {
                ActionBase action = RedoStack.Pop();
                if (action != null)
                {
                    action.Perform();
                    UndoStack.Push(action);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like Undo(action) in the other direction, with no exception handling. An empty
        /// redo stack falls back to Repeat instead.
        /// </summary>
        public void Redo(ActionBase action)
        {
            _LastTime = DateTime.Now;
            if (RedoStack.Count > 0)
            {
                int count = RedoStack.Count;
                for (int i = 0; i < count; i++)
                {
                    ActionBase redone = RedoStack.Pop();
                    if (redone != null)
                    {
                        redone.Perform();
                        UndoStack.Push(redone);
                        if (ReferenceEquals(redone, action))
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                Repeat();
            }
        }

        /// <summary>
        /// Pops the newest entries without reverting them or moving them to redo; e.g. 5 entries
        /// and count 3 pop 2, and count 0 empties the stack. A count of exactly 1 returns without
        /// trimming.
        /// </summary>
        public void ResetUndoStack(int count)
        {
            if (count == 1)
            {
                return;
            }
            while (UndoStack.Count > count)
            {
                UndoStack.Pop();
            }
        }

        public void Clear()
        {
            ClearRedo();
            ClearUndo();
        }

        public void ClearUndo()
        {
            UndoStack.Clear();
        }

        public void ClearRedo()
        {
            RedoStack.Clear();
        }

        /// <summary>
        /// Sets NextRedo to the top entry, or null when empty, and RedoCount to the size; each
        /// target is skipped while it is null.
        /// </summary>
        private void RedoStack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NextRedo != null)
            {
                if (RedoStack.Count > 0)
                {
                    NextRedo.SetValue(RedoStack.Peek());
                }
                else
                {
                    NextRedo.SetValue(null);
                }
            }
            if (RedoCount != null)
            {
                RedoCount.SetValue(RedoStack.Count());
            }
        }

        /// <summary>
        /// Does the same for the undo side, feeding NextUndo and UndoCount.
        /// </summary>
        private void UndoStack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NextUndo != null)
            {
                if (UndoStack.Count > 0)
                {
                    NextUndo.SetValue(UndoStack.Peek());
                }
                else
                {
                    NextUndo.SetValue(null);
                }
            }
            if (UndoCount != null)
            {
                UndoCount.SetValue(UndoStack.Count());
            }
        }
    }
}
