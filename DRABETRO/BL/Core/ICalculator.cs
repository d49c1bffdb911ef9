/*
 * Declares the enums shared by the core layer and the main calculation element contract built on
 * ICalculatorBase. The contract covers formula answers and recalculation, change flags, validation
 * by action and type, XML deserialisation followed by AfterDeserialize, and cloning or copying
 * elements under a parent. Props supplies the fixed integer IDs that PropID attributes attach to
 * properties, as UndoRedo does for its stacks and counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// None is the zero value, so an unassigned ValidationReason reads as None.
    /// </summary>
    public enum ValidationReason
    {
        None,
        Default,
        Benchmark,
        Formula,
        ExtraValidation,
        TextOnly
    }

    public enum ValidationAction
    {
        Add,
        Delete
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// GetTypeForQuestion returns one of these members.
    /// </summary>
    public enum QuestionTypes
    {
        String,
        DateTime,
        Integer,
        Decimal,
        Bool
    }

    public enum ValidationType
    {
        Error,
        Warning
    }
    /// <summary>
    /// Each member has an explicit value used as a property ID; the UndoRedo entries run
    /// consecutively from UndoRedo_UndoStack to ChildPropID.
    /// </summary>
    public enum Props
    {
        UnitType_CustomQuestion = 7000000,
        UndoRedo_UndoStack = 100000000,
        UndoRedo_RedoStack = 100000001,
        UndoRedo_NextUndo = 100000002,
        UndoRedo_NextRedo = 100000003,
        UndoRedo_UndoCount = 100000004,
        UndoRedo_RedoCount = 100000005,
        UndoRedoAction = 100000006,
        OldValue = 100000007,
        NewValue = 100000008,
        Data = 100000009,
        ValueChange = 100000010,
        Property = 100000011,
        PropertyName = 100000012,
        Target = 100000013,
        TargetName = 100000014,
        User = 100000015,
        TimeStamp = 100000016,
        TS = 100000017,
        Action = 100000018,
        CollectionItemPosition = 100000019,
        ChildType = 100000020,
        ChildParentElement = 100000021,
        ChildParentProperty = 100000022,
        ChildPropID = 100000023
    }
    public interface ICalculator : ICalculatorBase, ISerializable, IDisposable
    {
        void AddAnswerWithFormula(AnswerBase answer);
        void RecalcAllAnswersWithFormulas();

        void saxFinishDeferredSerialisation();

        void SomethingHasChanged();

        int PropertyID { get; }
        QuestionTypes GetTypeForQuestion(string header, string property);
        cCustomProperties CustomProperties { get; }

        string GetCacheID();

        void RecalcDependents(int propID, params object[] parameters);

        void RecalcAll(bool includeAll, bool now, bool includeChildren);

        bool? Deserialize(DRABETRO_XmlReader source);

        void AfterDeserialize();

        bool HasChanges { get; set; }

        bool GetIsReadOnly();

        void CalcValidation(ValidationAction action, ValidationType type, AnswerBase answer);

        ICalculator Clone(ICalculator parentElement, CalculationWorker calculationWorker = default(CalculationWorker));

        IList<ICalculator> Clones(int numberOfClones, ICalculator parentElement, CalculationWorker calculationWorker = default(CalculationWorker));

        void Copy(ICalculator from, IList<string> copyOnly);

        void CopyDefaults(ICalculator from, bool force);
    }
}
