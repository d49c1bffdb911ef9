using System;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Landscape.Data
{

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="Landscape")]
	public partial class LandscapeDBDataContext : System.Data.Linq.DataContext
	{
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		public LandscapeDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}

		public LandscapeDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}

		/// <summary>
		/// A context on its own connection, opened at once when <paramref name="open"/> is true.
		/// </summary>
		public LandscapeDBDataContext(string connection, bool open) : 
				this(new System.Data.SqlClient.SqlConnection(connection))
		{
			if (open)
				this.Connection.Open();
		}

		public CachedTable<Appraisal> Appraisals
		{
			get
			{
				return this.Cached<Appraisal>();
			}
		}

		public CachedTable<Project> Projects
		{
			get
			{
				return this.Cached<Project>();
			}
		}

		public CachedTable<AppraisalQuestion> AppraisalQuestions
		{
			get
			{
				return this.Cached<AppraisalQuestion>();
			}
		}

		public CachedTable<SecurityLog> SecurityLogs
		{
			get
			{
				return this.Cached<SecurityLog>();
			}
		}

		public CachedTable<UserRole> UserRoles
		{
			get
			{
				return this.Cached<UserRole>();
			}
		}

		public CachedTable<Security> Securities
		{
			get
			{
				return this.Cached<Security>("sWhoID", "sWhatID");
			}
		}

		public CachedTable<User> Users
		{
			get
			{
				return this.Cached<User>();
			}
		}

		public CachedTable<SourceControl> SourceControls
		{
			get
			{
				return this.Cached<SourceControl>();
			}
		}

		public CachedTable<AppraisalQuestionSequence> AppraisalQuestionSequences
		{
			get
			{
				return this.Cached<AppraisalQuestionSequence>();
			}
		}

		public CachedTable<Region> Regions
		{
			get
			{
				return this.Cached<Region>();
			}
		}

		public CachedTable<UserSite> UserSites
		{
			get
			{
				return this.Cached<UserSite>();
			}
		}

		public CachedTable<ConsolidatedAppraisal> ConsolidatedAppraisals
		{
			get
			{
				return this.Cached<ConsolidatedAppraisal>();
			}
		}

		public CachedTable<Organisation> Organisations
		{
			get
			{
				return this.Cached<Organisation>();
			}
		}

		public CachedTable<AppraisalType> AppraisalTypes
		{
			get
			{
				return this.Cached<AppraisalType>();
			}
		}

		public CachedTable<Role> Roles
		{
			get
			{
				return this.Cached<Role>();
			}
		}

		public CachedTable<Site> Sites
		{
			get
			{
				return this.Cached<Site>();
			}
		}

		public CachedTable<SecurityElement> SecurityElements
		{
			get
			{
				return this.Cached<SecurityElement>();
			}
		}

		public CachedTable<LifeCycleCostDetail> LifeCycleCostDetails
		{
			get
			{
				return this.Cached<LifeCycleCostDetail>();
			}
		}

		public CachedTable<CurvePoint> CurvePoints
		{
			get
			{
				return this.Cached<CurvePoint>();
			}
		}

		public CachedTable<AccountCode> AccountCodes
		{
			get
			{
				return this.Cached<AccountCode>();
			}
		}

		public CachedTable<VatCategory> VatCategories
		{
			get
			{
				return this.Cached<VatCategory>();
			}
		}

		public CachedTable<ProductUser> ProductUsers
		{
			get
			{
				return this.Cached<ProductUser>();
			}
		}

		public CachedTable<AppraisalSection> AppraisalSections
		{
			get
			{
				return this.Cached<AppraisalSection>();
			}
		}

		public CachedTable<RegionalVatRate> RegionalVatRates
		{
			get
			{
				return this.Cached<RegionalVatRate>();
			}
		}

		public CachedTable<ProductType> ProductTypes
		{
			get
			{
				return this.Cached<ProductType>();
			}
		}

		public CachedTable<Curve> Curves
		{
			get
			{
				return this.Cached<Curve>();
			}
		}

		public CachedTable<ProjectAppraisalLink> ProjectAppraisalLinks
		{
			get
			{
				return this.Cached<ProjectAppraisalLink>();
			}
		}

		public CachedTable<Product> Products
		{
			get
			{
				return this.Cached<Product>();
			}
		}

		public CachedTable<LifeCycleCost> LifeCycleCosts
		{
			get
			{
				return this.Cached<LifeCycleCost>();
			}
		}

		public CachedTable<DepreciationSet> DepreciationSets
		{
			get
			{
				return this.Cached<DepreciationSet>();
			}
		}

		public CachedTable<ProjectLink> ProjectLinks
		{
			get
			{
				return this.Cached<ProjectLink>();
			}
		}

		public CachedTable<DepreciationComponent> DepreciationComponents
		{
			get
			{
				return this.Cached<DepreciationComponent>();
			}
		}

		public CachedTable<SubsidySource> SubsidySources
		{
			get
			{
				return this.Cached<SubsidySource>();
			}
		}

		public CachedTable<Inflation> Inflations
		{
			get
			{
				return this.Cached<Inflation>();
			}
		}

		public CachedTable<AppraisalQuestionOption> AppraisalQuestionOptions
		{
			get
			{
				return this.Cached<AppraisalQuestionOption>();
			}
		}

		public CachedTable<AccountCodeCategory> AccountCodeCategories
		{
			get
			{
				return this.Cached<AccountCodeCategory>();
			}
		}

		public CachedTable<UserPreference> UserPreferences
		{
			get
			{
				return this.Cached<UserPreference>();
			}
		}

		public CachedTable<SensitivityScenariosInputOutput> SensitivityScenariosInputOutputs
		{
			get
			{
				return this.Cached<SensitivityScenariosInputOutput>();
			}
		}

		public CachedTable<SensitivityScenario> SensitivityScenarios
		{
			get
			{
				return this.Cached<SensitivityScenario>();
			}
		}

		public CachedTable<RegionalProduct> RegionalProducts
		{
			get
			{
				return this.Cached<RegionalProduct>();
			}
		}

		public CachedTable<Global> Globals
		{
			get
			{
				return this.Cached<Global>();
			}
		}

		public CachedTable<Address> Addresses
		{
			get
			{
				return this.Cached<Address>();
			}
		}

		public CachedTable<AccountCodeMap> AccountCodeMaps
		{
			get
			{
				return this.Cached<AccountCodeMap>();
			}
		}

		public CachedTable<Upgrade> Upgrades
		{
			get
			{
				return this.Cached<Upgrade>();
			}
		}

		public CachedTable<SensitivityScenariosProductType> SensitivityScenariosProductTypes
		{
			get
			{
				return this.Cached<SensitivityScenariosProductType>();
			}
		}

		public CachedTable<RentCap> RentCaps
		{
			get
			{
				return this.Cached<RentCap>();
			}
		}

		public CachedTable<PointGroup> PointGroups
		{
			get
			{
				return this.Cached<PointGroup>();
			}
		}

		public CachedTable<MultiplierGroup> MultiplierGroups
		{
			get
			{
				return this.Cached<MultiplierGroup>();
			}
		}

		public CachedTable<KeyOutput> KeyOutputs
		{
			get
			{
				return this.Cached<KeyOutput>();
			}
		}

		public CachedTable<KeyEvent> KeyEvents
		{
			get
			{
				return this.Cached<KeyEvent>();
			}
		}

		public CachedTable<LicensedProduct> LicensedProducts
		{
			get
			{
				return this.Cached<LicensedProduct>();
			}
		}

		public CachedTable<LocalAuthority> LocalAuthorities
		{
			get
			{
				return this.Cached<LocalAuthority>();
			}
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.GetUserPermissions")]
		public ISingleResult<GetUserPermissionsResult> GetUserPermissions([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> userID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), userID);
			return ((ISingleResult<GetUserPermissionsResult>)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.DeleteAllSnapshotsByAppraisalID")]
		public int DeleteAllSnapshotsByAppraisalID([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> appraisalID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), appraisalID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.DeleteAppraisal")]
		public int DeleteAppraisal([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> appraisalID, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> trashProjectID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), appraisalID, trashProjectID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.DeleteAppraisalImmediately")]
		public int DeleteAppraisalImmediately([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> appraisalID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), appraisalID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.UndeleteAppraisal")]
		public int UndeleteAppraisal([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> appraisalID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), appraisalID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.DeleteProjectImmediately")]
		public int DeleteProjectImmediately([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> projectID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), projectID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.UpdateConsolidationAppraisalPreview")]
		public int UpdateConsolidationAppraisalPreview([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> consolidationID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), consolidationID);
			return ((int)(result.ReturnValue));
		}

		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.CreateSnapshot")]
		public int CreateSnapshot([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> appraisalID, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="UniqueIdentifier")] System.Nullable<System.Guid> snapshotID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), appraisalID, snapshotID);
			return ((int)(result.ReturnValue));
		}
	}
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ConsolidatedAppraisals")]
    public class ConsolidatedAppraisal : LightBindingDataSource, IDeletable, IScriptUpdate
    {
		private int _caPrimaryKey_;
		private System.Guid _caSourceAppraisalID;
		private System.Guid _caDestinationConsolidationID;
		private EntityRef<Appraisal> _Appraisal;
		private EntityRef<Appraisal> _Appraisal1;

		#region CreatedEvents
		#endregion

		#region CreatedNotifier
		#endregion

		#region PropertyChangedId

		#endregion

        public void ScriptDelete(StringBuilder output) 
        {
            output.AppendFormat(@"
Delete	dbo.ConsolidatedAppraisals 
where	caSourceAppraisalID = {0}
	and	caDestinationConsolidationID = {1}", 
        LandscapeDBDataContext.ToSql(caSourceAppraisalID), LandscapeDBDataContext.ToSql(caDestinationConsolidationID));
        }
        public void ScriptInsert(StringBuilder output) 
        {
            if (OverrideScriptInsert(output))
                return;
            string procName = "dbo.ConsolidatedAppraisals".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}", procName
, LandscapeDBDataContext.ToSql(caSourceAppraisalID), LandscapeDBDataContext.ToSql(caDestinationConsolidationID));
        }
        public void ScriptUpdate(StringBuilder output) 
        {
            OverrideScriptUpdate(output);
        }

        private void OnCreated()
        {
            LandscapeDBDataContext context = LandscapeDBDataContext.Default;
            context.Subscribe(this);
        }

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        public override void Update(LightBindingDataSource other) 
        {
            ConsolidatedAppraisal dataSource = (ConsolidatedAppraisal)other;
        }

		public ConsolidatedAppraisal() : this(true)
		{
		}

		public ConsolidatedAppraisal(bool subscribeToChanges)
		{
			this._Appraisal = default(EntityRef<Appraisal>);
			this._Appraisal1 = default(EntityRef<Appraisal>);
			if (subscribeToChanges)
			{
				this.OnCreated();
			}
		}
		
		public override void Dispose()
		{
			this._Appraisal = default(EntityRef<Appraisal>);
			this._Appraisal1 = default(EntityRef<Appraisal>);

            base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(310)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_caPrimaryKey_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int caPrimaryKey_
		{
			get
			{
				return this._caPrimaryKey_;
			}
			set
			{
				if ((this._caPrimaryKey_ != value))
				{
					this._caPrimaryKey_ = value;

                    base.OnChange(310, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(311)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_caSourceAppraisalID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid caSourceAppraisalID
		{
			get
			{
				return this._caSourceAppraisalID;
			}
			set
			{
				if ((this._caSourceAppraisalID != value))
				{
					if (this._Appraisal.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._caSourceAppraisalID = value;

                    base.OnChange(311, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(312)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_caDestinationConsolidationID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid caDestinationConsolidationID
		{
			get
			{
				return this._caDestinationConsolidationID;
			}
			set
			{
				if ((this._caDestinationConsolidationID != value))
				{
					if (this._Appraisal1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._caDestinationConsolidationID = value;

                    base.OnChange(312, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Appraisal_ConsolidatedAppraisal", Storage="_Appraisal", ThisKey="caSourceAppraisalID", OtherKey="aID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Appraisal Appraisal
		{
			get
			{
			    try
			    {
                    if (!this._Appraisal.HasLoadedOrAssignedValue)
                        this._Appraisal.Entity = LandscapeDBDataContext.Default.Appraisals[caSourceAppraisalID].First();
			        return this._Appraisal.Entity;
			    }
			    catch (System.Data.SqlClient.SqlException sqlException)
			    {
			        if (sqlException.Number == 4060)
			            Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(sqlException);
                    return null;
			    }
			}
			set
			{
				Appraisal previousValue = this._Appraisal.Entity;
				if (((previousValue != value) 
							|| (this._Appraisal.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Appraisal.Entity = null;
					}
					this._Appraisal = default(EntityRef<Appraisal>);
					if ((value != null))
					{
						this.caSourceAppraisalID = value.aID;
					}
					else
					{
						this.caSourceAppraisalID = default(System.Guid);
					}
					this._Appraisal.Entity = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Appraisal_ConsolidatedAppraisal1", Storage="_Appraisal1", ThisKey="caDestinationConsolidationID", OtherKey="aID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Appraisal Appraisal1
		{
			get
			{
			    try
			    {
                    if (!this._Appraisal1.HasLoadedOrAssignedValue)
                        this._Appraisal1.Entity = LandscapeDBDataContext.Default.Appraisals[caDestinationConsolidationID].First();
			        return this._Appraisal1.Entity;
			    }
			    catch (System.Data.SqlClient.SqlException sqlException)
			    {
			        if (sqlException.Number == 4060)
			            Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(sqlException);
                    return null;
			    }
			}
			set
			{
				Appraisal previousValue = this._Appraisal1.Entity;
				if (((previousValue != value) 
							|| (this._Appraisal1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Appraisal1.Entity = null;
					}
					this._Appraisal1 = default(EntityRef<Appraisal>);
					if ((value != null))
					{
						this.caDestinationConsolidationID = value.aID;
					}
					else
					{
						this.caDestinationConsolidationID = default(System.Guid);
					}
					this._Appraisal1.Entity = value;
				}
			}
		}
        #region PrimaryKeyProperties
        #endregion

        #region MissingProperties
        #endregion

        #region ValueProperties
        #endregion

        #region UniqueProperties
        #endregion

        #region ForeignKeyProperties
        #endregion

        #region DependantRowProperties
        #endregion

        #region SafeNullableProperties
        #endregion

        #region UsedAsForeignKey
        #endregion

        #region DerivedProperties
        #endregion

        #region ReferenceProperties
        #endregion

        #region ValueSets
        #endregion

        #region Columns
        #endregion

        #region Tables
        #endregion

        #region EntityProperty

        #region AddEntityEvents

        #endregion
        #region RemoveEntityEvents

        #endregion
        #endregion
		
	#region Observable property
	#endregion Observable property
 
        #region PropertyTableName

        #endregion
        #region ConstraintName

        #endregion
        #region Views
        #endregion

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
        }

        #region Creators

        #region WithApphraisals

        public static ConsolidatedAppraisal Create(ConsolidatedAppraisal ca, Appraisal newApp, 
                                                    LandscapeDBDataContext context)
        {
            ConsolidatedAppraisal consolidatedAppraisal = new ConsolidatedAppraisal
                                                              {
                                                                  Appraisal = newApp,
                                                                  Appraisal1 = ca.Appraisal1
                                                              };
            context.InsertOnSubmit(consolidatedAppraisal);
            return consolidatedAppraisal;
        }

        public static ConsolidatedAppraisal Create(Appraisal source, Appraisal destination,
                                                    LandscapeDBDataContext context)
        {
            ConsolidatedAppraisal consolidatedAppraisal = new ConsolidatedAppraisal
                                                              {
                                                                  Appraisal = source,
                                                                  Appraisal1 = destination
                                                              };
            context.InsertOnSubmit(consolidatedAppraisal);
            return consolidatedAppraisal;
        }

        public static void Create(Guid sourceID, Guid destinationID, LandscapeDBDataContext context)
        {
            context.ExecuteCommand(@"
Insert  into ConsolidatedAppraisals (caSourceAppraisalID, caDestinationConsolidationID)
values ({0}, {1})", sourceID, destinationID);
        }
        #endregion
        #endregion

        public static bool Cacheable = true;
        public static bool KeepInSync = true;
    }
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SecurityLog")]
    public class SecurityLog : LightBindingDataSource, IDeletable, IScriptUpdate
    {
		private int _Identity_;
		private string _TableName;
		private char _Action;
		private string _UserName;
		private System.DateTime __ts;
		private System.Nullable<System.Guid> _Data3ID;
		private System.Nullable<System.Guid> _Data2ID;
		private System.Nullable<System.Guid> _DataID;

		#region CreatedEvents
		#endregion

		#region CreatedNotifier
		#endregion

		#region PropertyChangedId

		#endregion

        public void ScriptDelete(StringBuilder output) 
        {
            output.AppendFormat(@"
Delete	dbo.SecurityLog 
where	Identity_ = {0}", 
        LandscapeDBDataContext.ToSql(Identity_));
        }
        public void ScriptInsert(StringBuilder output) 
        {
            if (OverrideScriptInsert(output))
                return;
            string procName = "dbo.SecurityLog".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}", procName
, LandscapeDBDataContext.ToSql(TableName), LandscapeDBDataContext.ToSql(Action), LandscapeDBDataContext.ToSql(UserName), LandscapeDBDataContext.ToSql(_ts), LandscapeDBDataContext.ToSql(Data3ID), LandscapeDBDataContext.ToSql(Data2ID), LandscapeDBDataContext.ToSql(DataID));
        }
        public void ScriptUpdate(StringBuilder output) 
        {
            if (OverrideScriptUpdate(output))
                return;
            output.AppendFormat(@"
Update	dbo.SecurityLog
	set		TableName = {0}, Action = {1}, UserName = {2}, [_ts] = {3}, Data3ID = {4}, Data2ID = {5}, DataID = {6}
	where	Identity_ = {7}", 
    LandscapeDBDataContext.ToSql(TableName), 
    LandscapeDBDataContext.ToSql(Action), 
    LandscapeDBDataContext.ToSql(UserName), 
    LandscapeDBDataContext.ToSql(_ts), 
    LandscapeDBDataContext.ToSql(Data3ID), 
    LandscapeDBDataContext.ToSql(Data2ID), 
    LandscapeDBDataContext.ToSql(DataID), 
    LandscapeDBDataContext.ToSql(Identity_));
        }

        private void OnCreated()
        {
            LandscapeDBDataContext context = LandscapeDBDataContext.Default;
            context.Subscribe(this);
        }

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        public override void Update(LightBindingDataSource other) 
        {
            SecurityLog dataSource = (SecurityLog)other;
        }

		public SecurityLog() : this(true)
		{
		}

		public SecurityLog(bool subscribeToChanges)
		{
			if (subscribeToChanges)
			{
				this.OnCreated();
			}
		}
		
		public override void Dispose()
		{

            base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(316)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_ != value))
				{
					this._Identity_ = value;

                    base.OnChange(316, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(317)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TableName", DbType="VarChar(47) NOT NULL", CanBeNull=false)]
		public string TableName
		{
			get
			{
				return this._TableName;
			}
			set
			{
				if (!Converter.IsEquivalentTo(this._TableName, value, StringComparison.InvariantCulture))
				{
					this._TableName = value;

                    base.OnChange(317, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(318)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Action", DbType="Char(1) NOT NULL", CanBeNull=false)]
		public char Action
		{
			get
			{
				return this._Action;
			}
			set
			{
				if ((this._Action != value))
				{
					this._Action = value;

                    base.OnChange(318, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(319)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserName", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string UserName
		{
			get
			{
				return this._UserName;
			}
			set
			{
				if (!Converter.IsEquivalentTo(this._UserName, value, StringComparison.InvariantCulture))
				{
					this._UserName = value;

                    base.OnChange(319, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(320)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="__ts", Name="[_ts]", DbType="DateTime NOT NULL", CanBeNull=false)]
		public System.DateTime _ts
		{
			get
			{
				return this.__ts;
			}
			set
			{
				if ((this.__ts != value))
				{
					this.__ts = value;

                    base.OnChange(320, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(321)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Data3ID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> Data3ID
		{
			get
			{
				return this._Data3ID;
			}
			set
			{
				if ((this._Data3ID != value))
				{
					this._Data3ID = value;

                    base.OnChange(321, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(322)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Data2ID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> Data2ID
		{
			get
			{
				return this._Data2ID;
			}
			set
			{
				if ((this._Data2ID != value))
				{
					this._Data2ID = value;

                    base.OnChange(322, value);
				}
			}
		}
		
		[global::Landscape.Helper.ThreadedCollections.old.PropID(323)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> DataID
		{
			get
			{
				return this._DataID;
			}
			set
			{
				if ((this._DataID != value))
				{
					this._DataID = value;

                    base.OnChange(323, value);
				}
			}
		}

        #region PrimaryKeyProperties
        #endregion

        #region MissingProperties
        #endregion

        #region ValueProperties
        #endregion

        #region UniqueProperties
        #endregion

        #region ForeignKeyProperties
        #endregion

        #region DependantRowProperties
        #endregion

        #region SafeNullableProperties
        #endregion

        #region UsedAsForeignKey
        #endregion

        #region DerivedProperties
        #endregion

        #region ReferenceProperties
        #endregion

        #region ValueSets
        #endregion

        #region Columns
        #endregion

        #region Tables
        #endregion

        #region EntityProperty

        #region AddEntityEvents

        #endregion
        #region RemoveEntityEvents

        #endregion
        #endregion
		
	#region Observable property
	#endregion Observable property
 
        #region PropertyTableName

        #endregion
        #region ConstraintName

        #endregion
        #region Views
        #endregion
    }

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Appraisals")]
	public partial class Appraisal : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _aID;
		private string _aName;
		private System.Guid _aTypeID;
		private System.Nullable<System.Guid> _aOwnerID;
		private System.Guid _aProjectID;
		private System.Nullable<System.Guid> _aDefaultID;
		private bool _aIsDefault;
		private bool _aIsActive;
		private System.Nullable<System.Guid> _aRegionID;
		private System.Nullable<System.Guid> _aSnapshotOfAppraisalID;
		private System.Xml.Linq.XElement _aUndoRedo;
		private bool _aDeleted;
		private System.Xml.Linq.XElement _aAppraisal;
		private System.Nullable<bool> _aShouldRecalculate;
		private EntityRef<AppraisalType> _AppraisalType;
		private EntityRef<User> _User;
		private EntityRef<Project> _Project;
		private EntityRef<Region> _Region;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Appraisals \r\nwhere\taID = {0}", LandscapeDBDataContext.ToSql(this.aID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.Appraisals".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}", procName, LandscapeDBDataContext.ToSql(this.aID), LandscapeDBDataContext.ToSql(this.aName), LandscapeDBDataContext.ToSql(this.aTypeID), LandscapeDBDataContext.ToSql(this.aOwnerID), LandscapeDBDataContext.ToSql(this.aProjectID), LandscapeDBDataContext.ToSql(this.aDefaultID), LandscapeDBDataContext.ToSql(this.aIsDefault), LandscapeDBDataContext.ToSql(this.aIsActive), LandscapeDBDataContext.ToSql(this.aRegionID), LandscapeDBDataContext.ToSql(this.aSnapshotOfAppraisalID), LandscapeDBDataContext.ToSql(this.aUndoRedo), LandscapeDBDataContext.ToSql(this.aDeleted), LandscapeDBDataContext.ToSql(this.aAppraisal), LandscapeDBDataContext.ToSql(this.aShouldRecalculate));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.Appraisals\r\n\tset\t\taName = {0}, aTypeID = {1}, aOwnerID = {2}, aProjectID = {3}, aDefaultID = {4}, aIsDefault = {5}, aIsActive = {6}, aRegionID = {7}, aSnapshotOfAppraisalID = {8}, aUndoRedo = {9}, aDeleted = {10}, aAppraisal = {11}, aShouldRecalculate = {12}\r\n\twhere\taID = {13}", LandscapeDBDataContext.ToSql(this.aName), LandscapeDBDataContext.ToSql(this.aTypeID), LandscapeDBDataContext.ToSql(this.aOwnerID), LandscapeDBDataContext.ToSql(this.aProjectID), LandscapeDBDataContext.ToSql(this.aDefaultID), LandscapeDBDataContext.ToSql(this.aIsDefault), LandscapeDBDataContext.ToSql(this.aIsActive), LandscapeDBDataContext.ToSql(this.aRegionID), LandscapeDBDataContext.ToSql(this.aSnapshotOfAppraisalID), LandscapeDBDataContext.ToSql(this.aUndoRedo), LandscapeDBDataContext.ToSql(this.aDeleted), LandscapeDBDataContext.ToSql(this.aAppraisal), LandscapeDBDataContext.ToSql(this.aShouldRecalculate), LandscapeDBDataContext.ToSql(this.aID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			Appraisal source = (Appraisal)other;
			this.aName = source.aName;
			this.aTypeID = source.aTypeID;
			this.aOwnerID = source.aOwnerID;
			this.aProjectID = source.aProjectID;
			this.aDefaultID = source.aDefaultID;
			this.aIsDefault = source.aIsDefault;
			this.aIsActive = source.aIsActive;
			this.aRegionID = source.aRegionID;
			this.aSnapshotOfAppraisalID = source.aSnapshotOfAppraisalID;
			this.aUndoRedo = source.aUndoRedo;
			this.aDeleted = source.aDeleted;
			this.aAppraisal = source.aAppraisal;
			this.aShouldRecalculate = source.aShouldRecalculate;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = true;

		public Appraisal() : 
				this(true)
		{
		}

		public Appraisal(bool subscribeToChanges)
		{
			this._AppraisalType = default(EntityRef<AppraisalType>);
			this._User = default(EntityRef<User>);
			this._Project = default(EntityRef<Project>);
			this._Region = default(EntityRef<Region>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._AppraisalType = default(EntityRef<AppraisalType>);
			this._User = default(EntityRef<User>);
			this._Project = default(EntityRef<Project>);
			this._Region = default(EntityRef<Region>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(345)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(345, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(346)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid aID
		{
			get
			{
				return this._aID;
			}
			set
			{
				if (object.Equals(this._aID, value))
					return;
				this._aID = value;
				this.OnChange(346, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(347)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string aName
		{
			get
			{
				return this._aName;
			}
			set
			{
				if (string.Equals(this._aName, value, StringComparison.InvariantCulture))
					return;
				this._aName = value;
				this.OnChange(347, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(348)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aTypeID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid aTypeID
		{
			get
			{
				return this._aTypeID;
			}
			set
			{
				if (object.Equals(this._aTypeID, value))
					return;
				if (this._AppraisalType.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._aTypeID = value;
				this.OnChange(348, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(349)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aOwnerID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> aOwnerID
		{
			get
			{
				return this._aOwnerID;
			}
			set
			{
				if (object.Equals(this._aOwnerID, value))
					return;
				if (this._User.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._aOwnerID = value;
				this.OnChange(349, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(350)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aProjectID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid aProjectID
		{
			get
			{
				return this._aProjectID;
			}
			set
			{
				if (object.Equals(this._aProjectID, value))
					return;
				if (this._Project.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._aProjectID = value;
				this.OnChange(350, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(351)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aDefaultID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> aDefaultID
		{
			get
			{
				return this._aDefaultID;
			}
			set
			{
				if (object.Equals(this._aDefaultID, value))
					return;
				this._aDefaultID = value;
				this.OnChange(351, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(352)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aIsDefault", DbType="Bit NOT NULL")]
		public bool aIsDefault
		{
			get
			{
				return this._aIsDefault;
			}
			set
			{
				if (object.Equals(this._aIsDefault, value))
					return;
				this._aIsDefault = value;
				this.OnChange(352, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(353)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aIsActive", DbType="Bit NOT NULL")]
		public bool aIsActive
		{
			get
			{
				return this._aIsActive;
			}
			set
			{
				if (object.Equals(this._aIsActive, value))
					return;
				this._aIsActive = value;
				this.OnChange(353, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(354)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aRegionID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> aRegionID
		{
			get
			{
				return this._aRegionID;
			}
			set
			{
				if (object.Equals(this._aRegionID, value))
					return;
				if (this._Region.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._aRegionID = value;
				this.OnChange(354, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(355)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aSnapshotOfAppraisalID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> aSnapshotOfAppraisalID
		{
			get
			{
				return this._aSnapshotOfAppraisalID;
			}
			set
			{
				if (object.Equals(this._aSnapshotOfAppraisalID, value))
					return;
				this._aSnapshotOfAppraisalID = value;
				this.OnChange(355, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(356)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aUndoRedo", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement aUndoRedo
		{
			get
			{
				return this._aUndoRedo;
			}
			set
			{
				if (object.Equals(this._aUndoRedo, value))
					return;
				this._aUndoRedo = value;
				this.OnChange(356, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(357)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aDeleted", DbType="Bit NOT NULL")]
		public bool aDeleted
		{
			get
			{
				return this._aDeleted;
			}
			set
			{
				if (object.Equals(this._aDeleted, value))
					return;
				this._aDeleted = value;
				this.OnChange(357, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(358)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aAppraisal", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement aAppraisal
		{
			get
			{
				return this._aAppraisal;
			}
			set
			{
				if (object.Equals(this._aAppraisal, value))
					return;
				this._aAppraisal = value;
				this.OnChange(358, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(359)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aShouldRecalculate", DbType="Bit")]
		public System.Nullable<bool> aShouldRecalculate
		{
			get
			{
				return this._aShouldRecalculate;
			}
			set
			{
				if (object.Equals(this._aShouldRecalculate, value))
					return;
				this._aShouldRecalculate = value;
				this.OnChange(359, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AppraisalType_Appraisal", Storage="_AppraisalType", ThisKey="aTypeID", OtherKey="atID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public AppraisalType AppraisalType
		{
			get
			{
				try
				{
					if (!this._AppraisalType.HasLoadedOrAssignedValue)
						this._AppraisalType.Entity = LandscapeDBDataContext.Default.AppraisalTypes[this.aTypeID].First();
					return this._AppraisalType.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				AppraisalType previousValue = this._AppraisalType.Entity;
				if (((previousValue != value)
							|| (this._AppraisalType.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AppraisalType.Entity = null;
					}
					this._AppraisalType = default(EntityRef<AppraisalType>);
					if ((value != null))
					{
						this.aTypeID = value.atID;
					}
					else
					{
						this.aTypeID = default(System.Guid);
					}
					this._AppraisalType.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="User_Appraisal", Storage="_User", ThisKey="aOwnerID", OtherKey="uID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public User User
		{
			get
			{
				try
				{
					if (!this._User.HasLoadedOrAssignedValue)
						this._User.Entity = LandscapeDBDataContext.Default.Users[this.aOwnerID].First();
					return this._User.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				User previousValue = this._User.Entity;
				if (((previousValue != value)
							|| (this._User.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._User.Entity = null;
					}
					this._User = default(EntityRef<User>);
					if ((value != null))
					{
						this.aOwnerID = value.uID;
					}
					else
					{
						this.aOwnerID = default(System.Nullable<System.Guid>);
					}
					this._User.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_Appraisal", Storage="_Project", ThisKey="aProjectID", OtherKey="pID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Project Project
		{
			get
			{
				try
				{
					if (!this._Project.HasLoadedOrAssignedValue)
						this._Project.Entity = LandscapeDBDataContext.Default.Projects[this.aProjectID].First();
					return this._Project.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Project previousValue = this._Project.Entity;
				if (((previousValue != value)
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project.Entity = null;
					}
					this._Project = default(EntityRef<Project>);
					if ((value != null))
					{
						this.aProjectID = value.pID;
					}
					else
					{
						this.aProjectID = default(System.Guid);
					}
					this._Project.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Region_Appraisal", Storage="_Region", ThisKey="aRegionID", OtherKey="rID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Region Region
		{
			get
			{
				try
				{
					if (!this._Region.HasLoadedOrAssignedValue)
						this._Region.Entity = LandscapeDBDataContext.Default.Regions[this.aRegionID].First();
					return this._Region.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Region previousValue = this._Region.Entity;
				if (((previousValue != value)
							|| (this._Region.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Region.Entity = null;
					}
					this._Region = default(EntityRef<Region>);
					if ((value != null))
					{
						this.aRegionID = value.rID;
					}
					else
					{
						this.aRegionID = default(System.Nullable<System.Guid>);
					}
					this._Region.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AppraisalQuestions")]
	public partial class AppraisalQuestion : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _aqID;
		private string _aqQuestion;
		private System.Nullable<byte> _aqAnswerType;
		private string _aqFqName;
		private System.Nullable<byte> _aqMeasurementUnit;
		private string _aqValidationFormula;
		private string _aqComments;
		private string _aqHelpUrl;
		private string _aqReadOnlyFormula;
		private bool _aqAnswerVariesByYear;
		private string _aqFormat;
		private bool _aqProtected;
		private string _aqVisibilityFormula;
		private string _aqAnswerRequiredFormula;
		private string _aqDefaultAnswer;
		private string _aqTotalFormula;
		private System.Nullable<int> _aqMaxLength;
		private bool _aqIsKeyPreview;
		private bool _aqIsKeySummary;
		private System.Nullable<double> _aqMinValue;
		private System.Nullable<double> _aqMaxValue;
		private string _aqValidationMessage;
		private System.Nullable<int> _aqKeySummaryOrder;
		private bool _aqEnableValidation;
		private System.Nullable<byte> _aqAggregationType;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AppraisalQuestions \r\nwhere\taqID = {0}", LandscapeDBDataContext.ToSql(this.aqID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.AppraisalQuestions".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23}, {24}, {25}", procName, LandscapeDBDataContext.ToSql(this.aqID), LandscapeDBDataContext.ToSql(this.aqQuestion), LandscapeDBDataContext.ToSql(this.aqAnswerType), LandscapeDBDataContext.ToSql(this.aqFqName), LandscapeDBDataContext.ToSql(this.aqMeasurementUnit), LandscapeDBDataContext.ToSql(this.aqValidationFormula), LandscapeDBDataContext.ToSql(this.aqComments), LandscapeDBDataContext.ToSql(this.aqHelpUrl), LandscapeDBDataContext.ToSql(this.aqReadOnlyFormula), LandscapeDBDataContext.ToSql(this.aqAnswerVariesByYear), LandscapeDBDataContext.ToSql(this.aqFormat), LandscapeDBDataContext.ToSql(this.aqProtected), LandscapeDBDataContext.ToSql(this.aqVisibilityFormula), LandscapeDBDataContext.ToSql(this.aqAnswerRequiredFormula), LandscapeDBDataContext.ToSql(this.aqDefaultAnswer), LandscapeDBDataContext.ToSql(this.aqTotalFormula), LandscapeDBDataContext.ToSql(this.aqMaxLength), LandscapeDBDataContext.ToSql(this.aqIsKeyPreview), LandscapeDBDataContext.ToSql(this.aqIsKeySummary), LandscapeDBDataContext.ToSql(this.aqMinValue), LandscapeDBDataContext.ToSql(this.aqMaxValue), LandscapeDBDataContext.ToSql(this.aqValidationMessage), LandscapeDBDataContext.ToSql(this.aqKeySummaryOrder), LandscapeDBDataContext.ToSql(this.aqEnableValidation), LandscapeDBDataContext.ToSql(this.aqAggregationType));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.AppraisalQuestions\r\n\tset\t\taqQuestion = {0}, aqAnswerType = {1}, aqFqName = {2}, aqMeasurementUnit = {3}, aqValidationFormula = {4}, aqComments = {5}, aqHelpUrl = {6}, aqReadOnlyFormula = {7}, aqAnswerVariesByYear = {8}, aqFormat = {9}, aqProtected = {10}, aqVisibilityFormula = {11}, aqAnswerRequiredFormula = {12}, aqDefaultAnswer = {13}, aqTotalFormula = {14}, aqMaxLength = {15}, aqIsKeyPreview = {16}, aqIsKeySummary = {17}, aqMinValue = {18}, aqMaxValue = {19}, aqValidationMessage = {20}, aqKeySummaryOrder = {21}, aqEnableValidation = {22}, aqAggregationType = {23}\r\n\twhere\taqID = {24}", LandscapeDBDataContext.ToSql(this.aqQuestion), LandscapeDBDataContext.ToSql(this.aqAnswerType), LandscapeDBDataContext.ToSql(this.aqFqName), LandscapeDBDataContext.ToSql(this.aqMeasurementUnit), LandscapeDBDataContext.ToSql(this.aqValidationFormula), LandscapeDBDataContext.ToSql(this.aqComments), LandscapeDBDataContext.ToSql(this.aqHelpUrl), LandscapeDBDataContext.ToSql(this.aqReadOnlyFormula), LandscapeDBDataContext.ToSql(this.aqAnswerVariesByYear), LandscapeDBDataContext.ToSql(this.aqFormat), LandscapeDBDataContext.ToSql(this.aqProtected), LandscapeDBDataContext.ToSql(this.aqVisibilityFormula), LandscapeDBDataContext.ToSql(this.aqAnswerRequiredFormula), LandscapeDBDataContext.ToSql(this.aqDefaultAnswer), LandscapeDBDataContext.ToSql(this.aqTotalFormula), LandscapeDBDataContext.ToSql(this.aqMaxLength), LandscapeDBDataContext.ToSql(this.aqIsKeyPreview), LandscapeDBDataContext.ToSql(this.aqIsKeySummary), LandscapeDBDataContext.ToSql(this.aqMinValue), LandscapeDBDataContext.ToSql(this.aqMaxValue), LandscapeDBDataContext.ToSql(this.aqValidationMessage), LandscapeDBDataContext.ToSql(this.aqKeySummaryOrder), LandscapeDBDataContext.ToSql(this.aqEnableValidation), LandscapeDBDataContext.ToSql(this.aqAggregationType), LandscapeDBDataContext.ToSql(this.aqID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			AppraisalQuestion source = (AppraisalQuestion)other;
			this.aqQuestion = source.aqQuestion;
			this.aqAnswerType = source.aqAnswerType;
			this.aqFqName = source.aqFqName;
			this.aqMeasurementUnit = source.aqMeasurementUnit;
			this.aqValidationFormula = source.aqValidationFormula;
			this.aqComments = source.aqComments;
			this.aqHelpUrl = source.aqHelpUrl;
			this.aqReadOnlyFormula = source.aqReadOnlyFormula;
			this.aqAnswerVariesByYear = source.aqAnswerVariesByYear;
			this.aqFormat = source.aqFormat;
			this.aqProtected = source.aqProtected;
			this.aqVisibilityFormula = source.aqVisibilityFormula;
			this.aqAnswerRequiredFormula = source.aqAnswerRequiredFormula;
			this.aqDefaultAnswer = source.aqDefaultAnswer;
			this.aqTotalFormula = source.aqTotalFormula;
			this.aqMaxLength = source.aqMaxLength;
			this.aqIsKeyPreview = source.aqIsKeyPreview;
			this.aqIsKeySummary = source.aqIsKeySummary;
			this.aqMinValue = source.aqMinValue;
			this.aqMaxValue = source.aqMaxValue;
			this.aqValidationMessage = source.aqValidationMessage;
			this.aqKeySummaryOrder = source.aqKeySummaryOrder;
			this.aqEnableValidation = source.aqEnableValidation;
			this.aqAggregationType = source.aqAggregationType;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public AppraisalQuestion() : 
				this(true)
		{
		}

		public AppraisalQuestion(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(378)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(378, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(379)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid aqID
		{
			get
			{
				return this._aqID;
			}
			set
			{
				if (object.Equals(this._aqID, value))
					return;
				this._aqID = value;
				this.OnChange(379, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(380)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqQuestion", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string aqQuestion
		{
			get
			{
				return this._aqQuestion;
			}
			set
			{
				if (string.Equals(this._aqQuestion, value, StringComparison.InvariantCulture))
					return;
				this._aqQuestion = value;
				this.OnChange(380, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(381)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqAnswerType", DbType="TinyInt")]
		public System.Nullable<byte> aqAnswerType
		{
			get
			{
				return this._aqAnswerType;
			}
			set
			{
				if (object.Equals(this._aqAnswerType, value))
					return;
				this._aqAnswerType = value;
				this.OnChange(381, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(382)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqFqName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string aqFqName
		{
			get
			{
				return this._aqFqName;
			}
			set
			{
				if (string.Equals(this._aqFqName, value, StringComparison.InvariantCulture))
					return;
				this._aqFqName = value;
				this.OnChange(382, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(383)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqMeasurementUnit", DbType="TinyInt")]
		public System.Nullable<byte> aqMeasurementUnit
		{
			get
			{
				return this._aqMeasurementUnit;
			}
			set
			{
				if (object.Equals(this._aqMeasurementUnit, value))
					return;
				this._aqMeasurementUnit = value;
				this.OnChange(383, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(384)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqValidationFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqValidationFormula
		{
			get
			{
				return this._aqValidationFormula;
			}
			set
			{
				if (string.Equals(this._aqValidationFormula, value, StringComparison.InvariantCulture))
					return;
				this._aqValidationFormula = value;
				this.OnChange(384, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(385)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqComments
		{
			get
			{
				return this._aqComments;
			}
			set
			{
				if (string.Equals(this._aqComments, value, StringComparison.InvariantCulture))
					return;
				this._aqComments = value;
				this.OnChange(385, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(386)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqHelpUrl", DbType="NVarChar(255)")]
		public string aqHelpUrl
		{
			get
			{
				return this._aqHelpUrl;
			}
			set
			{
				if (string.Equals(this._aqHelpUrl, value, StringComparison.InvariantCulture))
					return;
				this._aqHelpUrl = value;
				this.OnChange(386, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(387)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqReadOnlyFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqReadOnlyFormula
		{
			get
			{
				return this._aqReadOnlyFormula;
			}
			set
			{
				if (string.Equals(this._aqReadOnlyFormula, value, StringComparison.InvariantCulture))
					return;
				this._aqReadOnlyFormula = value;
				this.OnChange(387, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(388)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqAnswerVariesByYear", DbType="Bit NOT NULL")]
		public bool aqAnswerVariesByYear
		{
			get
			{
				return this._aqAnswerVariesByYear;
			}
			set
			{
				if (object.Equals(this._aqAnswerVariesByYear, value))
					return;
				this._aqAnswerVariesByYear = value;
				this.OnChange(388, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(389)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqFormat", DbType="NVarChar(255)")]
		public string aqFormat
		{
			get
			{
				return this._aqFormat;
			}
			set
			{
				if (string.Equals(this._aqFormat, value, StringComparison.InvariantCulture))
					return;
				this._aqFormat = value;
				this.OnChange(389, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(390)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqProtected", DbType="Bit NOT NULL")]
		public bool aqProtected
		{
			get
			{
				return this._aqProtected;
			}
			set
			{
				if (object.Equals(this._aqProtected, value))
					return;
				this._aqProtected = value;
				this.OnChange(390, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(391)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqVisibilityFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqVisibilityFormula
		{
			get
			{
				return this._aqVisibilityFormula;
			}
			set
			{
				if (string.Equals(this._aqVisibilityFormula, value, StringComparison.InvariantCulture))
					return;
				this._aqVisibilityFormula = value;
				this.OnChange(391, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(392)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqAnswerRequiredFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqAnswerRequiredFormula
		{
			get
			{
				return this._aqAnswerRequiredFormula;
			}
			set
			{
				if (string.Equals(this._aqAnswerRequiredFormula, value, StringComparison.InvariantCulture))
					return;
				this._aqAnswerRequiredFormula = value;
				this.OnChange(392, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(393)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqDefaultAnswer", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqDefaultAnswer
		{
			get
			{
				return this._aqDefaultAnswer;
			}
			set
			{
				if (string.Equals(this._aqDefaultAnswer, value, StringComparison.InvariantCulture))
					return;
				this._aqDefaultAnswer = value;
				this.OnChange(393, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(394)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqTotalFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string aqTotalFormula
		{
			get
			{
				return this._aqTotalFormula;
			}
			set
			{
				if (string.Equals(this._aqTotalFormula, value, StringComparison.InvariantCulture))
					return;
				this._aqTotalFormula = value;
				this.OnChange(394, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(395)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqMaxLength", DbType="Int")]
		public System.Nullable<int> aqMaxLength
		{
			get
			{
				return this._aqMaxLength;
			}
			set
			{
				if (object.Equals(this._aqMaxLength, value))
					return;
				this._aqMaxLength = value;
				this.OnChange(395, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(396)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqIsKeyPreview", DbType="Bit NOT NULL")]
		public bool aqIsKeyPreview
		{
			get
			{
				return this._aqIsKeyPreview;
			}
			set
			{
				if (object.Equals(this._aqIsKeyPreview, value))
					return;
				this._aqIsKeyPreview = value;
				this.OnChange(396, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(397)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqIsKeySummary", DbType="Bit NOT NULL")]
		public bool aqIsKeySummary
		{
			get
			{
				return this._aqIsKeySummary;
			}
			set
			{
				if (object.Equals(this._aqIsKeySummary, value))
					return;
				this._aqIsKeySummary = value;
				this.OnChange(397, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(398)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqMinValue", DbType="Float")]
		public System.Nullable<double> aqMinValue
		{
			get
			{
				return this._aqMinValue;
			}
			set
			{
				if (object.Equals(this._aqMinValue, value))
					return;
				this._aqMinValue = value;
				this.OnChange(398, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(399)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqMaxValue", DbType="Float")]
		public System.Nullable<double> aqMaxValue
		{
			get
			{
				return this._aqMaxValue;
			}
			set
			{
				if (object.Equals(this._aqMaxValue, value))
					return;
				this._aqMaxValue = value;
				this.OnChange(399, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(400)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqValidationMessage", DbType="NVarChar(255)")]
		public string aqValidationMessage
		{
			get
			{
				return this._aqValidationMessage;
			}
			set
			{
				if (string.Equals(this._aqValidationMessage, value, StringComparison.InvariantCulture))
					return;
				this._aqValidationMessage = value;
				this.OnChange(400, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(401)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqKeySummaryOrder", DbType="Int")]
		public System.Nullable<int> aqKeySummaryOrder
		{
			get
			{
				return this._aqKeySummaryOrder;
			}
			set
			{
				if (object.Equals(this._aqKeySummaryOrder, value))
					return;
				this._aqKeySummaryOrder = value;
				this.OnChange(401, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(402)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqEnableValidation", DbType="Bit NOT NULL")]
		public bool aqEnableValidation
		{
			get
			{
				return this._aqEnableValidation;
			}
			set
			{
				if (object.Equals(this._aqEnableValidation, value))
					return;
				this._aqEnableValidation = value;
				this.OnChange(402, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(403)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqAggregationType", DbType="TinyInt")]
		public System.Nullable<byte> aqAggregationType
		{
			get
			{
				return this._aqAggregationType;
			}
			set
			{
				if (object.Equals(this._aqAggregationType, value))
					return;
				this._aqAggregationType = value;
				this.OnChange(403, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AppraisalQuestionOptions")]
	public partial class AppraisalQuestionOption : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _aqoID;
		private System.Guid _aqoAppraisalQuestionID;
		private int _aqoOrder;
		private string _aqoDisplay;
		private string _aqoValue;
		private EntityRef<AppraisalQuestion> _AppraisalQuestion;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AppraisalQuestionOptions \r\nwhere\taqoID = {0}", LandscapeDBDataContext.ToSql(this.aqoID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.AppraisalQuestionOptions".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}", procName, LandscapeDBDataContext.ToSql(this.aqoID), LandscapeDBDataContext.ToSql(this.aqoAppraisalQuestionID), LandscapeDBDataContext.ToSql(this.aqoOrder), LandscapeDBDataContext.ToSql(this.aqoDisplay), LandscapeDBDataContext.ToSql(this.aqoValue));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.AppraisalQuestionOptions\r\n\tset\t\taqoAppraisalQuestionID = {0}, aqoOrder = {1}, aqoDisplay = {2}, aqoValue = {3}\r\n\twhere\taqoID = {4}", LandscapeDBDataContext.ToSql(this.aqoAppraisalQuestionID), LandscapeDBDataContext.ToSql(this.aqoOrder), LandscapeDBDataContext.ToSql(this.aqoDisplay), LandscapeDBDataContext.ToSql(this.aqoValue), LandscapeDBDataContext.ToSql(this.aqoID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			AppraisalQuestionOption source = (AppraisalQuestionOption)other;
			this.aqoAppraisalQuestionID = source.aqoAppraisalQuestionID;
			this.aqoOrder = source.aqoOrder;
			this.aqoDisplay = source.aqoDisplay;
			this.aqoValue = source.aqoValue;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public AppraisalQuestionOption() : 
				this(true)
		{
		}

		public AppraisalQuestionOption(bool subscribeToChanges)
		{
			this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(32)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(32, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(33)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqoID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid aqoID
		{
			get
			{
				return this._aqoID;
			}
			set
			{
				if (object.Equals(this._aqoID, value))
					return;
				this._aqoID = value;
				this.OnChange(33, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(34)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqoAppraisalQuestionID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid aqoAppraisalQuestionID
		{
			get
			{
				return this._aqoAppraisalQuestionID;
			}
			set
			{
				if (object.Equals(this._aqoAppraisalQuestionID, value))
					return;
				if (this._AppraisalQuestion.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._aqoAppraisalQuestionID = value;
				this.OnChange(34, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(35)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqoOrder", DbType="Int NOT NULL")]
		public int aqoOrder
		{
			get
			{
				return this._aqoOrder;
			}
			set
			{
				if (object.Equals(this._aqoOrder, value))
					return;
				this._aqoOrder = value;
				this.OnChange(35, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(36)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqoDisplay", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string aqoDisplay
		{
			get
			{
				return this._aqoDisplay;
			}
			set
			{
				if (string.Equals(this._aqoDisplay, value, StringComparison.InvariantCulture))
					return;
				this._aqoDisplay = value;
				this.OnChange(36, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(37)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aqoValue", DbType="NVarChar(255)")]
		public string aqoValue
		{
			get
			{
				return this._aqoValue;
			}
			set
			{
				if (string.Equals(this._aqoValue, value, StringComparison.InvariantCulture))
					return;
				this._aqoValue = value;
				this.OnChange(37, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AppraisalQuestion_AppraisalQuestionOption", Storage="_AppraisalQuestion", ThisKey="aqoAppraisalQuestionID", OtherKey="aqID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public AppraisalQuestion AppraisalQuestion
		{
			get
			{
				try
				{
					if (!this._AppraisalQuestion.HasLoadedOrAssignedValue)
						this._AppraisalQuestion.Entity = LandscapeDBDataContext.Default.AppraisalQuestions[this.aqoAppraisalQuestionID].First();
					return this._AppraisalQuestion.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				AppraisalQuestion previousValue = this._AppraisalQuestion.Entity;
				if (((previousValue != value)
							|| (this._AppraisalQuestion.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AppraisalQuestion.Entity = null;
					}
					this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
					if ((value != null))
					{
						this.aqoAppraisalQuestionID = value.aqID;
					}
					else
					{
						this.aqoAppraisalQuestionID = default(System.Guid);
					}
					this._AppraisalQuestion.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AppraisalTypes")]
	public partial class AppraisalType : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _atID;
		private string _atName;
		private System.Nullable<int> _atVersion;
		private bool _atIsConsolidation;
		private bool _atIsDwellingType;
		private System.Data.Linq.Binary _atIcon;
		private string _atComments;
		private System.Nullable<System.Guid> _atDefaultProjectID;
		private bool _atIsVisible;
		private int _atOrder;
		private EntityRef<Project> _Project;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AppraisalTypes \r\nwhere\tatID = {0}", LandscapeDBDataContext.ToSql(this.atID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.AppraisalTypes".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}", procName, LandscapeDBDataContext.ToSql(this.atID), LandscapeDBDataContext.ToSql(this.atName), LandscapeDBDataContext.ToSql(this.atVersion), LandscapeDBDataContext.ToSql(this.atIsConsolidation), LandscapeDBDataContext.ToSql(this.atIsDwellingType), LandscapeDBDataContext.ToSql(this.atIcon), LandscapeDBDataContext.ToSql(this.atComments), LandscapeDBDataContext.ToSql(this.atDefaultProjectID), LandscapeDBDataContext.ToSql(this.atIsVisible), LandscapeDBDataContext.ToSql(this.atOrder));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.AppraisalTypes\r\n\tset\t\tatName = {0}, atVersion = {1}, atIsConsolidation = {2}, atIsDwellingType = {3}, atIcon = {4}, atComments = {5}, atDefaultProjectID = {6}, atIsVisible = {7}, atOrder = {8}\r\n\twhere\tatID = {9}", LandscapeDBDataContext.ToSql(this.atName), LandscapeDBDataContext.ToSql(this.atVersion), LandscapeDBDataContext.ToSql(this.atIsConsolidation), LandscapeDBDataContext.ToSql(this.atIsDwellingType), LandscapeDBDataContext.ToSql(this.atIcon), LandscapeDBDataContext.ToSql(this.atComments), LandscapeDBDataContext.ToSql(this.atDefaultProjectID), LandscapeDBDataContext.ToSql(this.atIsVisible), LandscapeDBDataContext.ToSql(this.atOrder), LandscapeDBDataContext.ToSql(this.atID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			AppraisalType source = (AppraisalType)other;
			this.atName = source.atName;
			this.atVersion = source.atVersion;
			this.atIsConsolidation = source.atIsConsolidation;
			this.atIsDwellingType = source.atIsDwellingType;
			this.atIcon = source.atIcon;
			this.atComments = source.atComments;
			this.atDefaultProjectID = source.atDefaultProjectID;
			this.atIsVisible = source.atIsVisible;
			this.atOrder = source.atOrder;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public AppraisalType() : 
				this(true)
		{
		}

		public AppraisalType(bool subscribeToChanges)
		{
			this._Project = default(EntityRef<Project>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._Project = default(EntityRef<Project>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(169)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(169, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(170)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid atID
		{
			get
			{
				return this._atID;
			}
			set
			{
				if (object.Equals(this._atID, value))
					return;
				this._atID = value;
				this.OnChange(170, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(171)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string atName
		{
			get
			{
				return this._atName;
			}
			set
			{
				if (string.Equals(this._atName, value, StringComparison.InvariantCulture))
					return;
				this._atName = value;
				this.OnChange(171, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(172)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atVersion", DbType="Int")]
		public System.Nullable<int> atVersion
		{
			get
			{
				return this._atVersion;
			}
			set
			{
				if (object.Equals(this._atVersion, value))
					return;
				this._atVersion = value;
				this.OnChange(172, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(173)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atIsConsolidation", DbType="Bit NOT NULL")]
		public bool atIsConsolidation
		{
			get
			{
				return this._atIsConsolidation;
			}
			set
			{
				if (object.Equals(this._atIsConsolidation, value))
					return;
				this._atIsConsolidation = value;
				this.OnChange(173, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(174)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atIsDwellingType", DbType="Bit NOT NULL")]
		public bool atIsDwellingType
		{
			get
			{
				return this._atIsDwellingType;
			}
			set
			{
				if (object.Equals(this._atIsDwellingType, value))
					return;
				this._atIsDwellingType = value;
				this.OnChange(174, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(175)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atIcon", DbType="Image", UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary atIcon
		{
			get
			{
				return this._atIcon;
			}
			set
			{
				if (object.Equals(this._atIcon, value))
					return;
				this._atIcon = value;
				this.OnChange(175, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(176)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string atComments
		{
			get
			{
				return this._atComments;
			}
			set
			{
				if (string.Equals(this._atComments, value, StringComparison.InvariantCulture))
					return;
				this._atComments = value;
				this.OnChange(176, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(177)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atDefaultProjectID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> atDefaultProjectID
		{
			get
			{
				return this._atDefaultProjectID;
			}
			set
			{
				if (object.Equals(this._atDefaultProjectID, value))
					return;
				if (this._Project.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._atDefaultProjectID = value;
				this.OnChange(177, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(178)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atIsVisible", DbType="Bit NOT NULL")]
		public bool atIsVisible
		{
			get
			{
				return this._atIsVisible;
			}
			set
			{
				if (object.Equals(this._atIsVisible, value))
					return;
				this._atIsVisible = value;
				this.OnChange(178, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(179)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atOrder", DbType="Int NOT NULL")]
		public int atOrder
		{
			get
			{
				return this._atOrder;
			}
			set
			{
				if (object.Equals(this._atOrder, value))
					return;
				this._atOrder = value;
				this.OnChange(179, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_AppraisalType", Storage="_Project", ThisKey="atDefaultProjectID", OtherKey="pID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Project Project
		{
			get
			{
				try
				{
					if (!this._Project.HasLoadedOrAssignedValue)
						this._Project.Entity = LandscapeDBDataContext.Default.Projects[this.atDefaultProjectID].First();
					return this._Project.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Project previousValue = this._Project.Entity;
				if (((previousValue != value)
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project.Entity = null;
					}
					this._Project = default(EntityRef<Project>);
					if ((value != null))
					{
						this.atDefaultProjectID = value.pID;
					}
					else
					{
						this.atDefaultProjectID = default(System.Nullable<System.Guid>);
					}
					this._Project.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Organisations")]
	public partial class Organisation : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _oID;
		private string _oName;
		private System.Nullable<System.Guid> _oDefaultRegionID;
		private string _oRegistrationNumber;
		private string _oHCNumber;
		private System.Data.Linq.Binary _oLogo;
		private System.Nullable<System.Guid> _oParentID;
		private string _oComments;
		private System.Nullable<System.Guid> _oAddressID;
		private System.Nullable<System.DateTime> _oYearEnd;
		private EntityRef<Region> _Region;
		private EntityRef<Organisation> _Organisation1;
		private EntityRef<Address> _Address;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Organisations \r\nwhere\toID = {0}", LandscapeDBDataContext.ToSql(this.oID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.Organisations".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}", procName, LandscapeDBDataContext.ToSql(this.oID), LandscapeDBDataContext.ToSql(this.oName), LandscapeDBDataContext.ToSql(this.oDefaultRegionID), LandscapeDBDataContext.ToSql(this.oRegistrationNumber), LandscapeDBDataContext.ToSql(this.oHCNumber), LandscapeDBDataContext.ToSql(this.oLogo), LandscapeDBDataContext.ToSql(this.oParentID), LandscapeDBDataContext.ToSql(this.oComments), LandscapeDBDataContext.ToSql(this.oAddressID), LandscapeDBDataContext.ToSql(this.oYearEnd));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.Organisations\r\n\tset\t\toName = {0}, oDefaultRegionID = {1}, oRegistrationNumber = {2}, oHCNumber = {3}, oLogo = {4}, oParentID = {5}, oComments = {6}, oAddressID = {7}, oYearEnd = {8}\r\n\twhere\toID = {9}", LandscapeDBDataContext.ToSql(this.oName), LandscapeDBDataContext.ToSql(this.oDefaultRegionID), LandscapeDBDataContext.ToSql(this.oRegistrationNumber), LandscapeDBDataContext.ToSql(this.oHCNumber), LandscapeDBDataContext.ToSql(this.oLogo), LandscapeDBDataContext.ToSql(this.oParentID), LandscapeDBDataContext.ToSql(this.oComments), LandscapeDBDataContext.ToSql(this.oAddressID), LandscapeDBDataContext.ToSql(this.oYearEnd), LandscapeDBDataContext.ToSql(this.oID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			Organisation source = (Organisation)other;
			this.oName = source.oName;
			this.oDefaultRegionID = source.oDefaultRegionID;
			this.oRegistrationNumber = source.oRegistrationNumber;
			this.oHCNumber = source.oHCNumber;
			this.oLogo = source.oLogo;
			this.oParentID = source.oParentID;
			this.oComments = source.oComments;
			this.oAddressID = source.oAddressID;
			this.oYearEnd = source.oYearEnd;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public Organisation() : 
				this(true)
		{
		}

		public Organisation(bool subscribeToChanges)
		{
			this._Region = default(EntityRef<Region>);
			this._Organisation1 = default(EntityRef<Organisation>);
			this._Address = default(EntityRef<Address>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._Region = default(EntityRef<Region>);
			this._Organisation1 = default(EntityRef<Organisation>);
			this._Address = default(EntityRef<Address>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(77)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(77, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(78)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid oID
		{
			get
			{
				return this._oID;
			}
			set
			{
				if (object.Equals(this._oID, value))
					return;
				this._oID = value;
				this.OnChange(78, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(79)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string oName
		{
			get
			{
				return this._oName;
			}
			set
			{
				if (string.Equals(this._oName, value, StringComparison.InvariantCulture))
					return;
				this._oName = value;
				this.OnChange(79, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(80)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oDefaultRegionID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> oDefaultRegionID
		{
			get
			{
				return this._oDefaultRegionID;
			}
			set
			{
				if (object.Equals(this._oDefaultRegionID, value))
					return;
				if (this._Region.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._oDefaultRegionID = value;
				this.OnChange(80, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(81)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oRegistrationNumber", DbType="NVarChar(50)")]
		public string oRegistrationNumber
		{
			get
			{
				return this._oRegistrationNumber;
			}
			set
			{
				if (string.Equals(this._oRegistrationNumber, value, StringComparison.InvariantCulture))
					return;
				this._oRegistrationNumber = value;
				this.OnChange(81, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(82)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oHCNumber", DbType="NVarChar(50)")]
		public string oHCNumber
		{
			get
			{
				return this._oHCNumber;
			}
			set
			{
				if (string.Equals(this._oHCNumber, value, StringComparison.InvariantCulture))
					return;
				this._oHCNumber = value;
				this.OnChange(82, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(83)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oLogo", DbType="Image", UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary oLogo
		{
			get
			{
				return this._oLogo;
			}
			set
			{
				if (object.Equals(this._oLogo, value))
					return;
				this._oLogo = value;
				this.OnChange(83, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(84)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oParentID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> oParentID
		{
			get
			{
				return this._oParentID;
			}
			set
			{
				if (object.Equals(this._oParentID, value))
					return;
				if (this._Organisation1.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._oParentID = value;
				this.OnChange(84, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(85)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string oComments
		{
			get
			{
				return this._oComments;
			}
			set
			{
				if (string.Equals(this._oComments, value, StringComparison.InvariantCulture))
					return;
				this._oComments = value;
				this.OnChange(85, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(86)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oAddressID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> oAddressID
		{
			get
			{
				return this._oAddressID;
			}
			set
			{
				if (object.Equals(this._oAddressID, value))
					return;
				if (this._Address.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._oAddressID = value;
				this.OnChange(86, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(87)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_oYearEnd", DbType="DateTime")]
		public System.Nullable<System.DateTime> oYearEnd
		{
			get
			{
				return this._oYearEnd;
			}
			set
			{
				if (object.Equals(this._oYearEnd, value))
					return;
				this._oYearEnd = value;
				this.OnChange(87, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Region_Organisation", Storage="_Region", ThisKey="oDefaultRegionID", OtherKey="rID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Region Region
		{
			get
			{
				try
				{
					if (!this._Region.HasLoadedOrAssignedValue)
						this._Region.Entity = LandscapeDBDataContext.Default.Regions[this.oDefaultRegionID].First();
					return this._Region.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Region previousValue = this._Region.Entity;
				if (((previousValue != value)
							|| (this._Region.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Region.Entity = null;
					}
					this._Region = default(EntityRef<Region>);
					if ((value != null))
					{
						this.oDefaultRegionID = value.rID;
					}
					else
					{
						this.oDefaultRegionID = default(System.Nullable<System.Guid>);
					}
					this._Region.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Organisation_Organisation", Storage="_Organisation1", ThisKey="oParentID", OtherKey="oID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Organisation Organisation1
		{
			get
			{
				try
				{
					if (!this._Organisation1.HasLoadedOrAssignedValue)
						this._Organisation1.Entity = LandscapeDBDataContext.Default.Organisations[this.oParentID].First();
					return this._Organisation1.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Organisation previousValue = this._Organisation1.Entity;
				if (((previousValue != value)
							|| (this._Organisation1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Organisation1.Entity = null;
					}
					this._Organisation1 = default(EntityRef<Organisation>);
					if ((value != null))
					{
						this.oParentID = value.oID;
					}
					else
					{
						this.oParentID = default(System.Nullable<System.Guid>);
					}
					this._Organisation1.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Address_Organisation", Storage="_Address", ThisKey="oAddressID", OtherKey="aID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public Address Address
		{
			get
			{
				try
				{
					if (!this._Address.HasLoadedOrAssignedValue)
						this._Address.Entity = LandscapeDBDataContext.Default.Addresses[this.oAddressID].First();
					return this._Address.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				Address previousValue = this._Address.Entity;
				if (((previousValue != value)
							|| (this._Address.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Address.Entity = null;
					}
					this._Address = default(EntityRef<Address>);
					if ((value != null))
					{
						this.oAddressID = value.aID;
					}
					else
					{
						this.oAddressID = default(System.Nullable<System.Guid>);
					}
					this._Address.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Products")]
	public partial class Product : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _pID;
		private string _pName;
		private string _pComments;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Products \r\nwhere\tpID = {0}", LandscapeDBDataContext.ToSql(this.pID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.Products".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", procName, LandscapeDBDataContext.ToSql(this.pID), LandscapeDBDataContext.ToSql(this.pName), LandscapeDBDataContext.ToSql(this.pComments));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.Products\r\n\tset\t\tpName = {0}, pComments = {1}\r\n\twhere\tpID = {2}", LandscapeDBDataContext.ToSql(this.pName), LandscapeDBDataContext.ToSql(this.pComments), LandscapeDBDataContext.ToSql(this.pID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			Product source = (Product)other;
			this.pName = source.pName;
			this.pComments = source.pComments;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public Product() : 
				this(true)
		{
		}

		public Product(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(88)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(88, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(89)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid pID
		{
			get
			{
				return this._pID;
			}
			set
			{
				if (object.Equals(this._pID, value))
					return;
				this._pID = value;
				this.OnChange(89, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(90)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string pName
		{
			get
			{
				return this._pName;
			}
			set
			{
				if (string.Equals(this._pName, value, StringComparison.InvariantCulture))
					return;
				this._pName = value;
				this.OnChange(90, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(91)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string pComments
		{
			get
			{
				return this._pComments;
			}
			set
			{
				if (string.Equals(this._pComments, value, StringComparison.InvariantCulture))
					return;
				this._pComments = value;
				this.OnChange(91, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ProductTypes")]
	public partial class ProductType : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _ptID;
		private string _ptName;
		private bool _ptSale;
		private bool _ptCommercial;
		private bool _ptRented;
		private bool _ptSharedOwnership;
		private System.Nullable<byte> _ptRentModel;
		private bool _ptIsVisible;
		private bool _ptCapAtLHA;
		private bool _ptCapAtRentCap;
		private string _ptColor;
		private string _ptCatalystProductType;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.ProductTypes \r\nwhere\tptID = {0}", LandscapeDBDataContext.ToSql(this.ptID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.ProductTypes".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}", procName, LandscapeDBDataContext.ToSql(this.ptID), LandscapeDBDataContext.ToSql(this.ptName), LandscapeDBDataContext.ToSql(this.ptSale), LandscapeDBDataContext.ToSql(this.ptCommercial), LandscapeDBDataContext.ToSql(this.ptRented), LandscapeDBDataContext.ToSql(this.ptSharedOwnership), LandscapeDBDataContext.ToSql(this.ptRentModel), LandscapeDBDataContext.ToSql(this.ptIsVisible), LandscapeDBDataContext.ToSql(this.ptCapAtLHA), LandscapeDBDataContext.ToSql(this.ptCapAtRentCap), LandscapeDBDataContext.ToSql(this.ptColor), LandscapeDBDataContext.ToSql(this.ptCatalystProductType));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.ProductTypes\r\n\tset\t\tptName = {0}, ptSale = {1}, ptCommercial = {2}, ptRented = {3}, ptSharedOwnership = {4}, ptRentModel = {5}, ptIsVisible = {6}, ptCapAtLHA = {7}, ptCapAtRentCap = {8}, ptColor = {9}, ptCatalystProductType = {10}\r\n\twhere\tptID = {11}", LandscapeDBDataContext.ToSql(this.ptName), LandscapeDBDataContext.ToSql(this.ptSale), LandscapeDBDataContext.ToSql(this.ptCommercial), LandscapeDBDataContext.ToSql(this.ptRented), LandscapeDBDataContext.ToSql(this.ptSharedOwnership), LandscapeDBDataContext.ToSql(this.ptRentModel), LandscapeDBDataContext.ToSql(this.ptIsVisible), LandscapeDBDataContext.ToSql(this.ptCapAtLHA), LandscapeDBDataContext.ToSql(this.ptCapAtRentCap), LandscapeDBDataContext.ToSql(this.ptColor), LandscapeDBDataContext.ToSql(this.ptCatalystProductType), LandscapeDBDataContext.ToSql(this.ptID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			ProductType source = (ProductType)other;
			this.ptName = source.ptName;
			this.ptSale = source.ptSale;
			this.ptCommercial = source.ptCommercial;
			this.ptRented = source.ptRented;
			this.ptSharedOwnership = source.ptSharedOwnership;
			this.ptRentModel = source.ptRentModel;
			this.ptIsVisible = source.ptIsVisible;
			this.ptCapAtLHA = source.ptCapAtLHA;
			this.ptCapAtRentCap = source.ptCapAtRentCap;
			this.ptColor = source.ptColor;
			this.ptCatalystProductType = source.ptCatalystProductType;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public ProductType() : 
				this(true)
		{
		}

		public ProductType(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(417)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(417, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(418)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid ptID
		{
			get
			{
				return this._ptID;
			}
			set
			{
				if (object.Equals(this._ptID, value))
					return;
				this._ptID = value;
				this.OnChange(418, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(419)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ptName
		{
			get
			{
				return this._ptName;
			}
			set
			{
				if (string.Equals(this._ptName, value, StringComparison.InvariantCulture))
					return;
				this._ptName = value;
				this.OnChange(419, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(420)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptSale", DbType="Bit NOT NULL")]
		public bool ptSale
		{
			get
			{
				return this._ptSale;
			}
			set
			{
				if (object.Equals(this._ptSale, value))
					return;
				this._ptSale = value;
				this.OnChange(420, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(421)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptCommercial", DbType="Bit NOT NULL")]
		public bool ptCommercial
		{
			get
			{
				return this._ptCommercial;
			}
			set
			{
				if (object.Equals(this._ptCommercial, value))
					return;
				this._ptCommercial = value;
				this.OnChange(421, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(422)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptRented", DbType="Bit NOT NULL")]
		public bool ptRented
		{
			get
			{
				return this._ptRented;
			}
			set
			{
				if (object.Equals(this._ptRented, value))
					return;
				this._ptRented = value;
				this.OnChange(422, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(423)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptSharedOwnership", DbType="Bit NOT NULL")]
		public bool ptSharedOwnership
		{
			get
			{
				return this._ptSharedOwnership;
			}
			set
			{
				if (object.Equals(this._ptSharedOwnership, value))
					return;
				this._ptSharedOwnership = value;
				this.OnChange(423, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(424)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptRentModel", DbType="TinyInt")]
		public System.Nullable<byte> ptRentModel
		{
			get
			{
				return this._ptRentModel;
			}
			set
			{
				if (object.Equals(this._ptRentModel, value))
					return;
				this._ptRentModel = value;
				this.OnChange(424, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(425)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptIsVisible", DbType="Bit NOT NULL")]
		public bool ptIsVisible
		{
			get
			{
				return this._ptIsVisible;
			}
			set
			{
				if (object.Equals(this._ptIsVisible, value))
					return;
				this._ptIsVisible = value;
				this.OnChange(425, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(426)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptCapAtLHA", DbType="Bit NOT NULL")]
		public bool ptCapAtLHA
		{
			get
			{
				return this._ptCapAtLHA;
			}
			set
			{
				if (object.Equals(this._ptCapAtLHA, value))
					return;
				this._ptCapAtLHA = value;
				this.OnChange(426, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(427)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptCapAtRentCap", DbType="Bit NOT NULL")]
		public bool ptCapAtRentCap
		{
			get
			{
				return this._ptCapAtRentCap;
			}
			set
			{
				if (object.Equals(this._ptCapAtRentCap, value))
					return;
				this._ptCapAtRentCap = value;
				this.OnChange(427, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(428)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptColor", DbType="VarChar(9)")]
		public string ptColor
		{
			get
			{
				return this._ptColor;
			}
			set
			{
				if (string.Equals(this._ptColor, value, StringComparison.InvariantCulture))
					return;
				this._ptColor = value;
				this.OnChange(428, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(429)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ptCatalystProductType", DbType="NVarChar(50)")]
		public string ptCatalystProductType
		{
			get
			{
				return this._ptCatalystProductType;
			}
			set
			{
				if (string.Equals(this._ptCatalystProductType, value, StringComparison.InvariantCulture))
					return;
				this._ptCatalystProductType = value;
				this.OnChange(429, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AccountCodes")]
	public partial class AccountCode : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _acID;
		private System.Nullable<System.Guid> _acCategoryID;
		private System.Nullable<System.Guid> _acParentID;
		private string _acAccCode;
		private string _acDescription;
		private bool _acIsActive;
		private bool _acIsCashItem;
		private bool _acIsIncome;
		private bool _acIsDevelopment;
		private System.Nullable<System.Guid> _acOrganisationID;
		private System.Nullable<decimal> _acToleranceAbsolute;
		private System.Nullable<double> _acTolerancePercent;
		private byte _acIncludeInTrafficLights;
		private System.Nullable<System.Guid> _acVatCategoryID;
		private EntityRef<AccountCodeCategory> _AccountCodeCategory;
		private EntityRef<AccountCode> _AccountCode1;
		private EntityRef<VatCategory> _VatCategory;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AccountCodes \r\nwhere\tacID = {0}", LandscapeDBDataContext.ToSql(this.acID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.AccountCodes".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}", procName, LandscapeDBDataContext.ToSql(this.acID), LandscapeDBDataContext.ToSql(this.acCategoryID), LandscapeDBDataContext.ToSql(this.acParentID), LandscapeDBDataContext.ToSql(this.acAccCode), LandscapeDBDataContext.ToSql(this.acDescription), LandscapeDBDataContext.ToSql(this.acIsActive), LandscapeDBDataContext.ToSql(this.acIsCashItem), LandscapeDBDataContext.ToSql(this.acIsIncome), LandscapeDBDataContext.ToSql(this.acIsDevelopment), LandscapeDBDataContext.ToSql(this.acOrganisationID), LandscapeDBDataContext.ToSql(this.acToleranceAbsolute), LandscapeDBDataContext.ToSql(this.acTolerancePercent), LandscapeDBDataContext.ToSql(this.acIncludeInTrafficLights), LandscapeDBDataContext.ToSql(this.acVatCategoryID));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.AccountCodes\r\n\tset\t\tacCategoryID = {0}, acParentID = {1}, acAccCode = {2}, acDescription = {3}, acIsActive = {4}, acIsCashItem = {5}, acIsIncome = {6}, acIsDevelopment = {7}, acOrganisationID = {8}, acToleranceAbsolute = {9}, acTolerancePercent = {10}, acIncludeInTrafficLights = {11}, acVatCategoryID = {12}\r\n\twhere\tacID = {13}", LandscapeDBDataContext.ToSql(this.acCategoryID), LandscapeDBDataContext.ToSql(this.acParentID), LandscapeDBDataContext.ToSql(this.acAccCode), LandscapeDBDataContext.ToSql(this.acDescription), LandscapeDBDataContext.ToSql(this.acIsActive), LandscapeDBDataContext.ToSql(this.acIsCashItem), LandscapeDBDataContext.ToSql(this.acIsIncome), LandscapeDBDataContext.ToSql(this.acIsDevelopment), LandscapeDBDataContext.ToSql(this.acOrganisationID), LandscapeDBDataContext.ToSql(this.acToleranceAbsolute), LandscapeDBDataContext.ToSql(this.acTolerancePercent), LandscapeDBDataContext.ToSql(this.acIncludeInTrafficLights), LandscapeDBDataContext.ToSql(this.acVatCategoryID), LandscapeDBDataContext.ToSql(this.acID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			AccountCode source = (AccountCode)other;
			this.acCategoryID = source.acCategoryID;
			this.acParentID = source.acParentID;
			this.acAccCode = source.acAccCode;
			this.acDescription = source.acDescription;
			this.acIsActive = source.acIsActive;
			this.acIsCashItem = source.acIsCashItem;
			this.acIsIncome = source.acIsIncome;
			this.acIsDevelopment = source.acIsDevelopment;
			this.acOrganisationID = source.acOrganisationID;
			this.acToleranceAbsolute = source.acToleranceAbsolute;
			this.acTolerancePercent = source.acTolerancePercent;
			this.acIncludeInTrafficLights = source.acIncludeInTrafficLights;
			this.acVatCategoryID = source.acVatCategoryID;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public AccountCode() : 
				this(true)
		{
		}

		public AccountCode(bool subscribeToChanges)
		{
			this._AccountCodeCategory = default(EntityRef<AccountCodeCategory>);
			this._AccountCode1 = default(EntityRef<AccountCode>);
			this._VatCategory = default(EntityRef<VatCategory>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._AccountCodeCategory = default(EntityRef<AccountCodeCategory>);
			this._AccountCode1 = default(EntityRef<AccountCode>);
			this._VatCategory = default(EntityRef<VatCategory>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(5)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(5, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(6)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid acID
		{
			get
			{
				return this._acID;
			}
			set
			{
				if (object.Equals(this._acID, value))
					return;
				this._acID = value;
				this.OnChange(6, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(7)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acCategoryID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> acCategoryID
		{
			get
			{
				return this._acCategoryID;
			}
			set
			{
				if (object.Equals(this._acCategoryID, value))
					return;
				if (this._AccountCodeCategory.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._acCategoryID = value;
				this.OnChange(7, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(8)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acParentID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> acParentID
		{
			get
			{
				return this._acParentID;
			}
			set
			{
				if (object.Equals(this._acParentID, value))
					return;
				if (this._AccountCode1.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._acParentID = value;
				this.OnChange(8, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(9)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acAccCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string acAccCode
		{
			get
			{
				return this._acAccCode;
			}
			set
			{
				if (string.Equals(this._acAccCode, value, StringComparison.InvariantCulture))
					return;
				this._acAccCode = value;
				this.OnChange(9, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(10)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acDescription", DbType="NVarChar(255)")]
		public string acDescription
		{
			get
			{
				return this._acDescription;
			}
			set
			{
				if (string.Equals(this._acDescription, value, StringComparison.InvariantCulture))
					return;
				this._acDescription = value;
				this.OnChange(10, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(11)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acIsActive", DbType="Bit NOT NULL")]
		public bool acIsActive
		{
			get
			{
				return this._acIsActive;
			}
			set
			{
				if (object.Equals(this._acIsActive, value))
					return;
				this._acIsActive = value;
				this.OnChange(11, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(12)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acIsCashItem", DbType="Bit NOT NULL")]
		public bool acIsCashItem
		{
			get
			{
				return this._acIsCashItem;
			}
			set
			{
				if (object.Equals(this._acIsCashItem, value))
					return;
				this._acIsCashItem = value;
				this.OnChange(12, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(13)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acIsIncome", DbType="Bit NOT NULL")]
		public bool acIsIncome
		{
			get
			{
				return this._acIsIncome;
			}
			set
			{
				if (object.Equals(this._acIsIncome, value))
					return;
				this._acIsIncome = value;
				this.OnChange(13, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(14)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acIsDevelopment", DbType="Bit NOT NULL")]
		public bool acIsDevelopment
		{
			get
			{
				return this._acIsDevelopment;
			}
			set
			{
				if (object.Equals(this._acIsDevelopment, value))
					return;
				this._acIsDevelopment = value;
				this.OnChange(14, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(15)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acOrganisationID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> acOrganisationID
		{
			get
			{
				return this._acOrganisationID;
			}
			set
			{
				if (object.Equals(this._acOrganisationID, value))
					return;
				this._acOrganisationID = value;
				this.OnChange(15, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(16)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acToleranceAbsolute", DbType="Money")]
		public System.Nullable<decimal> acToleranceAbsolute
		{
			get
			{
				return this._acToleranceAbsolute;
			}
			set
			{
				if (object.Equals(this._acToleranceAbsolute, value))
					return;
				this._acToleranceAbsolute = value;
				this.OnChange(16, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(17)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acTolerancePercent", DbType="Float")]
		public System.Nullable<double> acTolerancePercent
		{
			get
			{
				return this._acTolerancePercent;
			}
			set
			{
				if (object.Equals(this._acTolerancePercent, value))
					return;
				this._acTolerancePercent = value;
				this.OnChange(17, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(18)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acIncludeInTrafficLights", DbType="TinyInt NOT NULL")]
		public byte acIncludeInTrafficLights
		{
			get
			{
				return this._acIncludeInTrafficLights;
			}
			set
			{
				if (object.Equals(this._acIncludeInTrafficLights, value))
					return;
				this._acIncludeInTrafficLights = value;
				this.OnChange(18, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(19)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acVatCategoryID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> acVatCategoryID
		{
			get
			{
				return this._acVatCategoryID;
			}
			set
			{
				if (object.Equals(this._acVatCategoryID, value))
					return;
				if (this._VatCategory.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._acVatCategoryID = value;
				this.OnChange(19, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AccountCodeCategory_AccountCode", Storage="_AccountCodeCategory", ThisKey="acCategoryID", OtherKey="accID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public AccountCodeCategory AccountCodeCategory
		{
			get
			{
				try
				{
					if (!this._AccountCodeCategory.HasLoadedOrAssignedValue)
						this._AccountCodeCategory.Entity = LandscapeDBDataContext.Default.AccountCodeCategories[this.acCategoryID].First();
					return this._AccountCodeCategory.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				AccountCodeCategory previousValue = this._AccountCodeCategory.Entity;
				if (((previousValue != value)
							|| (this._AccountCodeCategory.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AccountCodeCategory.Entity = null;
					}
					this._AccountCodeCategory = default(EntityRef<AccountCodeCategory>);
					if ((value != null))
					{
						this.acCategoryID = value.accID;
					}
					else
					{
						this.acCategoryID = default(System.Nullable<System.Guid>);
					}
					this._AccountCodeCategory.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AccountCode_AccountCode", Storage="_AccountCode1", ThisKey="acParentID", OtherKey="acID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public AccountCode AccountCode1
		{
			get
			{
				try
				{
					if (!this._AccountCode1.HasLoadedOrAssignedValue)
						this._AccountCode1.Entity = LandscapeDBDataContext.Default.AccountCodes[this.acParentID].First();
					return this._AccountCode1.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				AccountCode previousValue = this._AccountCode1.Entity;
				if (((previousValue != value)
							|| (this._AccountCode1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AccountCode1.Entity = null;
					}
					this._AccountCode1 = default(EntityRef<AccountCode>);
					if ((value != null))
					{
						this.acParentID = value.acID;
					}
					else
					{
						this.acParentID = default(System.Nullable<System.Guid>);
					}
					this._AccountCode1.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="VatCategory_AccountCode", Storage="_VatCategory", ThisKey="acVatCategoryID", OtherKey="vcID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public VatCategory VatCategory
		{
			get
			{
				try
				{
					if (!this._VatCategory.HasLoadedOrAssignedValue)
						this._VatCategory.Entity = LandscapeDBDataContext.Default.VatCategories[this.acVatCategoryID].First();
					return this._VatCategory.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				VatCategory previousValue = this._VatCategory.Entity;
				if (((previousValue != value)
							|| (this._VatCategory.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._VatCategory.Entity = null;
					}
					this._VatCategory = default(EntityRef<VatCategory>);
					if ((value != null))
					{
						this.acVatCategoryID = value.vcID;
					}
					else
					{
						this.acVatCategoryID = default(System.Nullable<System.Guid>);
					}
					this._VatCategory.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Addresses")]
	public partial class Address : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _aID;
		private string _aBuilding;
		private string _aStreet;
		private string _aTown;
		private string _aCounty;
		private string _aCountry;
		private string _aPostCode;
		private string _aTel;
		private string _aMobile;
		private string _aFax;
		private string _aEmail;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Addresses \r\nwhere\taID = {0}", LandscapeDBDataContext.ToSql(this.aID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.Addresses".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}", procName, LandscapeDBDataContext.ToSql(this.aID), LandscapeDBDataContext.ToSql(this.aBuilding), LandscapeDBDataContext.ToSql(this.aStreet), LandscapeDBDataContext.ToSql(this.aTown), LandscapeDBDataContext.ToSql(this.aCounty), LandscapeDBDataContext.ToSql(this.aCountry), LandscapeDBDataContext.ToSql(this.aPostCode), LandscapeDBDataContext.ToSql(this.aTel), LandscapeDBDataContext.ToSql(this.aMobile), LandscapeDBDataContext.ToSql(this.aFax), LandscapeDBDataContext.ToSql(this.aEmail));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.Addresses\r\n\tset\t\taBuilding = {0}, aStreet = {1}, aTown = {2}, aCounty = {3}, aCountry = {4}, aPostCode = {5}, aTel = {6}, aMobile = {7}, aFax = {8}, aEmail = {9}\r\n\twhere\taID = {10}", LandscapeDBDataContext.ToSql(this.aBuilding), LandscapeDBDataContext.ToSql(this.aStreet), LandscapeDBDataContext.ToSql(this.aTown), LandscapeDBDataContext.ToSql(this.aCounty), LandscapeDBDataContext.ToSql(this.aCountry), LandscapeDBDataContext.ToSql(this.aPostCode), LandscapeDBDataContext.ToSql(this.aTel), LandscapeDBDataContext.ToSql(this.aMobile), LandscapeDBDataContext.ToSql(this.aFax), LandscapeDBDataContext.ToSql(this.aEmail), LandscapeDBDataContext.ToSql(this.aID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			Address source = (Address)other;
			this.aBuilding = source.aBuilding;
			this.aStreet = source.aStreet;
			this.aTown = source.aTown;
			this.aCounty = source.aCounty;
			this.aCountry = source.aCountry;
			this.aPostCode = source.aPostCode;
			this.aTel = source.aTel;
			this.aMobile = source.aMobile;
			this.aFax = source.aFax;
			this.aEmail = source.aEmail;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public Address() : 
				this(true)
		{
		}

		public Address(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(20)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(20, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(21)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid aID
		{
			get
			{
				return this._aID;
			}
			set
			{
				if (object.Equals(this._aID, value))
					return;
				this._aID = value;
				this.OnChange(21, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(22)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aBuilding", DbType="NVarChar(50)")]
		public string aBuilding
		{
			get
			{
				return this._aBuilding;
			}
			set
			{
				if (string.Equals(this._aBuilding, value, StringComparison.InvariantCulture))
					return;
				this._aBuilding = value;
				this.OnChange(22, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(23)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aStreet", DbType="NVarChar(50)")]
		public string aStreet
		{
			get
			{
				return this._aStreet;
			}
			set
			{
				if (string.Equals(this._aStreet, value, StringComparison.InvariantCulture))
					return;
				this._aStreet = value;
				this.OnChange(23, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(24)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aTown", DbType="NVarChar(50)")]
		public string aTown
		{
			get
			{
				return this._aTown;
			}
			set
			{
				if (string.Equals(this._aTown, value, StringComparison.InvariantCulture))
					return;
				this._aTown = value;
				this.OnChange(24, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(25)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aCounty", DbType="NVarChar(50)")]
		public string aCounty
		{
			get
			{
				return this._aCounty;
			}
			set
			{
				if (string.Equals(this._aCounty, value, StringComparison.InvariantCulture))
					return;
				this._aCounty = value;
				this.OnChange(25, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(26)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aCountry", DbType="NVarChar(50)")]
		public string aCountry
		{
			get
			{
				return this._aCountry;
			}
			set
			{
				if (string.Equals(this._aCountry, value, StringComparison.InvariantCulture))
					return;
				this._aCountry = value;
				this.OnChange(26, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(27)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aPostCode", DbType="NVarChar(50)")]
		public string aPostCode
		{
			get
			{
				return this._aPostCode;
			}
			set
			{
				if (string.Equals(this._aPostCode, value, StringComparison.InvariantCulture))
					return;
				this._aPostCode = value;
				this.OnChange(27, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(28)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aTel", DbType="NVarChar(50)")]
		public string aTel
		{
			get
			{
				return this._aTel;
			}
			set
			{
				if (string.Equals(this._aTel, value, StringComparison.InvariantCulture))
					return;
				this._aTel = value;
				this.OnChange(28, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(29)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aMobile", DbType="NVarChar(50)")]
		public string aMobile
		{
			get
			{
				return this._aMobile;
			}
			set
			{
				if (string.Equals(this._aMobile, value, StringComparison.InvariantCulture))
					return;
				this._aMobile = value;
				this.OnChange(29, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(30)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aFax", DbType="NVarChar(50)")]
		public string aFax
		{
			get
			{
				return this._aFax;
			}
			set
			{
				if (string.Equals(this._aFax, value, StringComparison.InvariantCulture))
					return;
				this._aFax = value;
				this.OnChange(30, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(31)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_aEmail", DbType="NVarChar(255)")]
		public string aEmail
		{
			get
			{
				return this._aEmail;
			}
			set
			{
				if (string.Equals(this._aEmail, value, StringComparison.InvariantCulture))
					return;
				this._aEmail = value;
				this.OnChange(31, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.KeyEvents")]
	public partial class KeyEvent : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _keID;
		private string _keName;
		private string _keShortname;
		private string _keDefaultFormula;
		private bool _keProtected;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.KeyEvents \r\nwhere\tkeID = {0}", LandscapeDBDataContext.ToSql(this.keID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.KeyEvents".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}", procName, LandscapeDBDataContext.ToSql(this.keID), LandscapeDBDataContext.ToSql(this.keName), LandscapeDBDataContext.ToSql(this.keShortname), LandscapeDBDataContext.ToSql(this.keDefaultFormula), LandscapeDBDataContext.ToSql(this.keProtected));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.KeyEvents\r\n\tset\t\tkeName = {0}, keShortname = {1}, keDefaultFormula = {2}, keProtected = {3}\r\n\twhere\tkeID = {4}", LandscapeDBDataContext.ToSql(this.keName), LandscapeDBDataContext.ToSql(this.keShortname), LandscapeDBDataContext.ToSql(this.keDefaultFormula), LandscapeDBDataContext.ToSql(this.keProtected), LandscapeDBDataContext.ToSql(this.keID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			KeyEvent source = (KeyEvent)other;
			this.keName = source.keName;
			this.keShortname = source.keShortname;
			this.keDefaultFormula = source.keDefaultFormula;
			this.keProtected = source.keProtected;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public KeyEvent() : 
				this(true)
		{
		}

		public KeyEvent(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(180)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(180, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(181)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_keID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid keID
		{
			get
			{
				return this._keID;
			}
			set
			{
				if (object.Equals(this._keID, value))
					return;
				this._keID = value;
				this.OnChange(181, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(182)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_keName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string keName
		{
			get
			{
				return this._keName;
			}
			set
			{
				if (string.Equals(this._keName, value, StringComparison.InvariantCulture))
					return;
				this._keName = value;
				this.OnChange(182, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(183)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_keShortname", DbType="NVarChar(20)")]
		public string keShortname
		{
			get
			{
				return this._keShortname;
			}
			set
			{
				if (string.Equals(this._keShortname, value, StringComparison.InvariantCulture))
					return;
				this._keShortname = value;
				this.OnChange(183, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(184)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_keDefaultFormula", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string keDefaultFormula
		{
			get
			{
				return this._keDefaultFormula;
			}
			set
			{
				if (string.Equals(this._keDefaultFormula, value, StringComparison.InvariantCulture))
					return;
				this._keDefaultFormula = value;
				this.OnChange(184, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(185)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_keProtected", DbType="Bit NOT NULL")]
		public bool keProtected
		{
			get
			{
				return this._keProtected;
			}
			set
			{
				if (object.Equals(this._keProtected, value))
					return;
				this._keProtected = value;
				this.OnChange(185, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SourceControl")]
	public partial class SourceControl : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private System.Guid _scUserID;
		private System.Guid _scDataID;
		private System.DateTime _scLastEdit;
		private string _scMachineName;
		private bool _scIsCheckedOut;
		private string _scComments;
		private string _scPassword;
		private EntityRef<User> _User;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.SourceControl \r\nwhere\tscUserID = {0} and scDataID = {1}", LandscapeDBDataContext.ToSql(this.scUserID), LandscapeDBDataContext.ToSql(this.scDataID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.SourceControl".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}", procName, LandscapeDBDataContext.ToSql(this.scUserID), LandscapeDBDataContext.ToSql(this.scDataID), LandscapeDBDataContext.ToSql(this.scLastEdit), LandscapeDBDataContext.ToSql(this.scMachineName), LandscapeDBDataContext.ToSql(this.scIsCheckedOut), LandscapeDBDataContext.ToSql(this.scComments), LandscapeDBDataContext.ToSql(this.scPassword));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.SourceControl\r\n\tset\t\tscLastEdit = {0}, scMachineName = {1}, scIsCheckedOut = {2}, scComments = {3}, scPassword = {4}\r\n\twhere\tscUserID = {5} and scDataID = {6}", LandscapeDBDataContext.ToSql(this.scLastEdit), LandscapeDBDataContext.ToSql(this.scMachineName), LandscapeDBDataContext.ToSql(this.scIsCheckedOut), LandscapeDBDataContext.ToSql(this.scComments), LandscapeDBDataContext.ToSql(this.scPassword), LandscapeDBDataContext.ToSql(this.scUserID), LandscapeDBDataContext.ToSql(this.scDataID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			SourceControl source = (SourceControl)other;
			this.scLastEdit = source.scLastEdit;
			this.scMachineName = source.scMachineName;
			this.scIsCheckedOut = source.scIsCheckedOut;
			this.scComments = source.scComments;
			this.scPassword = source.scPassword;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = true;

		public SourceControl() : 
				this(true)
		{
		}

		public SourceControl(bool subscribeToChanges)
		{
			this._User = default(EntityRef<User>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			this._User = default(EntityRef<User>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(299)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scUserID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid scUserID
		{
			get
			{
				return this._scUserID;
			}
			set
			{
				if (object.Equals(this._scUserID, value))
					return;
				if (this._User.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				this._scUserID = value;
				this.OnChange(299, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(300)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scDataID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid scDataID
		{
			get
			{
				return this._scDataID;
			}
			set
			{
				if (object.Equals(this._scDataID, value))
					return;
				this._scDataID = value;
				this.OnChange(300, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(301)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scLastEdit", DbType="DateTime NOT NULL")]
		public System.DateTime scLastEdit
		{
			get
			{
				return this._scLastEdit;
			}
			set
			{
				if (object.Equals(this._scLastEdit, value))
					return;
				this._scLastEdit = value;
				this.OnChange(301, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(302)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scMachineName", DbType="NVarChar(50)")]
		public string scMachineName
		{
			get
			{
				return this._scMachineName;
			}
			set
			{
				if (string.Equals(this._scMachineName, value, StringComparison.InvariantCulture))
					return;
				this._scMachineName = value;
				this.OnChange(302, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(303)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scIsCheckedOut", DbType="Bit NOT NULL")]
		public bool scIsCheckedOut
		{
			get
			{
				return this._scIsCheckedOut;
			}
			set
			{
				if (object.Equals(this._scIsCheckedOut, value))
					return;
				this._scIsCheckedOut = value;
				this.OnChange(303, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(304)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string scComments
		{
			get
			{
				return this._scComments;
			}
			set
			{
				if (string.Equals(this._scComments, value, StringComparison.InvariantCulture))
					return;
				this._scComments = value;
				this.OnChange(304, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(305)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_scPassword", DbType="NVarChar(50)")]
		public string scPassword
		{
			get
			{
				return this._scPassword;
			}
			set
			{
				if (string.Equals(this._scPassword, value, StringComparison.InvariantCulture))
					return;
				this._scPassword = value;
				this.OnChange(305, value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="User_SourceControl", Storage="_User", ThisKey="scUserID", OtherKey="uID", IsForeignKey=true), global::System.Xml.Serialization.XmlIgnore]
		public User User
		{
			get
			{
				try
				{
					if (!this._User.HasLoadedOrAssignedValue)
						this._User.Entity = LandscapeDBDataContext.Default.Users[this.scUserID].First();
					return this._User.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(e);
					return null;
				}
			}
			set
			{
				User previousValue = this._User.Entity;
				if (((previousValue != value)
							|| (this._User.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._User.Entity = null;
					}
					this._User = default(EntityRef<User>);
					if ((value != null))
					{
						this.scUserID = value.uID;
					}
					else
					{
						this.scUserID = default(System.Guid);
					}
					this._User.Entity = value;
				}
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Reports")]
	public partial class Report : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private int _Identity_;
		private System.Guid _rID;
		private System.Nullable<System.Guid> _rParentID;
		private string _rName;
		private string _rReportLayout;
		private string _rDataSpec;
		private string _rBaseTable;
		private string _rXsltHtml;
		private string _rXsltExcel;
		private int _rMinimumSelectedAppraisalCount;
		private int _rMaximumSelectedAppraisalCount;
		private bool _rReadOnly;
		private byte _rType;
		private string _rTagName;
		private string _rSqlQuery;
		private string _rDescription;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Reports \r\nwhere\trID = {0}", LandscapeDBDataContext.ToSql(this.rID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.Reports".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}", procName, LandscapeDBDataContext.ToSql(this.rID), LandscapeDBDataContext.ToSql(this.rParentID), LandscapeDBDataContext.ToSql(this.rName), LandscapeDBDataContext.ToSql(this.rReportLayout), LandscapeDBDataContext.ToSql(this.rDataSpec), LandscapeDBDataContext.ToSql(this.rBaseTable), LandscapeDBDataContext.ToSql(this.rXsltHtml), LandscapeDBDataContext.ToSql(this.rXsltExcel), LandscapeDBDataContext.ToSql(this.rMinimumSelectedAppraisalCount), LandscapeDBDataContext.ToSql(this.rMaximumSelectedAppraisalCount), LandscapeDBDataContext.ToSql(this.rReadOnly), LandscapeDBDataContext.ToSql(this.rType), LandscapeDBDataContext.ToSql(this.rTagName), LandscapeDBDataContext.ToSql(this.rSqlQuery), LandscapeDBDataContext.ToSql(this.rDescription));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.Reports\r\n\tset\t\trParentID = {0}, rName = {1}, rReportLayout = {2}, rDataSpec = {3}, rBaseTable = {4}, rXsltHtml = {5}, rXsltExcel = {6}, rMinimumSelectedAppraisalCount = {7}, rMaximumSelectedAppraisalCount = {8}, rReadOnly = {9}, rType = {10}, rTagName = {11}, rSqlQuery = {12}, rDescription = {13}\r\n\twhere\trID = {14}", LandscapeDBDataContext.ToSql(this.rParentID), LandscapeDBDataContext.ToSql(this.rName), LandscapeDBDataContext.ToSql(this.rReportLayout), LandscapeDBDataContext.ToSql(this.rDataSpec), LandscapeDBDataContext.ToSql(this.rBaseTable), LandscapeDBDataContext.ToSql(this.rXsltHtml), LandscapeDBDataContext.ToSql(this.rXsltExcel), LandscapeDBDataContext.ToSql(this.rMinimumSelectedAppraisalCount), LandscapeDBDataContext.ToSql(this.rMaximumSelectedAppraisalCount), LandscapeDBDataContext.ToSql(this.rReadOnly), LandscapeDBDataContext.ToSql(this.rType), LandscapeDBDataContext.ToSql(this.rTagName), LandscapeDBDataContext.ToSql(this.rSqlQuery), LandscapeDBDataContext.ToSql(this.rDescription), LandscapeDBDataContext.ToSql(this.rID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			Report source = (Report)other;
			this.rParentID = source.rParentID;
			this.rName = source.rName;
			this.rReportLayout = source.rReportLayout;
			this.rDataSpec = source.rDataSpec;
			this.rBaseTable = source.rBaseTable;
			this.rXsltHtml = source.rXsltHtml;
			this.rXsltExcel = source.rXsltExcel;
			this.rMinimumSelectedAppraisalCount = source.rMinimumSelectedAppraisalCount;
			this.rMaximumSelectedAppraisalCount = source.rMaximumSelectedAppraisalCount;
			this.rReadOnly = source.rReadOnly;
			this.rType = source.rType;
			this.rTagName = source.rTagName;
			this.rSqlQuery = source.rSqlQuery;
			this.rDescription = source.rDescription;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public Report() : 
				this(true)
		{
		}

		public Report(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(269)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(269, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(270)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid rID
		{
			get
			{
				return this._rID;
			}
			set
			{
				if (object.Equals(this._rID, value))
					return;
				this._rID = value;
				this.OnChange(270, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(271)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rParentID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> rParentID
		{
			get
			{
				return this._rParentID;
			}
			set
			{
				if (object.Equals(this._rParentID, value))
					return;
				this._rParentID = value;
				this.OnChange(271, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(272)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string rName
		{
			get
			{
				return this._rName;
			}
			set
			{
				if (string.Equals(this._rName, value, StringComparison.InvariantCulture))
					return;
				this._rName = value;
				this.OnChange(272, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(273)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rReportLayout", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string rReportLayout
		{
			get
			{
				return this._rReportLayout;
			}
			set
			{
				if (string.Equals(this._rReportLayout, value, StringComparison.InvariantCulture))
					return;
				this._rReportLayout = value;
				this.OnChange(273, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(274)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rDataSpec", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string rDataSpec
		{
			get
			{
				return this._rDataSpec;
			}
			set
			{
				if (string.Equals(this._rDataSpec, value, StringComparison.InvariantCulture))
					return;
				this._rDataSpec = value;
				this.OnChange(274, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(275)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rBaseTable", DbType="NVarChar(50)")]
		public string rBaseTable
		{
			get
			{
				return this._rBaseTable;
			}
			set
			{
				if (string.Equals(this._rBaseTable, value, StringComparison.InvariantCulture))
					return;
				this._rBaseTable = value;
				this.OnChange(275, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(276)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rXsltHtml", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string rXsltHtml
		{
			get
			{
				return this._rXsltHtml;
			}
			set
			{
				if (string.Equals(this._rXsltHtml, value, StringComparison.InvariantCulture))
					return;
				this._rXsltHtml = value;
				this.OnChange(276, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(277)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rXsltExcel", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string rXsltExcel
		{
			get
			{
				return this._rXsltExcel;
			}
			set
			{
				if (string.Equals(this._rXsltExcel, value, StringComparison.InvariantCulture))
					return;
				this._rXsltExcel = value;
				this.OnChange(277, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(278)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rMinimumSelectedAppraisalCount", DbType="Int NOT NULL")]
		public int rMinimumSelectedAppraisalCount
		{
			get
			{
				return this._rMinimumSelectedAppraisalCount;
			}
			set
			{
				if (object.Equals(this._rMinimumSelectedAppraisalCount, value))
					return;
				this._rMinimumSelectedAppraisalCount = value;
				this.OnChange(278, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(279)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rMaximumSelectedAppraisalCount", DbType="Int NOT NULL")]
		public int rMaximumSelectedAppraisalCount
		{
			get
			{
				return this._rMaximumSelectedAppraisalCount;
			}
			set
			{
				if (object.Equals(this._rMaximumSelectedAppraisalCount, value))
					return;
				this._rMaximumSelectedAppraisalCount = value;
				this.OnChange(279, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(280)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rReadOnly", DbType="Bit NOT NULL")]
		public bool rReadOnly
		{
			get
			{
				return this._rReadOnly;
			}
			set
			{
				if (object.Equals(this._rReadOnly, value))
					return;
				this._rReadOnly = value;
				this.OnChange(280, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(281)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rType", DbType="TinyInt NOT NULL")]
		public byte rType
		{
			get
			{
				return this._rType;
			}
			set
			{
				if (object.Equals(this._rType, value))
					return;
				this._rType = value;
				this.OnChange(281, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(282)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rTagName", DbType="NVarChar(50)")]
		public string rTagName
		{
			get
			{
				return this._rTagName;
			}
			set
			{
				if (string.Equals(this._rTagName, value, StringComparison.InvariantCulture))
					return;
				this._rTagName = value;
				this.OnChange(282, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(283)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rSqlQuery", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string rSqlQuery
		{
			get
			{
				return this._rSqlQuery;
			}
			set
			{
				if (string.Equals(this._rSqlQuery, value, StringComparison.InvariantCulture))
					return;
				this._rSqlQuery = value;
				this.OnChange(283, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(512)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rDescription", DbType="NVarChar(MAX)")]
		public string rDescription
		{
			get
			{
				return this._rDescription;
			}
			set
			{
				if (string.Equals(this._rDescription, value, StringComparison.InvariantCulture))
					return;
				this._rDescription = value;
				this.OnChange(512, value);
			}
		}

	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LocalAuthorities")]
	public partial class LocalAuthority : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ILocalAuthority
	{
		private int _Identity_;
		private System.Guid _laID;
		private short _laStartYear;
		private System.Nullable<short> _laEndYear;
		private string _laName;
		private short _laCode;
		private string _laRegion;
		private string _laCounty;
		private string _laTCI;
		private System.Nullable<double> _laESPSM;
		private double _laEarnings;
		private string _laInvRegion;
		private System.Nullable<double> _laEnhancement;
		private bool _laDisplay;

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.LocalAuthorities \r\nwhere\tlaID = {0}", LandscapeDBDataContext.ToSql(this.laID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.LocalAuthorities".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}", procName, LandscapeDBDataContext.ToSql(this.laID), LandscapeDBDataContext.ToSql(this.laStartYear), LandscapeDBDataContext.ToSql(this.laEndYear), LandscapeDBDataContext.ToSql(this.laName), LandscapeDBDataContext.ToSql(this.laCode), LandscapeDBDataContext.ToSql(this.laRegion), LandscapeDBDataContext.ToSql(this.laCounty), LandscapeDBDataContext.ToSql(this.laTCI), LandscapeDBDataContext.ToSql(this.laESPSM), LandscapeDBDataContext.ToSql(this.laEarnings), LandscapeDBDataContext.ToSql(this.laInvRegion), LandscapeDBDataContext.ToSql(this.laEnhancement), LandscapeDBDataContext.ToSql(this.laDisplay));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			output.AppendFormat("\r\nUpdate\tdbo.LocalAuthorities\r\n\tset\t\tlaStartYear = {0}, laEndYear = {1}, laName = {2}, laCode = {3}, laRegion = {4}, laCounty = {5}, laTCI = {6}, laESPSM = {7}, laEarnings = {8}, laInvRegion = {9}, laEnhancement = {10}, laDisplay = {11}\r\n\twhere\tlaID = {12}", LandscapeDBDataContext.ToSql(this.laStartYear), LandscapeDBDataContext.ToSql(this.laEndYear), LandscapeDBDataContext.ToSql(this.laName), LandscapeDBDataContext.ToSql(this.laCode), LandscapeDBDataContext.ToSql(this.laRegion), LandscapeDBDataContext.ToSql(this.laCounty), LandscapeDBDataContext.ToSql(this.laTCI), LandscapeDBDataContext.ToSql(this.laESPSM), LandscapeDBDataContext.ToSql(this.laEarnings), LandscapeDBDataContext.ToSql(this.laInvRegion), LandscapeDBDataContext.ToSql(this.laEnhancement), LandscapeDBDataContext.ToSql(this.laDisplay), LandscapeDBDataContext.ToSql(this.laID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			LocalAuthority source = (LocalAuthority)other;
			this.laStartYear = source.laStartYear;
			this.laEndYear = source.laEndYear;
			this.laName = source.laName;
			this.laCode = source.laCode;
			this.laRegion = source.laRegion;
			this.laCounty = source.laCounty;
			this.laTCI = source.laTCI;
			this.laESPSM = source.laESPSM;
			this.laEarnings = source.laEarnings;
			this.laInvRegion = source.laInvRegion;
			this.laEnhancement = source.laEnhancement;
			this.laDisplay = source.laDisplay;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public LocalAuthority() : 
				this(true)
		{
		}

		public LocalAuthority(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(199)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (object.Equals(this._Identity_, value))
					return;
				this._Identity_ = value;
				this.OnChange(199, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(200)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid laID
		{
			get
			{
				return this._laID;
			}
			set
			{
				if (object.Equals(this._laID, value))
					return;
				this._laID = value;
				this.OnChange(200, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(201)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laStartYear", DbType="SmallInt NOT NULL")]
		public short laStartYear
		{
			get
			{
				return this._laStartYear;
			}
			set
			{
				if (object.Equals(this._laStartYear, value))
					return;
				this._laStartYear = value;
				this.OnChange(201, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(202)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laEndYear", DbType="SmallInt")]
		public System.Nullable<short> laEndYear
		{
			get
			{
				return this._laEndYear;
			}
			set
			{
				if (object.Equals(this._laEndYear, value))
					return;
				this._laEndYear = value;
				this.OnChange(202, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(203)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string laName
		{
			get
			{
				return this._laName;
			}
			set
			{
				if (string.Equals(this._laName, value, StringComparison.InvariantCulture))
					return;
				this._laName = value;
				this.OnChange(203, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(204)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laCode", DbType="SmallInt NOT NULL")]
		public short laCode
		{
			get
			{
				return this._laCode;
			}
			set
			{
				if (object.Equals(this._laCode, value))
					return;
				this._laCode = value;
				this.OnChange(204, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(205)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laRegion", DbType="NVarChar(50)")]
		public string laRegion
		{
			get
			{
				return this._laRegion;
			}
			set
			{
				if (string.Equals(this._laRegion, value, StringComparison.InvariantCulture))
					return;
				this._laRegion = value;
				this.OnChange(205, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(206)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laCounty", DbType="NVarChar(50)")]
		public string laCounty
		{
			get
			{
				return this._laCounty;
			}
			set
			{
				if (string.Equals(this._laCounty, value, StringComparison.InvariantCulture))
					return;
				this._laCounty = value;
				this.OnChange(206, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(207)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laTCI", DbType="NVarChar(50)")]
		public string laTCI
		{
			get
			{
				return this._laTCI;
			}
			set
			{
				if (string.Equals(this._laTCI, value, StringComparison.InvariantCulture))
					return;
				this._laTCI = value;
				this.OnChange(207, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(208)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laESPSM", DbType="Float")]
		public System.Nullable<double> laESPSM
		{
			get
			{
				return this._laESPSM;
			}
			set
			{
				if (object.Equals(this._laESPSM, value))
					return;
				this._laESPSM = value;
				this.OnChange(208, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(209)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laEarnings", DbType="Float NOT NULL")]
		public double laEarnings
		{
			get
			{
				return this._laEarnings;
			}
			set
			{
				if (object.Equals(this._laEarnings, value))
					return;
				this._laEarnings = value;
				this.OnChange(209, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(210)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laInvRegion", DbType="NVarChar(50)")]
		public string laInvRegion
		{
			get
			{
				return this._laInvRegion;
			}
			set
			{
				if (string.Equals(this._laInvRegion, value, StringComparison.InvariantCulture))
					return;
				this._laInvRegion = value;
				this.OnChange(210, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(211)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laEnhancement", DbType="Float")]
		public System.Nullable<double> laEnhancement
		{
			get
			{
				return this._laEnhancement;
			}
			set
			{
				if (object.Equals(this._laEnhancement, value))
					return;
				this._laEnhancement = value;
				this.OnChange(211, value);
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(212)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laDisplay", DbType="Bit NOT NULL")]
		public bool laDisplay
		{
			get
			{
				return this._laDisplay;
			}
			set
			{
				if (object.Equals(this._laDisplay, value))
					return;
				this._laDisplay = value;
				this.OnChange(212, value);
			}
		}

	}
}
