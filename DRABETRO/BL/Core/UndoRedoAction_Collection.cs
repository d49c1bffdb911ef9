/*
 * Undo/redo record for inserting or removing one element of a thread-safe collection. The element
 * is kept as serialised text, plus what is needed to rebuild it: its type, parent property and
 * PropID. Perform replays the change and Revert undoes it, and the two mirror each other. One path
 * rebuilds the element through CalculatorBase.CreateInstance and Deserialise and inserts it at
 * Position; the other removes the element at Position. Both return false rather than throwing.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;


namespace DRABETRO.BL.Core
{
    public class UndoRedoAction_Collection : ActionBase
    {
        public UndoRedoAction_Collection(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            // The change description is fixed text; the serialised element itself is kept in Data.
            ValueChange.SetValue("XML data");
        }

        [PropID(100000013)]
        public AnswerLight<IThreadSafeCollection> Target { get; set; }

        [PropID(100000020)]
        public AnswerLight<Type> ChildType { get; set; }

        [PropID(100000022)]
        public AnswerLight<PropertyInfo> ChildParentProperty { get; set; }

        [PropID(100000023)]
        public AnswerLight<int> ChildPropID { get; set; }

        [PropID(100000009)]
        public AnswerLight<String> Data { get; set; }

        /// <summary>
        /// Raw index into the target collection. It stays valid only if records are replayed and
        /// reverted in the reverse order of recording, with no other changes in between.
        /// </summary>
        [PropID(100000019)]
        public AnswerLight<int> Position { get; set; }

        [PropID(100000018)]
        public AnswerLight<NotifyCollectionChangedAction> Action { get; set; }

        public QueueNode QueueNode_UpdateTargetName { get; set; }

        /// <summary>
        /// Chooses the display name in order: a TargetNameAttribute on the collection's type or its
        /// ancestors, then the name of the collection's parent property, then the type name of its
        /// parent element, then the collection's own text. With no target, nothing changes.
        /// </summary>
        [DependsOn(100000013)]
        public void UpdateTargetName()
        {
            IThreadSafeCollection ansLight = Target.GetValue();

            if (ansLight == null)
            {
                return;
            }

            var attrs = ansLight.GetType().GetCustomAttributes(typeof(TargetNameAttribute), true);
            if (attrs.Length == 0)
            {
                PropertyInfo parent = ansLight.ParentProperty;
                if (parent != null)
                {
                    TargetName.SetValue(parent.Name);
                }
                else
                {
                    var parentElement = ansLight.ParentElement;

                    if (parentElement != null)
                    {
                        TargetName.SetValue(parentElement.GetType().Name);
                    }
                    else
                    {
                        TargetName.SetValue(ansLight.ToString());
                    }
                }
            }
            else
            {
                TargetName.SetValue(((TargetNameAttribute)attrs[0]).Name);
            }
        }

        public override bool Perform()
        {
            try
            {
                IThreadSafeCollection myCol = Target.GetValue();
                if (myCol == null)
                {
                    return false;
                }


                // Only Add and Remove do anything. Replace, Move and Reset fall through, and the
                // method still returns true.
                switch (Action.GetValue())
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            if (Data.GetValue() == null)
                            {
                                return false;
                            }

                            // Null or empty data means there is nothing to rebuild, so the action
                            // reports failure without touching the collection.
                            string data = Data.GetValue().ToString();
                            if (String.IsNullOrEmpty(data))
                            {
                                return false;
                            }


                            // The collection itself is passed as the new element's parent, which
                            // requires it to be an ICalculator. If it is not, the cast throws and
                            // the catch below returns false.
                            CalculatorBase ans = CalculatorBase.CreateInstance((ICalculator)myCol, ChildParentProperty.GetValue(), ChildType.GetValue(), ChildPropID.GetValue(), null) as CalculatorBase;
                            if (ans == null)
                            {
                                return false;
                            }

                            // The element is filled from the stored text before insertion, so it
                            // enters the collection already populated.
                            ans.Deserialise(data);

                            myCol.Insert(Position.GetValue(), ans);

                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        {
                            int index = Position.GetValue();

                            // An index outside the collection throws, and the catch turns that
                            // into a false result.
                            myCol.RemoveAt(index);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                }

                return true;
            }
            catch (Exception)
            {
                // Any failure, whether a bad cast, a failed rebuild or an out-of-range index, is
                // reported as false.
                return false;
            }
        }

        public override bool Revert()
        {
            try
            {
                IThreadSafeCollection myCol = Target.GetValue();
                if (myCol == null)
                {
                    return false;
                }

                // Each case does the opposite of Perform. A recorded Add is undone by removing at
                // Position, and a recorded Remove by rebuilding the element from Data and
                // inserting it at Position.
                switch (Action.GetValue())
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            int index = Position.GetValue();
                            myCol.RemoveAt(index);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        {
                            if (Data.GetValue() == null)
                            {
                                return false;
                            }

                            string data = Data.GetValue().ToString();
                            if (String.IsNullOrEmpty(data))
                            {
                                return false;
                            }

                            CalculatorBase ans = CalculatorBase.CreateInstance((ICalculator)myCol, ChildParentProperty.GetValue(), ChildType.GetValue(), ChildPropID.GetValue(), null) as CalculatorBase;
                            if (ans == null)
                            {
                                return false;
                            }

                            ans.Deserialise(data);

                            // For example, removing the element at index 2 of [a, b, c, d] leaves
                            // [a, b, d]. Reverting rebuilds c and inserts it at 2, giving [a, b,
                            // c, d] again.
                            myCol.Insert(Position.GetValue(), ans);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override string ToString()
        {
            // Shows the target name, serialised data, user and formatted time, separated by
            // vertical bars.
            return String.Format("{0} | {1} | {2} | {3}", TargetName.GetValue(), Data.GetValue(), User.GetValue(), TS.GetValue());
        }


        /// <summary>
        /// Stores all fields and returns this for chaining. Unlike the answer record, it uses the
        /// one-argument SetValue and does not call UpdateTargetName itself.
        /// </summary>
        public UndoRedoAction_Collection SetValues(IThreadSafeCollection target, Type childType, PropertyInfo childParentProperty, int childPropID, String data, int pos, NotifyCollectionChangedAction action, string user, DateTime ts)
        {
            setValues(user, ts);
            Target.SetValue(target);
            ChildType.SetValue(childType);
            ChildParentProperty.SetValue(childParentProperty);
            ChildPropID.SetValue(childPropID);
            Data.SetValue(data);
            Position.SetValue(pos);
            Action.SetValue(action);
            return this;
        }
    }
}
