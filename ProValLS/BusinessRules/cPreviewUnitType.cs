using Interfaces;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Base class to provide a preview unit information - for calculation worker to use it both in new and in old version of pid engines
    /// </summary>
    public class cPreviewUnitType : cProValBase, IPreviewable, INamed, IUnits
    {
        #region Pointers

        //we need to use it now only in grants calculations
        [JsonIgnore]
        public cBusinessAppraisal Appraisal;

        #endregion //Pointers

        #region Convenience properties
        /// <summary>
        /// The website/UnitType has to persist through calculations - and we have to pass it from App to Backend server
        /// - since sometimes we don't translate it to string name - lets keep it in hash and reserve it from here
        /// </summary>
        [XmlIgnore]
        public int DwellingID;
        #endregion //Convenience properties


        #region Answers

        /// <summary>
        /// Unique identifier of the unit type - provided from the DRABETRO or generated randomly on the client
        /// </summary>
        [KeyID]
        [PropID(5917)]
        public AnswerLight<Guid> ID { get; internal set; }

        [PropID(6004)]
        public Answer<string> DwellingDescription { get; internal set; }

        [IgnoreDefault]
        [PropID(6223)]
        public Answer<int?> Units { get; internal set; }

        /// <summary>
        /// All internal methods to work with Units change to work with SafeUnits - nullable property is kept for client/html
        /// </summary>
        public int SafeUnits
        {
            get
            {
                // An unset Units reads as 0, so sums over SafeUnits count this unit type as having
                // no units.
                return ((int?)Units).GetValueOrDefault();
            }
            set
            {
                Units.Value.Value = value;
            }
        }

        [PropID(6067)]
        public Answer<bool> NewBuild { get; internal set; }

        [PropID(6086)]
        public Answer<int?> Persons { get; internal set; }

        #region Bedrooms
        [PropID(5991)]
        public Answer<int> Bedrooms { get; internal set; }

        [PropID(5992)]
        public Answer<int> DoubleBedrooms { get; internal set; }

        [PropID(5993)]
        public Answer<int> SingleBedrooms { get; internal set; }
        #endregion //Bedrooms

        [PropID(6010)]
        public Answer<bool> Flat { get; internal set; }
        [PropID(6055)]
        public Answer<decimal?> NetFloorAreaM2 { get; internal set; }

        [PropID(6121)]
        public Answer<string> DrabetroProductType { get; internal set; }
        
        [PropID(6122)]
        public Answer<string> TypeOfDevelopment { get; internal set; }
        #endregion //Answers

        #region Convenients

        /// <summary>
        /// Stored in the static cUnitType.TenureAppraisalIDs keyed by ID, not on this instance. It
        /// outlives the object and is shared by any instance with the same ID. Setting null removes
        /// the entry.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public Guid? AppraisalID
        {
            get
            {
                if (cUnitType.TenureAppraisalIDs.ContainsKey(ID))
                {
                    return cUnitType.TenureAppraisalIDs[ID];
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    cUnitType.TenureAppraisalIDs[ID] = value.Value;
                }
                else
                {
                    if (cUnitType.TenureAppraisalIDs.ContainsKey(ID))
                    {
                        cUnitType.TenureAppraisalIDs.Remove(ID);
                    }
                }
            }
        }


        #endregion //Convenients

        #region Constructors
        public cPreviewUnitType(ICalculator parent, int propID)
            : this(parent, null, propID)
        {

        }

        public cPreviewUnitType(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID, null)
        {
            // Each new instance starts with a fresh random ID.
            this.ID.Value.Value = Guid.NewGuid();
        }
        #endregion //Constructors


        #region Assign worker
        /// <summary>
        /// Keeps an existing worker; otherwise it takes the next one round-robin from the shared
        /// queue. With three workers, a counter of 7 picks index 1. With no worker and an empty
        /// queue the field is set to null.
        /// </summary>
        public override void assignWorker()
        {
            CalculationWorker worker = this.getCalculationWorker();
            if (worker == null && CalculatorBase.workerQueue.Count() > 0)
                worker = CalculatorBase.workerQueue[CalculatorBase.nextWorkerQueue++ % CalculatorBase.workerQueue.Count()];
            _calculationWorker = worker;
        }
        #endregion //Assign worker


        #region GetString

        public override string ToString()
        {
            return GetName();
        }
        #endregion //GetString

        #region Copy

        public override void Copy(ICalculator from, IList<string> onlyCopy)
        {
            base.Copy(from, onlyCopy);

            // Zeroed after base.Copy, so the unit count is not taken from the source through that
            // call.
            Units.SetValue(0);
            CopyDefaults(from, true);
        }
        #endregion //Copy

        #region IPreviewable

        public IEnumerable<KeyValuePair<string, object>> GetPreviewItems(int count)
        {
            return new Dictionary<string, object>{ 
                { "Name", GetName()},
                { "Units", Units.GetValue()},
                { "Bedrooms", Bedrooms.GetValue()},
                { "Product", DrabetroProductType.GetValue()},
            };
        }
        #endregion

        public virtual string GetName()
        {
            // Uses DwellingDescription's ToString for the name.
            return $"{DwellingDescription}";
        }

    }
}
