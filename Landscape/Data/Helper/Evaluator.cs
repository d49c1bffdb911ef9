using System;
using Interfaces;

namespace Landscape.Data.Helper
{
	/// <summary>
	/// The .NET types of the answers to appraisal questions.
	/// </summary>
	public static class Evaluator
	{
		/// <summary>
		/// The type that holds an answer of the given answer type.
		/// </summary>
		public static Type GetType(AnswerType answerType)
		{
			// Each answer type maps to the CLR type that holds its value. Any type not listed,
			// including one added later, falls back to object.
			switch (answerType)
			{
				case AnswerType.Text:
				case AnswerType.URI:
				case AnswerType.List:
					return typeof(string);
				case AnswerType.Currency:
				case AnswerType.Percentage:
				case AnswerType.Units:
				case AnswerType.Area:
				case AnswerType.Rent:
					return typeof(decimal);
				case AnswerType.Boolean:
					return typeof(bool);
				case AnswerType.People:
				case AnswerType.Years:
				case AnswerType.Months:
				case AnswerType.Weeks:
				case AnswerType.Days:
				case AnswerType.Hours:
				case AnswerType.Year:
					return typeof(int);
				case AnswerType.YearAndMonth:
				case AnswerType.Date:
				case AnswerType.DateTime:
					return typeof(DateTime);
				default:
					return typeof(object);
			}
		}
	}
}
