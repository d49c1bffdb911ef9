/*
 * Holds the product types of a sensitivity scenario: a thread-safe collection whose items are
 * calculators, each carrying an ID and a product type answer. The collection and its items take a
 * parent calculator, which places them in the calculation tree.
 */
using System;
using DRABETRO.BL.Core;
using Interfaces;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
  public class cSensitivityScenarioProductTypes : ThreadSafeCollection<cSensitivityScenarioProductType>
  {

    public cSensitivityScenarioProductTypes(ICalculator parent, System.Reflection.PropertyInfo parentProperty): base(parent, parentProperty)
    {

    }

    public cSensitivityScenarioProductTypes(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
    {

    }

    
  }


  public class cSensitivityScenarioProductType : CalculatorBase
  {
    public cSensitivityScenarioProductType(ICalculator parent) : base(parent)
    {
      
    }

    
    /// <summary>
    /// These values are the same numbers as the PropID attributes below, so an answer can be found
    /// from its enum member.
    /// </summary>
    public enum Props : int
    {
      ID = 1114111,
      ProductType = 1114112,

    }

    [PropID(1114111)]
    public AnswerLight<Guid> ID { get; internal set; }

    [PropID(1114112)]
    public AnswerLight<string> ProductType { get; internal set; }
  }
}
