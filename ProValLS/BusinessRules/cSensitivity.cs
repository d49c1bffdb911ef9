/*
 * Defines three sensitivity classes that only hold QueueNode properties. They keep no state of
 * their own and have no logic.
 */
using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
  public class cSensitivity_Scenario_KeyInput 
  {
    public QueueNode QueueNode_ChangeFormat { get; set; }
    public QueueNode QueueNode_Changed { get; set; }
    public QueueNode QueueNode_KeyInputChanged { get; set; }
  }

  public class cSensitivityItem
  {
    public QueueNode QueueNode_CalculateDifferent { get; set; }
  }

  public class cSensitivityOld
  {
    public QueueNode QueueNode_ChangeScenario { get; set; }
    public QueueNode QueueNode_ChangeScope { get; set; }
  }

  
}
