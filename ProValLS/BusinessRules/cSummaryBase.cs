using Interfaces;
using DRABETRO.BL.Core;
using ZenveVel;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ProValLS.BusinessRules
{
	/// <summary>
	/// Collection of summary items of one SummaryKind. The ExtraProperties table is shared across
	/// all instances.
	/// </summary>
	public class cSummaryBase : ThreadSafeCollection<cSummaryBaseItem>
	{
		/// <summary>
		/// No parent property, and the kind is Unknown.
		/// </summary>
		public cSummaryBase(ICalculator parent, int propID) : this(parent, null, propID, SummaryKind.Unknown) { }

		private string _extraPropertyData;

		/// <summary>
		/// Static tables are filled once per process and shared by every summary, whatever its
		/// kind.
		/// </summary>
		public static Dictionary<string, ISummaryItem> ExtraProperties = new Dictionary<string, ISummaryItem>();
		public static Dictionary<string, ISummaryItem> ExtraUnitProperties = new Dictionary<string, ISummaryItem>();

		public SummaryKind KindOfSummary { get; set; }

		/// <summary>
		/// - the parentProperty is used to give the instance a face when it is destroyed
		///   ie who's summary object it was
		/// </summary>
		public cSummaryBase(ICalculator parent, PropertyInfo parentProperty, int propID, SummaryKind kind) : base(parent, parentProperty, propID)
		{
			KindOfSummary = kind;

			// This virtual call runs in the base constructor, so an override executes before the
			// derived constructor body and cannot rely on fields it sets.
			InitialiseExtraProperties();
		}

		public virtual void InitialiseExtraProperties()
		{
			// Locking the table itself and testing Count inside the lock lets only the first
			// caller fill it. Without the lock, a second filler would hit Dictionary.Add with a
			// duplicate key and throw.
			lock (ExtraProperties)
			{
				if (ExtraProperties.Count > 0) return;

				// Keys are summary names and values name the questions read. A numerator alone is
				// a straight read; a divisor turns the item into a ratio.
				ExtraProperties.Add("Persons", new SummaryItem(false) { siNumerator1QuestionName = "TotalPersons" });
				ExtraProperties.Add("HabRooms", new SummaryItem(false) { siNumerator1QuestionName = "TotalHabRooms" });
				ExtraProperties.Add("RatioTotalSchemeCostMarketSalesValue", new SummaryItem(false) { siNumerator1QuestionName = "RatioTotalSchemeCostDividedByTotalMarketSalesValue" });
				ExtraProperties.Add("NPV", new SummaryItem(false) { siNumerator1QuestionName = "NPVatFirstHandover" });
				ExtraProperties.Add("IRR", new SummaryItem(false) { siNumerator1QuestionName = "IRR" });
				ExtraProperties.Add("MSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalMarketSalesValue" });
				ExtraProperties.Add("GrossArea", new SummaryItem(false) { siNumerator1QuestionName = "GrossArea" });
				ExtraProperties.Add("LoanRepaidYear", new SummaryItem(false) { siNumerator1QuestionName = "LoanRepaymentYear" });
				ExtraProperties.Add("CumDeficit", new SummaryItem(false) { siNumerator1QuestionName = "CumulativeDeficit" });

				ExtraProperties.Add("TotalAcquisitionCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCost" });
				ExtraProperties.Add("TotalAcquisitionCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCostPerUnit" });
				ExtraProperties.Add("TotalAcquisitionCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCostPerPerson" });
				ExtraProperties.Add("TotalAcquisitionPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCostPcMSV" });
				ExtraProperties.Add("TotalAcquisitionPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCostPcTSC" });
				ExtraProperties.Add("TotalAcquisitionPcHabRoom", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqCostPerHabRoom" });

				ExtraProperties.Add("TotalWorkCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalWksCost" });
				ExtraProperties.Add("TotalWorkCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalWksCostPerUnit" });
				ExtraProperties.Add("TotalWorkCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalWksCostPerPerson" });
				ExtraProperties.Add("TotalWorkPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalWksCostPcMSV" });
				ExtraProperties.Add("TotalWorkPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalWksCostPcTSC" });
				
				ExtraProperties.Add("TotalFeeCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost" });
				ExtraProperties.Add("TotalFeeCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCostPerUnit" });
				ExtraProperties.Add("TotalFeeCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCostPerPerson" });
				ExtraProperties.Add("TotalFeePcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCostPcMSV" });
				ExtraProperties.Add("TotalFeePcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCostPcTSC" });

				ExtraProperties.Add("TotalOtherCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCost" });
				ExtraProperties.Add("TotalOtherCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCostPerUnit" });
				ExtraProperties.Add("TotalOtherCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCostPerPerson" });
				ExtraProperties.Add("TotalOtherPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCostPcMSV" });
				ExtraProperties.Add("TotalOtherPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCostPcTSC" });

				ExtraProperties.Add("TotalAcquisitionAndWorkCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqAndWorks" });
				ExtraProperties.Add("TotalAcquisitionAndWorkCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqAndWksCostPcUnit" });
				ExtraProperties.Add("TotalAcquisitionAndWorkCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqAndWksCostPcPerson" });
				ExtraProperties.Add("TotalAcquisitionAndWorkPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqAndWksCostPcMSV" });
				ExtraProperties.Add("TotalAcquisitionAndWorkPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqAndWksCostPcTsc" });

				ExtraProperties.Add("TotalInterestCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost" });
				// A ratio item, e.g. TotalInterestCost 1,000,000 over SumUnits 40 gives 25,000 per
				// unit.
				ExtraProperties.Add("TotalInterestCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siDivisor1QuestionName = "SumUnits" });
				ExtraProperties.Add("TotalInterestCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siDivisor1QuestionName = "TotalPersons" });
				ExtraProperties.Add("TotalInterestPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siDivisor1QuestionName = "TotalMarketSalesValue" });
				ExtraProperties.Add("TotalInterestPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siDivisor1QuestionName = "TotalSchemeCost" });


				ExtraProperties.Add("TSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCost" });
				ExtraProperties.Add("TSCPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCostPerUnit" });
				ExtraProperties.Add("TSCPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCostPerPerson" });
				ExtraProperties.Add("TSCPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCostPcMSV" });



				ExtraProperties.Add("MSVPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalMarketSalesValue", siDivisor1QuestionName = "SumUnits" });
				ExtraProperties.Add("MSVPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalMarketSalesValue", siDivisor1QuestionName = "TotalPersons" });
				ExtraProperties.Add("MSVPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalMarketSalesValue", siDivisor1QuestionName = "TotalSchemeCost" });



				// These items carry only a function name, with no numerator or divisor question.
				ExtraProperties.Add("OpeningLoan", new SummaryItem(false) { siCustomFunction = "CalculateSummary_AllocatedOpeningLoan" });
				ExtraProperties.Add("OpeningLoanPerUnit", new SummaryItem(false) { siCustomFunction = "CalculateSummary_AllocatedOpeningLoanPerUnit" });
				ExtraProperties.Add("OpeningLoanPerPerson", new SummaryItem(false) { siCustomFunction = "CalculateSummary_AllocatedOpeningLoanPerPerson" });
				ExtraProperties.Add("OpeningLoanPcMSV", new SummaryItem(false) { siCustomFunction = "CalculateSummary_AllocatedOpeningLoanPerMSV" });
				ExtraProperties.Add("OpeningLoanPcTSC", new SummaryItem(false) { siCustomFunction = "CalculateSummary_AllocatedOpeningLoanPerTSC" });


				ExtraProperties.Add("Month1Sales", new SummaryItem(false) { siNumerator1QuestionName = "TotalMonth1Sales" });
				ExtraProperties.Add("Month1SalesPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalMonth1Sales", siDivisor1QuestionName = "SumUnits" });
				ExtraProperties.Add("Month1SalesPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalMonth1Sales", siDivisor1QuestionName = "TotalPersons" });
				ExtraProperties.Add("Month1SalesPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalMonth1Sales", siDivisor1QuestionName = "TotalMarketSalesValue" });
				ExtraProperties.Add("Month1SalesPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalMonth1Sales", siDivisor1QuestionName = "TotalSchemeCost" });

				ExtraProperties.Add("FutureSales", new SummaryItem(false) { siNumerator1QuestionName = "DeferredSales" });
				ExtraProperties.Add("FutureSalesPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "DeferredSales", siDivisor1QuestionName = "SumUnits" });
				ExtraProperties.Add("FutureSalesPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "DeferredSales", siDivisor1QuestionName = "TotalPersons" });
				ExtraProperties.Add("FutureSalesPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "DeferredSales", siDivisor1QuestionName = "TotalMarketSalesValue" });
				ExtraProperties.Add("FutureSalesPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "DeferredSales", siDivisor1QuestionName = "TotalSchemeCost" });



				ExtraProperties.Add("TotalYear1Rent", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent" });
				ExtraProperties.Add("TotalYear1RentPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siDivisor1QuestionName = "SumUnits" });
				ExtraProperties.Add("TotalYear1RentPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siDivisor1QuestionName = "TotalPersons" });
				// Unlike the per-unit rows above, these read a question that already holds the
				// percentage, so no divisor is set.
				ExtraProperties.Add("TotalYear1RentPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRentPcMSV" });
				ExtraProperties.Add("TotalYear1RentPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRentPcTSC" });

				ExtraProperties.Add("TotalSubsidy", new SummaryItem(false) { siNumerator1QuestionName = "SubsidyTotal" });
				ExtraProperties.Add("TotalSubsidyPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "SubsidyPercentOfResidentialTotalSchemeCost" });

				// Maps to the same question as "GrossArea".
				ExtraProperties.Add("GrossFloorArea", new SummaryItem(false) { siNumerator1QuestionName = "GrossArea" });

				ExtraProperties.Add("LoanRepaymentYearFormat", new SummaryItem(false) { siNumerator1QuestionName = "LoanRepaymentYearFormat" });
			}
		}





		#region SourtOut
		/// <summary>
		/// Plain pass-through to _extraPropertyData.
		/// </summary>
		public string ExtraPropertyData { get { return _extraPropertyData; } set { _extraPropertyData = value; } }
		#endregion

		//input name of the associated property name, the instance on which it operates
		//and return the value of such property for that instance.  
		protected T getValue<T>(PropertyInfo p, object instance)
		{
			// Any failure yields default(T), including a null property value, because o.GetType()
			// then throws inside the try.
			try
			{
				if (p != null)
				{

					//based on debugging, it is either the answer type or the answer light type depending
					//on where the call is made when the getValue is invoked

					Object o = p.GetValue(instance);

					// A direct cast is tried first. An answer object is then unwrapped to its
					// answer, and anything else goes through Converter.TryConvert, which falls
					// back to default(T).
					if (typeof(T).IsAssignableFrom(o.GetType())) 
						return (T)o;
					else if (o is DRABETRO.BL.Core.AnswerLightBase)
						return Converter.TryConvert<T>((o as DRABETRO.BL.Core.AnswerLightBase).GetAnswer(), default(T));
					else
						return Converter.TryConvert<T>(o, default(T));
				}
			}
			catch (Exception)
			{
			}
			return default(T);
		}


		protected Type getType(PropertyInfo p)
		{
			if (p == null) return null;
			// Answer wrappers are reported as their generic argument, e.g. AnswerLight<decimal>
			// gives decimal; other types are returned as declared.
			Type t = p.PropertyType;
			if (typeof(AnswerLightBase).IsAssignableFrom(t)) t = t.GenericTypeArguments[0];
			return t;
		}

		/// <summary>
		/// Base summary yields null; derived summaries override this.
		/// </summary>
		public virtual object Summarise(ISummaryItem summaryItem, object data)
		{

			return null;
		}

		/// <summary>
		/// This class represents a summary item
		/// 
		/// An item in a summary is determined by a series of numerators and
		/// denominators read off the item.
		/// 
		/// Numerator 1 * Numerator 2 / (Denominator 1 * Denominator 2)
		/// 
		/// If numerator 2 is not set then it is ignored 
		/// If denominator 1 is not set then it is ignored
		/// If denominator 2 is not set then it is ignored
		/// 
		/// If after evaluating the numerator 1 is null or not present, the item does not apear in the summary
		/// 
		/// Therefore, to replicate a straight read off of the Numerator1 property then:
		/// 
		/// 1) Do not set the denominators in the variable item
		/// 2) Make sure the figure is in Numerator1
		/// 3) Add item to the collection
		/// 4) IF the FIGURE is required in all summaries, then assocaite the item to the appraisal 
		/// if the figure is only required in the products set the ParentProduct property (probably)
		/// 
		/// </summary>
		public class SummaryItem : ISummaryItem	
		{
			public SummaryItem(bool save)
			{
       
			}

			/// <summary>
			/// Each read returns a new Guid, so this value cannot identify an item across reads.
			/// </summary>
			public Guid siID 
			{ 
				get 
				{
					return Guid.NewGuid();
				}
			}
			public string siNumerator1QuestionName { get; set; }
			public string siNumerator2QuestionName { get; set; }
			public string siDivisor1QuestionName { get; set; }
			public string siDivisor2QuestionName { get; set; }

			public string siCustomFunction { get; set; }

			public string siDisplay { get; set; }
			public string siReportName { get; set; }
			public string siNumberFormat { get; set; }

				#region Sort order
				/// This facility is used to control this summary order in a standard summary list.
				/// Summary items are used in different ways, and therefore we need to ber able to turn display 
				/// of these summaries when driving a screen that does not require the information specified in the
				/// summary item.
				/// If the field siShow is true, then the summary will appear in the final summary, otherwise it will
				/// no appear but will remain in the summary collection.

				public bool siShow { get; set; }

			/// <summary>
			/// No setter or initialiser, so these are always null and 0.
			/// </summary>
			public string  siSectionName {get;}
			public short siOrder { get;}
			#endregion Sort order 

		}
		/// <summary>
		/// Unknown (0) is the kind given by the two-argument constructor.
		/// </summary>
		public enum SummaryKind
		{
			Unknown = 0,
			Appraisal = 1,
			Product = 2,
			Unit = 3,
		}


	}
}
