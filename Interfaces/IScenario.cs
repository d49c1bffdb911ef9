using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Interfaces
{
    /// <summary>
    /// The Description text is a display label; the stored values are 0 and 1.
    /// </summary>
    public enum SensitivityScenarioTypes
    {
        [Description("Forward")]
        Forward = 0,
        [Description("Goal Seek")]
        GoalSeek = 1
    }

    /// <summary>
    /// Values 0 and 1, with Description text for display.
    /// </summary>
    public enum SensitivityScenarioInputOutputTypes
    {
        [Description("Input")]
        Input = 0,
        [Description("Output")]
        Output = 1
    }

    /// <summary>
    /// A sensitivity analysis scenario.
    /// </summary>
    public interface IScenario
    {
        /// <summary>
        /// The scenario's name.
        /// </summary>
        string ssName { get; }

        int ssOrder { get; }


        Guid ssID { get; }

        /// <summary>
        /// The type of scenario.
        /// </summary>
        short ssType { get; }
        /// <summary>
        /// A collection of TransDev product types for which
        /// this scenario is applicable.
        /// </summary>
        IEnumerable<string> ValidProductTypes { get; }

        /// <summary>
        /// An enumerable sequence of inputs used in this scenario.
        /// </summary>
        IEnumerable<IInputOutput> Inputs { get; }

        /// <summary>
        /// An enumerable sequence of outputs used in this scenario.
        /// </summary>
        IEnumerable<IInputOutput> Outputs { get; }
    }
}
