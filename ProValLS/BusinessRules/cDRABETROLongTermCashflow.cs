/*
 * Builds a long-term cashflow grid whose main column headers are one per year from StartDate
 * towards EndDate, capped at Helper.MAX_LTCF_YEARS columns. LoadCashflow runs after
 * deserialization and is tied to both dates by DependsOn attributes. The info object subscribes to
 * its parent's RecalculateEvent when constructed and unsubscribes in Dispose, so the parent must
 * be a cLTCFBase. Each row item gets a new Guid and fixed widths when constructed.
 */
using System;
using System.Reflection;
using DRABETRO.BL.Core;
using ProValCashflow;
using SelleRia;
using Interfaces;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
	public class cDRABETROLongTermCashflowInfo : cLightCashflowInfo, IDisposable
	{
		public QueueNode QueueNode_LoadCashflow { get; set; }
		public QueueNode QueueNode_EarlierTotalVisibleChanged { get; set; }
		public QueueNode QueueNode_ForecastVisibleChanged { get; set; }
		public QueueNode QueueNode_LaterTotalVisibleChanged { get; set; }
		public QueueNode QueueNode_LastDateVisibleChanged { get; set; }

		public cDRABETROLongTermCashflowInfo(ICalculator parent, int propID)
			: this(parent, null, propID)
		{ }
		/// <summary>
		/// The parent is cast with `as` and used at once, so it must be a cLTCFBase for
		/// construction to succeed.
		/// </summary>
		public cDRABETROLongTermCashflowInfo(ICalculator parent, PropertyInfo parentProperty, int propID)
			: base(parent, parentProperty, propID)
		{
			ScrollGroupHorizontal.SetValue("LTCashflow");
			(parent as cLTCFBase).RecalculateEvent += cDRABETROLongTermCashflowInfo_RecalculateEvent;
		}

		void cDRABETROLongTermCashflowInfo_RecalculateEvent(object sender, EventArgs e)
		{
			Recalculate();
		}

		public enum Props2 : int
		{
			StartDate = 400500,
			EndDate = 400501
		}

		[PropID((int)Props2.StartDate)]
		public AnswerLight<DateTime> StartDate { get; internal set; }

		[PropID((int)Props2.EndDate)]
		public AnswerLight<DateTime> EndDate { get; internal set; }

		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			LoadCashflow();
		}

		[DependsOn((int)Props2.StartDate)]
		[DependsOn((int)Props2.EndDate)]
		public void LoadCashflow()
		{
			// When only the end date is missing, it defaults to MAX_LTCF_YEARS years after the
			// start and this call returns without building headers.
			if (EndDate.GetValue() == DateTime.MinValue && StartDate.GetValue() != DateTime.MinValue)
			{
				EndDate.SetValue(StartDate.GetValue().AddYears(Helper.MAX_LTCF_YEARS));
				return;
			}
			if (StartDate.GetValue() == DateTime.MinValue || EndDate.GetValue() == DateTime.MinValue)
				return;

			LoadMainColumnHeaders();
		}

		public void LoadMainColumnHeaders()
		{
			lock (this)
			{
				// Clearing first means repeated calls replace the headers instead of appending to
				// them.
				MainColumnHeaders.Clear();
				DateTime dt = StartDate.GetValue();
				// Example: start 1 Apr 2020 and end 1 Apr 2023 give three headers, "Apr 20/Mar 21
				// (1)", "Apr 21/Mar 22 (2)" and "Apr 22/Mar 23 (3)". The loop stops once dt
				// reaches EndDate. An end date falling partway through a year still gets a
				// full-year header.
				for (int i = 1; dt < EndDate.GetValue() && i <= Helper.MAX_LTCF_YEARS; dt = dt.AddYears(1), i++)
				{
					cLightCashflowColumnHeaderInfo colHeader = new cLightCashflowColumnHeaderInfo(this, 400016);
					colHeader.Value.SetValue(string.Format("{0:MMM yy}/{1:MMM yy} ({2})", dt, dt.AddYears(1).AddMonths(-1), i));
					colHeader.Width.SetValue(70);
					MainColumnHeaders.Add(colHeader);
				}
			}
		}

		/// <summary>
		/// Unsubscribing stops the parent from calling Recalculate on this object after it has been
		/// disposed.
		/// </summary>
		void IDisposable.Dispose()
		{
			(ParentElement as cLTCFBase).RecalculateEvent -= cDRABETROLongTermCashflowInfo_RecalculateEvent;
			base.Dispose();
		}
	}

	public class cDRABETROLongTermCashflowItemInfo : cLightCashflowItemInfo
	{
		public QueueNode QueueNode_CalculateTotals { get; set; }
		public QueueNode QueueNode_HasChildrenChanged { get; set; }
		public cLoan __Loan { get; set; }
		public cDRABETROLongTermCashflowItemInfo(ICalculator parent, int propID)
			: this(parent, null, propID)
		{ }
		public cDRABETROLongTermCashflowItemInfo(ICalculator parent, PropertyInfo parentProperty, int propID)
			: base(parent, parentProperty, propID)
		{
			ID.SetValue(Guid.NewGuid());
			HeaderWidth.SetValue(170);
			EarlierTotalWidth.SetValue(170);
			LaterTotalWidth.SetValue(170);
		}

		public enum PropertyIDs : int
		{
			Instance = 401000
		}

		public enum Props2 : int
		{
			ID = 401500
		}
		[PropID((int)Props2.ID)]
		public AnswerLight<Guid> ID { get; internal set; }
	}
}
