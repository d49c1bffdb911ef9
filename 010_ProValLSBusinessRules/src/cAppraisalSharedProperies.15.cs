using System.Reflection;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies
    {
        /// <summary>
        /// Prepares every answer of the appraisal again (question texts, validation, formulas), e.g. once the question data has been read.
        /// </summary>
        public void InitAnswerProperties()
        {
            foreach (PropertyInfo property in GetAnswerProperties(GetType()).Values)
            {
                AnswerBase answer = property.GetValue(this, null) as AnswerBase;
                if (answer != null)
                    InitAnswerProperty(answer);
            }
        }
    }
}
