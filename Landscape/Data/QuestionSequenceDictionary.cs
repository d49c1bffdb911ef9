using LandscapeHelper;
using System;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the multiple question sequences (for each universe). Will be used to order the consolidation output!
	/// </summary>
    public class QuestionSequenceDictionary : MultipleKeyDictionary<Guid, Guid, Guid, AppraisalQuestionSequence>
    {
    }
}
