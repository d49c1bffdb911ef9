using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Interfaces;
using Newtonsoft.Json;

namespace Landscape.Data
{
	public partial class Appraisal : IEditableAppraisal
	{
		public override string ToString()
		{
			return aName;
		}

		public string Name
		{
			get { return aName; }
			set { aName = value; }
		}

		/// <summary>
		/// The name of the scheme the appraisal values: the scheme folder that holds it, else the appraisal itself.
		/// </summary>
		public string SchemeName
		{
			get { return Project?.Scheme?.pName ?? aName; }
		}

		public bool IsConsolidation
		{
			// An appraisal without a type is never a consolidation.
			get { return AppraisalType != null && AppraisalType.atIsConsolidation; }
		}

		/// <summary>
		/// Templates (default appraisals) of dwelling types are unit templates, other templates appraisal templates.
		/// </summary>
		public AQSType AQSType
		{
			get
			{
				// Non-templates are always plain appraisals whatever their type. A template
				// without a type counts as an appraisal template.
				if (!aIsDefault)
					return AQSType.Appraisal;
				return AppraisalType != null && AppraisalType.atIsDwellingType ? AQSType.UnitTemplate : AQSType.AppraisalTemplate;
			}
		}

		/// <summary>
		/// The type whose question sequences the appraisal shows.
		/// </summary>
		[XmlIgnore]
		public AppraisalType AppraisalTypeForSequences
		{
			get { return AppraisalType; }
		}

		/// <summary>
		/// The consolidations this appraisal is part of.
		/// </summary>
		public IEnumerable<ConsolidatedAppraisal> ConsolidatedAppraisals
		{
			get { return Connection.Context.ConsolidatedAppraisals.Filter(ca => ca.caSourceAppraisalID == aID); }
		}

		/// <summary>
		/// The appraisals this consolidation is made of.
		/// </summary>
		public IEnumerable<ConsolidatedAppraisal> ConsolidatedAppraisals1
		{
			get { return Connection.Context.ConsolidatedAppraisals.Filter(ca => ca.caDestinationConsolidationID == aID); }
		}

		public bool IsPartOfConsolidation
		{
			get { return ConsolidatedAppraisals.Any(); }
		}

		public bool OpenInReadOnlyMode { get; set; }

		/// <summary>
		/// An appraisal whose name marks it for the calculation timer test ("Timer Test…").
		/// </summary>
		public bool IsTimerTestAppraisal
		{
			get { return aName != null && aName.StartsWith("Timer Test", StringComparison.InvariantCultureIgnoreCase); }
		}

		/// <summary>
		/// The window that shows the timings of a timer test appraisal.
		/// </summary>
		[XmlIgnore]
		public object TimerWindow { get; set; }

		/// <summary>
		/// Set when the appraisal is created, cleared once it has been edited.
		/// </summary>
		public bool IsNew { get; set; }

		/// <summary>
		/// The gross residential floor area of the scheme beyond the net area of its units, which the rules share out among the residential units.
		/// </summary>
		public decimal AdditionalGrossResFloorArea { get; set; }

		/// <summary>
		/// The gross commercial floor area of the scheme beyond the net area of its units, which the rules share out among the commercial units.
		/// </summary>
		public decimal AdditionalGrossComFloorArea { get; set; }

		public bool IsCreatedFromTemplate
		{
			// An empty Guid counts as not created from a template.
			get { return aDefaultID.HasValue && aDefaultID.Value != Guid.Empty; }
		}

		[XmlIgnore]
		public IProject ParentIProject
		{
			get { return Project; }
		}

		public void SetProject(IProject project)
		{
			// project must not be null. Another IProject implementation is replaced by the Project
			// of the same pID.
			Project = project as Project ?? Connection.Context.Projects[project.pID].First();
		}

		public bool IsInTrash
		{
			// True both for the trash folder itself and for projects inside the trash.
			get { return Project != null && (Project.pID == Project.Trash?.pID || Project.IsInTrash); }
		}

		public event EventHandler Addition;
		public void NotifyAddition()
		{
			if (Addition != null)
				Addition(this, new EventArgs());
		}

		#region The appraisal's data

		/// <summary>
		/// The XML of the appraisal; with its sub-appraisals, that of each appraisal a consolidation is made of is added to it.
		/// </summary>
		public string GetAppraisalXml(bool includeSubAppraisals)
		{
			if (aAppraisal == null)
				return null;
			// A deep copy, so adding member XML never changes the stored aAppraisal.
			var xml = new XElement(aAppraisal);
			if (includeSubAppraisals)
				foreach (var member in ConsolidatedAppraisals1)
				{
					// Members without an appraisal or without data are skipped.
					var memberXml = member.Appraisal?.aAppraisal;
					if (memberXml != null)
						xml.Add(new XElement(memberXml));
				}
			return xml.ToString(SaveOptions.DisableFormatting);
		}

		public string GetAppraisalJson(bool includeSubAppraisals)
		{
			string xml = GetAppraisalXml(includeSubAppraisals);
			// Null when there is no data. Otherwise the JSON of the same XML, root element
			// included.
			return xml == null ? null : JsonConvert.SerializeXNode(XElement.Parse(xml));
		}

		public void SetAppraisalXml(string xml)
		{
			// Null and empty strings both clear the data.
			aAppraisal = string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
		}

		/// <summary>
		/// The XML of an appraisal as the database holds it.
		/// </summary>
		public static string GetAppraisalXml(Guid appraisalID, bool includeSubAppraisals)
		{
			var appraisal = Connection.Context.Appraisals[appraisalID].First();
			return appraisal?.GetAppraisalXml(includeSubAppraisals);
		}

		/// <summary>
		/// Bases the appraisal on the template (default appraisal) of that name; returns the template's XML, or null when there is none.
		/// </summary>
		public string SetTemplateName(string newTemplate)
		{
			// Only non-deleted templates match, and aDefaultID is left unchanged when none does.
			var template = Connection.Context.Appraisals.SingleEntity(a => a.aIsDefault && !a.aDeleted && a.aName == newTemplate);
			if (template == null)
				return null;
			aDefaultID = template.aID;
			return template.GetAppraisalXml(false);
		}

		public double? GetRentCap(byte extraBedrooms, short year)
		{
			// Uses the default region when the appraisal has none, and gives null when neither
			// exists.
			var region = Region ?? Region.Default;
			return region?.GetRentCap(extraBedrooms, year);
		}

		#endregion

		public void LogException(Exception e, string msg)
		{
			Converter.WriteToLog(() => string.Format("{0} ({1}): {2}", msg, aName, e));
			// Written both to the local log and, with the project, through Connection.
			Connection.LogException(aProjectID, aName, msg + Environment.NewLine + e);
		}

		public void SubmitChanges()
		{
			Connection.SubmitChanges(Connection.Context);
		}

		#region Creators

		public static Appraisal Create(string name, AppraisalType type, Project project, Region region, User owner, bool isDefault, Appraisal defaultAppraisal, LandscapeDBDataContext context)
		{
			var appraisal = new Appraisal
			{
				aID = Guid.NewGuid(),
				aName = name,
				AppraisalType = type,
				Project = project,
				Region = region,
				User = owner,
				aIsDefault = isDefault,
				aIsActive = true,
				aDefaultID = defaultAppraisal?.aID,
				aAppraisal = defaultAppraisal?.aAppraisal == null ? null : new XElement(defaultAppraisal.aAppraisal),
				IsNew = true,
			};
			context.InsertOnSubmit(appraisal);
			return appraisal;
		}

		/// <summary>
		/// A copy of the appraisal under a new name, in another project (or the same), inserted in the session's context.
		/// </summary>
		public Appraisal Clone(string newName, Project newProject, bool copyData)
		{
			var copy = new Appraisal
			{
				aID = Guid.NewGuid(),
				aName = newName,
				aTypeID = aTypeID,
				aOwnerID = Connection.CurrentUser?.uID ?? aOwnerID,
				aProjectID = (newProject ?? Project)?.pID ?? aProjectID,
				aDefaultID = aDefaultID,
				aIsDefault = aIsDefault,
				aIsActive = aIsActive,
				aRegionID = aRegionID,
				aAppraisal = copyData && aAppraisal != null ? new XElement(aAppraisal) : null,
				aShouldRecalculate = aShouldRecalculate,
				IsNew = true,
			};
			Connection.Context.InsertOnSubmit(copy);
			return copy;
		}

		/// <summary>
		/// A new appraisal made from a template (fromTemplate): it starts with the template's data.
		/// </summary>
		public Appraisal Clone(string newName, Project newProject, bool copyData, bool fromTemplate)
		{
			// A copy made from a template always takes its data, stops being a template and
			// records this appraisal as its template.
			var copy = Clone(newName, newProject, copyData || fromTemplate);
			if (fromTemplate)
			{
				copy.aIsDefault = false;
				copy.aDefaultID = aID;
			}
			return copy;
		}

		public IEditableAppraisal Clone(string newName)
		{
			// Copies into the same project, data included.
			return Clone(newName, Project, true);
		}

		#endregion

		/// <summary>
		/// Queues deletion of every row that refers to this appraisal: project links, consolidation
		/// rows on either side, snapshots, source control entries, security entries and security
		/// log entries.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var link in db.ProjectAppraisalLinks.Filter(l => l.palSourceID == aID))
				link.DeleteOnSubmit(db);
			foreach (var consolidated in db.ConsolidatedAppraisals.Filter(ca => ca.caSourceAppraisalID == aID || ca.caDestinationConsolidationID == aID))
				consolidated.DeleteOnSubmit(db);
			foreach (var snapshot in db.Appraisals.Filter(a => a.aSnapshotOfAppraisalID == aID))
				snapshot.DeleteOnSubmit(db);
			foreach (var sc in db.SourceControls.Filter(s => s.scDataID == aID))
				sc.DeleteOnSubmit(db);
			foreach (var s in db.Securities.Filter(s => s.sAppraisalID == aID || s.sWhatID == aID))
				s.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == aID))
				log.DeleteOnSubmit(db);
		}
	}
}
