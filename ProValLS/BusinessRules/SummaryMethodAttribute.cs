/*
 * Declares a marker attribute for methods, allowed once per method and not inherited.
 */
using System;

namespace ProValLS.BusinessRules
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class SummaryMethodAttribute : Attribute
    {

    }
}
