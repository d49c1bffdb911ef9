using System;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;
using Landscape.DB;
using Landscape.ORM;

namespace Landscape.Data
{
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
}
