/*
 * Two extension helpers: one returns a boxed default instance for value types and null for other
 * types, and the other resolves an appraisal question's answer type through Evaluator.GetType.
 */
using Landscape.Data.Helper;
using System;

namespace Landscape.Data
{
    public static class Extention
    {
        public static object GetDefaultValue(this Type source)
        {
            if (source.IsValueType)
                try
                {
                    return Activator.CreateInstance(source);
                }
                catch
                {
                    LandscapeHelper.DebugOnly.Break();
                }
            return null;
        }

        public static Type GetAnswerType(this AppraisalQuestion source)
            { return Evaluator.GetType(source.AnswerType); }
    }
}
