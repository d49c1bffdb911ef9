/*
 * An attribute that tags a member with a cConsolidationBehaviourTypes value, which can afterwards
 * be read only through Behaviour.
 */
using System;

namespace ProValLS.BusinessRules
{
    public class cConsolidationBehaviourAttribute : Attribute
    {
      public cConsolidationBehaviourAttribute(cConsolidationBehaviourTypes behaviour)
      {
          Behaviour = behaviour;
      }
      public cConsolidationBehaviourTypes Behaviour { get; private set; }
    }
}
