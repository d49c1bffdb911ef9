/*
 * A spreadable item that also carries its own Guid identity. Its ID property is marked as the key
 * and bound to property ID 5398, and GetID returns that property's current value.
 */
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class SpreadableWithID : SpreadableBase
    {
        public SpreadableWithID(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
        }

        public SpreadableWithID(DRABETRO.BL.Core.ICalculator parent, int propID) : base(parent, propID)
        {

        }

        [DRABETRO.BL.Core.KeyID]
        [DRABETRO.BL.Core.PropID(5398)]
        public DRABETRO.BL.Core.AnswerLight<Guid> ID { get; internal set; }

        public override Guid GetID()
        {
            return ID.GetValue();
        }
    }
}
