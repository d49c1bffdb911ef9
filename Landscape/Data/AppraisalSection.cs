/*
 * Maps one row of dbo.AppraisalSections, a section in a tree where asParentID points at the
 * parent's asID, and adds the navigation and counting used to walk that tree. Column properties,
 * scripting and Update follow the same change-notifying pattern as the audit entity, while the
 * parent is kept consistent between asParentID and the AppraisalSection1 reference. Child sections
 * and question sequences come from Connection.Context's AppraisalQuestionSequences, indexed by
 * appraisal type and section, filtered by AQSType validity and ordered by aqsOrder. Read-only and
 * hidden state is resolved for the current user by climbing parent sections, and DeleteReferences
 * queues the whole subtree for deletion.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;
using SelleRia;
using System.Linq;
using System.Text;
using System;

namespace Landscape.Data
{
	[Table(Name="dbo.AppraisalSections")]
	public class AppraisalSection : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _asID;
		private string _asName;
		private System.Nullable<System.Guid> _asParentID;
		private bool _asExpandByDefault;
		private string _asButtonLabel;
		private string _asComments;
		private bool _asIsGrid;
		private bool _asIsList;
		private string _asButtonLabelGroup;
		/// <summary>
		/// Cached parent entity; once it holds a loaded or assigned value, asParentID can no longer
		/// be set directly.
		/// </summary>
		private EntityRef<AppraisalSection> _AppraisalSection1;
		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AppraisalSections \r\nwhere\tasID = {0}", LandscapeDBDataContext.ToSql(asID));
		}
		public void ScriptInsert(StringBuilder output)
		{
			if (OverrideScriptInsert(output)) return;
			// Substring(4) strips "dbo.", so the text becomes Exec Upsert_AppraisalSections
			// followed by the nine column values; Identity_ is not sent.
			string tableName = "dbo.AppraisalSections".Substring(4);
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}",
				tableName,
				LandscapeDBDataContext.ToSql(asID),
				LandscapeDBDataContext.ToSql(asName),
				LandscapeDBDataContext.ToSql(asParentID),
				LandscapeDBDataContext.ToSql(asExpandByDefault),
				LandscapeDBDataContext.ToSql(asButtonLabel),
				LandscapeDBDataContext.ToSql(asComments),
				LandscapeDBDataContext.ToSql(asIsGrid),
				LandscapeDBDataContext.ToSql(asIsList),
				LandscapeDBDataContext.ToSql(asButtonLabelGroup));
		}
		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output)) return;
			output.AppendFormat("\r\nUpdate\tdbo.AppraisalSections\r\n	set		asName = {0}, asParentID = {1}, asExpandByDefault = {2}, asButtonLabel = {3}, asComments = {4}, asIsGrid = {5}, asIsList = {6}, asButtonLabelGroup = {7}\r\n	where	asID = {8}",
				LandscapeDBDataContext.ToSql(asName),
				LandscapeDBDataContext.ToSql(asParentID),
				LandscapeDBDataContext.ToSql(asExpandByDefault),
				LandscapeDBDataContext.ToSql(asButtonLabel),
				LandscapeDBDataContext.ToSql(asComments),
				LandscapeDBDataContext.ToSql(asIsGrid),
				LandscapeDBDataContext.ToSql(asIsList),
				LandscapeDBDataContext.ToSql(asButtonLabelGroup),
				LandscapeDBDataContext.ToSql(asID));
		}
		#region Extensibility Method Declarations
		
		private static volatile bool _SequencesLoaded = false;
		
		private void OnLoaded()
		{
			if (!_SequencesLoaded)
			{
				_SequencesLoaded = true;
			}
		}
		
		/// <summary>
		/// Runs only from the constructor, and only when subscribeToChanges is true.
		/// </summary>
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}
		#region IDeletable Members

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}
		#endregion
		#endregion
		/// <summary>
		/// Copies every column except asID and Identity_. The asParentID assignment throws if this
		/// instance's parent reference has already been loaded or assigned.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			AppraisalSection asNew = (AppraisalSection) other;
			asName = asNew.asName;
			asParentID = asNew.asParentID;
			asExpandByDefault = asNew.asExpandByDefault;
			asButtonLabel = asNew.asButtonLabel;
			asComments = asNew.asComments;
			asIsGrid = asNew.asIsGrid;
			asIsList = asNew.asIsList;
			asButtonLabelGroup = asNew.asButtonLabelGroup;
		}

		public AppraisalSection()
			: this(true)
		{
		}
		public AppraisalSection(bool subscribeToChanges)
		{
			// Starts with an empty parent reference, so the first read of AppraisalSection1 loads
			// it lazily.
			this._AppraisalSection1 = default(EntityRef<AppraisalSection>);
			if (subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
			// Clears the cached parent before the base class disposes.
			this._AppraisalSection1 = default(EntityRef<AppraisalSection>);
			base.Dispose();
		}
		[PropID(229), Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_ != value)) {
					this._Identity_ = value;
					OnChange(229, value);
				}
			}
		}
		
		[PropID(230), Column(Storage = "_asID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public System.Guid asID
		{
			get
			{
				return this._asID;
			}
			set
			{
				if ((this._asID != value))
				{
					this._asID = value;
					OnChange(230, value);
				}
			}
		}
		
		[PropID(231), Column(Storage="_asName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string asName
		{
			get
			{
				return this._asName;
			}
			set
			{
				if ((StringComparer.InvariantCulture.Equals(this._asName, value) == false))
				{
					this._asName = value;
					OnChange(231, value);
				}
			}
		}
		
		[PropID(232), Column(Storage="_asParentID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> asParentID
		{
			get
			{
				return this._asParentID;
			}
			set
			{
				if ((this._asParentID != value))
				{
					// Once the parent entity is loaded or assigned, the key has to change through
					// AppraisalSection1, which resets the reference before it assigns this
					// property.
					if (this._AppraisalSection1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._asParentID = value;
					OnChange(232, value);
				}
			}
		}
		
		[PropID(233), Column(Storage="_asExpandByDefault", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool asExpandByDefault
		{
			get
			{
				return this._asExpandByDefault;
			}
			set
			{
				if ((this._asExpandByDefault != value))
				{
					this._asExpandByDefault = value;
					OnChange(233, value);
				}
			}
		}
		
		[PropID(234), Column(Storage = "_asButtonLabel", DbType = "NVarChar(10)")]
		public string asButtonLabel
		{
			get
			{
				return this._asButtonLabel;
			}
			set
			{
				if ((StringComparer.InvariantCulture.Equals(this._asButtonLabel, value) == false))
				{
					this._asButtonLabel = value;
					OnChange(234, value);
				}
			}
		}
		
		[PropID(235), Column(Storage="_asComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string asComments
		{
			get
			{
				return this._asComments;
			}
			set
			{
				if ((StringComparer.InvariantCulture.Equals(this._asComments, value) == false))
				{
					this._asComments = value;
					OnChange(235, value);
				}
			}
		}
		
		[PropID(236), Column(Storage="_asIsGrid", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool asIsGrid
		{
			get
			{
				return this._asIsGrid;
			}
			set
			{
				if ((this._asIsGrid != value))
				{
					this._asIsGrid = value;
					OnChange(236, value);
				}
			}
		}
		
		[PropID(237), Column(Storage="_asIsList", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool asIsList
		{
			get
			{
				return this._asIsList;
			}
			set
			{
				if ((this._asIsList != value))
				{
					this._asIsList = value;
					OnChange(237, value);
				}
			}
		}
		
		[PropID(238), Column(Storage="_asButtonLabelGroup", DbType="NVarChar(50)")]
		public string asButtonLabelGroup
		{
			get
			{
				return this._asButtonLabelGroup;
			}
			set
			{
				if ((StringComparer.InvariantCulture.Equals(this._asButtonLabelGroup, value) == false))
				{
					this._asButtonLabelGroup = value;
					OnChange(238, value);
				}
			}
		}
		
		[Association(Name="AppraisalSection_AppraisalSection", Storage="_AppraisalSection1", ThisKey="asParentID", OtherKey="asID", IsForeignKey=true), System.Xml.Serialization.XmlIgnore()]
		public AppraisalSection AppraisalSection1
		{
			get
			{
			    try
			    {
			        // On first access, the parent is loaded from the default context's section
			        // index, keyed by asParentID; later reads return the cached entity.
			        if (((this._AppraisalSection1.HasLoadedOrAssignedValue == false) 
			            && (this._AppraisalSection1.HasLoadedOrAssignedValue == false)))
			        {
			            this._AppraisalSection1.Entity = LandscapeDBDataContext.Default.AppraisalSections[asParentID].First();
			        }
			        return this._AppraisalSection1.Entity;
			    }
			    catch (SqlException sex)
			    {
			        // A database error is logged and turned into a null parent instead of an
			        // exception; error number 4060 also sets Connection.ConnectionIsDown.
			        if (sex.Number == 4060)
			        {
			            Connection.ConnectionIsDown = true;
			        }
			        sex.WriteToLog();
			        return null;
			    }
			}
			set
			{
				AppraisalSection previousValue = this._AppraisalSection1.Entity;
				if (((previousValue != value) 
							|| (this._AppraisalSection1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AppraisalSection1.Entity = null;
					}
					// Resetting the EntityRef to its default before assigning asParentID lets the
					// foreign-key setter pass its already-has-value check. A null value clears
					// asParentID, which makes this a root section.
					this._AppraisalSection1 = default(EntityRef<AppraisalSection>);
					if ((value != null))
					{
						this.asParentID = value.asID;
					}
					else
					{
						this.asParentID = default(System.Nullable<System.Guid>);
					}
					this._AppraisalSection1.Entity = value;
				}
			}
		}
		
		public bool IsTemporary { get; set; }

		private string _localisedName;
		public string LocalisedName
		{
			get
			{
				// Translated once and cached. A later change to asName does not refresh it, and a
				// null translation is looked up again on the next read.
				if(_localisedName == null)
				{
					_localisedName = International.LocalisedWithComment(asName, "Section");
				}
				return _localisedName;
			}
		}
		private string _localisedButton;
		public string LocalisedButton
		{
			get
			{
				if (_localisedButton == null)
				{
					_localisedButton = International.LocalisedWithComment(asButtonLabel, "Section");
				}
				return _localisedButton;
			}
		}
		
		private string _localisedComments;
		public string LocalisedComments
		{
			get
			{
				if(_localisedComments == null)
				{
					_localisedComments = International.LocalisedWithComment(asComments, "Section");
				}
				return _localisedComments;
			}
		}

		public static AppraisalSection Create (string name, LandscapeDBDataContext context)
		{
            // Builds a root section with a fresh asID and every layout flag off, then queues it on
            // the given context, so it is written only when that context submits. The
            // parameterless constructor used here also subscribes it to the default context.
            AppraisalSection purchase = new AppraisalSection
            {
                asID = Guid.NewGuid(),
                asExpandByDefault = false,
                asIsGrid = false,
                asParentID = null,
                asIsList = false,
                asName = name
            };
            context.InsertOnSubmit(purchase);
            return purchase;
		}

		/// <summary>
		/// Descriptive string returned for object
		/// </summary>
		public override string ToString()
		{			
			// Returns the cached translated name, so anything that displays the section shows
			// localized text.
			return LocalisedName;
		}

		#region Linx
		public static bool Cacheable = true;

		public static bool KeepInSync = false;

		public static bool PreCache = true;
		#endregion
		#region Support

		[System.Xml.Serialization.XmlIgnore]
		public AppraisalSection ParentSection
		{
			get
			{
				// Alias for AppraisalSection1, so reading it can query the database and returns
				// null after a SqlException.
				return AppraisalSection1;
			}
		}
		#endregion
		#region hardcoded ids

		public static Guid TCISectionID = new Guid("39edf78a-5a70-4b73-ab72-1e305649ece3");
		public static Guid RentPointsSectionID = new Guid("24d2089d-c597-4985-a59c-e94476793f1c");
		public static Guid TCICostComparisonSectionID = new Guid("8930b184-aac9-426f-8a40-b56aa52feec0");

		#endregion
		public static void ResetCache()
		{
		}


		public IEnumerable<AppraisalSection> GetChildSections( AppraisalType t, AQSType aqsType)
		{
			// Built eagerly, unlike the iterator methods below. It scans this type's sequences
			// stored under the Guid.Empty key for those whose section has this section as parent,
			// in aqsOrder, and keeps only those valid for aqsType.
			var liResult = new List<AppraisalSection>();
			foreach (AppraisalQuestionSequence seq in Connection.Context.AppraisalQuestionSequences[t.atID][Guid.Empty]
				.Filter(s => s.AppraisalSection.asParentID == asID)
				.OrderBy(s => s.aqsOrder))
			{
				if (seq.IsValidFor(aqsType))
				{
					// The sequence whose section id matches TCICostComparisonSectionID is kept
					// only when the UseTCI global is true; that global defaults to false and may
					// be served from cache.
					if (seq.aqsSectionID != new Guid("8930b184-aac9-426f-8a40-b56aa52feec0") || Connection
						.GetGlobal<bool>("UseTCI", defaultValue: false, allowCacheValue: true))
					{
						liResult.Add(seq.AppraisalSection);
					}
				}
			}

			return liResult;
		}

		public static IEnumerable<AppraisalSection> GetRootSections (Data.AppraisalType appraisalType, AQSType sequenceType)
		{
		    // Lazy; yields the section of each top-level sequence of the type that is valid for
		    // sequenceType, in the order TopLevelSequences returns them.
		    foreach (var seq in appraisalType.TopLevelSequences)
			{
				if (seq.IsValidFor(sequenceType))
				{
				    yield return seq.AppraisalSection;
				}
			}
		}

		public SortedList<int, AppraisalQuestionSequence> GetChildSequences(AppraisalType aType, AQSType aqsType)
		{
			// Merges child-section sequences and question sequences into one list keyed by order.
			// Sections are added first, so on a clash the question moves up: a section at order 3
			// and a question at 3 leave the question at 4, or at 5 if 4 is already taken.
			SortedList<int, AppraisalQuestionSequence> result = new SortedList<int, AppraisalQuestionSequence>();
			foreach (AppraisalQuestionSequence seq in GetChildSectionSequences(aType, aqsType))
			{
				int order = seq.aqsOrder;
				while(result.ContainsKey(order))
				{
					order++;
				}
				result.Add(order, seq);
			}
			foreach (AppraisalQuestionSequence ques in GetQuestionSequences(aType, includeSections: false, aqsType: aqsType))
			{
				int order = ques.aqsOrder;
				while(result.ContainsKey(order))
					order++;
				result.Add(order, ques);
			}
			return result;
		}

		public IEnumerable<AppraisalQuestionSequence> GetChildSectionSequences(AppraisalType t, AQSType aqsType)
		{
            foreach (AppraisalQuestionSequence seq in Connection.Context.AppraisalQuestionSequences[t.atID][Guid.Empty]
				.Filter(s => s.AppraisalSection.asParentID == asID)
				.OrderBy(s => s.aqsOrder))
			{
				if (seq.IsValidFor(aqsType))
                {
				    yield return seq;
				}
			}
		}
		public IEnumerable<AppraisalQuestionSequence> GetQuestionSequences(AppraisalType type, bool includeSections, AQSType aqsType)
		{
			// With includeSections, every item stored under this section is returned; otherwise
			// items with an empty aqsQuestionID are dropped, leaving only question rows. Both
			// branches are lazy and filter by aqsType.
			if (includeSections)
			{
			    foreach (var ques in Connection.Context.AppraisalQuestionSequences[type.atID][asID].Items
			                                      .OrderBy(s => s.aqsOrder))
			    {
			        if (ques.IsValidFor(aqsType))
			        {
			            yield return ques;
			        }
			    }
			}
			else
			{
			    foreach (var ques in Connection.Context.AppraisalQuestionSequences[type.atID][asID]
			                             .Filter(s => s.aqsQuestionID != Guid.Empty)
			                             .OrderBy(s => s.aqsOrder))
			    {
			        if (ques.IsValidFor(aqsType))
			        {
			            yield return ques;
			        }
			    }
			}
		}

		public static bool IsReadOnly (AppraisalSection currentSection)
		{
			bool? b;
			// Climbs parent sections until the current user has an explicit setting for one; a
			// null section or no current user yields false. Example: a section with no setting of
			// its own, under a parent set to true, is read-only.
			return currentSection == null || Connection.CurrentUser == null ? false
				: (b = Connection.CurrentUser.IsReadOnly(currentSection.asID)).HasValue ? b.Value
				: IsReadOnly(currentSection.ParentSection);
		}
		public bool ReadOnly { get { return IsReadOnly(this); } }

		public static bool IsHidden (AppraisalSection currentSection)
		{
			bool? b;
			// Resolved the same way as IsReadOnly, but from the user's per-section hidden setting.
			return currentSection == null || Connection.CurrentUser == null ? false
				: (b = Connection.CurrentUser.IsHidden(currentSection.asID)).HasValue ? b.Value
				: IsHidden(currentSection.ParentSection);
		}
		public bool Hidden { get { return IsHidden(this); } }
		public IEnumerable<AppraisalQuestionSequence> GetQuestionSequences(AppraisalType type, AQSType aqsType)
		{
			return GetQuestionSequences(type, includeSections: false, aqsType: aqsType);
		}

		public IEnumerable<AppraisalQuestion> GetQuestions(AppraisalType type, AQSType aqsType)
		{
		    // Uses the same filter as GetQuestionSequences without sections, but yields each row's
		    // question entity instead of the sequence.
		    foreach (var ques in Connection.Context.AppraisalQuestionSequences[type.atID][asID]
		                             .Filter(s => s.aqsQuestionID != Guid.Empty)
		                             .OrderBy(s => s.aqsOrder))
		    {
		        if (ques.IsValidFor(aqsType))
		        {
		            yield return ques.AppraisalQuestion;
		        }
		    }
		}

		public int GetTotalQuestions(AppraisalType t, bool bIncludeSections, AQSType aqsType)
		{
			// Recursive over child sections. Example with bIncludeSections true: for a section
			// with 2 questions and one childless child with 3, the child gives 3+0+1 = 4, then the
			// section gives 2+4+1 = 7.
			int iChildAnswers = GetChildSections(t, aqsType).Sum(s => s.GetTotalQuestions(t, bIncludeSections, aqsType));
			return GetQuestionSequences(t, aqsType: aqsType).Count()
				+ iChildAnswers + (bIncludeSections ? 1 : 0);
		}

		#region Linq Joins
		public IEnumerable<Data.AppraisalSection> AppraisalSections
		{
			get
			{
				// Scans the context's sections for those whose parent is this one, which gives
				// only direct children.
				return Connection.Context.AppraisalSections
					.Filter(s => s.asParentID == asID);
			}
		}
		public IEnumerable<Data.AppraisalQuestionSequence> AppraisalQuestionSequences
		{
		    get
			{
				// Indexed by this section's id alone, unlike the lookups above, which also take an
				// appraisal type.
				return Connection.Context.AppraisalQuestionSequences[asID].Items;
			}
		}

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            // Each child's DeleteOnSubmit runs its own DeleteReferences first, so descendants are
            // queued before their ancestors. This section's sequences come next, then security log
            // rows whose DataID equals asID.
            foreach (AppraisalSection child in AppraisalSections)
            {
                child.DeleteOnSubmit(db);
            }
		    
            foreach (var seq in AppraisalQuestionSequences)
            {
                seq.DeleteOnSubmit(db);
            }	
		    
            foreach (var log in db.SecurityLogs.Filter(s => s.DataID == asID))
            {
                log.DeleteOnSubmit(db);
            }
        }
		#endregion
	}
}
