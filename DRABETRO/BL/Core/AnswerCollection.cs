/*
 * A thread-safe collection of answers whose membership test matches unique identifiers rather than
 * references, and whose revalidation does nothing.
 */
using System.Reflection;

namespace DRABETRO.BL.Core
{
	public class AnswerCollection : ThreadSafeCollection<AnswerBase>
	{
		public override void ReValidate()
		{
		}
		public AnswerCollection(ICalculator parent, int myID)
			: base(parent, myID)
		{
		}

		public AnswerCollection(ICalculator parent, PropertyInfo parentProperty, int myID)
			: base(parent, parentProperty, myID)
		{
		}

		override public bool Contains(AnswerBase item)
		{
			if (item == null)
				return false;

			// Two distinct answer objects with the same identifier count as a match; a null item
			// or an empty collection gives false.
			int hash = item.GetUniqueIdentifier();

			foreach (AnswerBase answer in this)
				if(answer.GetUniqueIdentifier()==hash) 
					return true;
			
			return false;
		}
	}
}
