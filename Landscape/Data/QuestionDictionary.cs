/*
 * Holds appraisal questions under a string, a Guid and a byte key, and filters them by prefix,
 * either over the string keys or over each question's aqFqName.
 */
using LandscapeHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Landscape.Data
{
	/// <summary>
	/// A Dictionary of AppraisalQuestion Elements
	/// </summary>
    public class QuestionDictionary : MultipleKeyDictionary<string, Guid, byte, AppraisalQuestion>
    {


        public List<string> GetAllQuestionsStartingWidth(string prefix)
        {
            return this.GetAllKey1().Where(q => q.StartsWith(prefix)).ToList();
        }


        /// <summary>
        /// Lazy: questions are tested only while the caller enumerates, with case-sensitive,
        /// culture-sensitive matching.
        /// </summary>
        public IEnumerable<AppraisalQuestion> StartsWith(string with)
        {
            foreach (var question in this.GetAll())
            {
                if (question.aqFqName.StartsWith(with))
                {
                    yield return question;
                }
            }
        }

    }
}
