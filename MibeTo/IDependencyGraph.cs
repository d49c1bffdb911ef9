/*
 * Contract computing a dependency graph from an input and output AnswerLightBase.
 */
using DRABETRO.BL.Core;

namespace MibeTo
{
    public interface IDependencyGraph
    {
        void ComputeDependencyGraph(AnswerLightBase input, AnswerLightBase output);
    }
}
