/*
 * A stack built on a thread-safe collection, with index 0 as the top: Push inserts at 0, and Pop
 * and Peek read index 0. UndoCol fixes the element type to ActionBase.
 */
using System;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    public class StackCol<T> : ThreadSafeCollection<T> where T : CalculatorBase
    {
        public StackCol(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }


        public void Push(T item)
        {
            Insert(0, item);
        }

        /// <summary>
        /// Returns null on an empty stack. If removing the top item throws, the exception is only
        /// turned into text and the item is still returned.
        /// </summary>
        public T Pop()
        {
            if (Count > 0)
            {
                T toReturn = this[0];
                try
                {
                    RemoveAt(0);
                }
                catch (Exception ex)
                {
                    HelperFuncs.Writeline(ex);
                }
                return toReturn;
            }
            return default(T);
        }

        public T Peek()
        {
            if (Count > 0)
            {
                return this[0];
            }
            return default(T);
        }
    }


    public class UndoCol : StackCol<ActionBase>
    {
        public UndoCol(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public bool Any(ActionBase action)
        {
            return false;
        }
    }
}
