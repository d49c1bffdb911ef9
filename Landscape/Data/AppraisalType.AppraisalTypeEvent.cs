/*
 * Maps rows of dbo.AppraisalTypeEvents, each linking an appraisal type Guid to a key event Guid
 * with a short order value, as a LINQ to SQL entity. Column setters report each real change
 * through OnChange with that column's PropID number. The two association properties load their
 * parent from LandscapeDBDataContext.Default the first time they are read. The Script methods
 * append SQL text for a delete, an upsert or an update to a caller's StringBuilder; insert and
 * update first let OverrideScriptInsert or OverrideScriptUpdate take over. DeleteOnSubmit queues
 * matching SecurityLogs rows before the row itself.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using Landscape.Helper;
using System.Data.SqlClient;

namespace Landscape.Data
{
	[Table(Name = "dbo.AppraisalTypeEvents")]
	public class AppraisalTypeEvent : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		
		/// <summary>
		/// Identity value set by the database; AutoSync.OnInsert copies it back after insert, so a
		/// new row holds 0 until then.
		/// </summary>
		private int _atePrimaryKey_;
		
		/// <summary>
		/// Foreign key to AppraisalType.atID; its setter refuses changes once _AppraisalType holds
		/// an entity.
		/// </summary>
		private System.Guid _ateType;
		
		private System.Guid _ateEvent;
		
		private short _ateOrder;

        private EntityRef<AppraisalType> _AppraisalType;

        private EntityRef<KeyEvent> _KeyEvent;
		
		/// <summary>
		/// Set this property so that LINQ to SQL can subscribe to the updated event in the partial OnCreated method
		/// </summary>
		public static bool Cacheable = false;
		/// <summary>
		/// Set this property so that LINQ to SQL will refetch the data from the database after a submit changes on a changed row
		/// </summary>
		public static bool KeepInSync;

        public void ScriptDelete(StringBuilder output)
        {
            // Targets the row by identity key alone, so it is only meaningful once the key has
            // been assigned by an insert.
            output.AppendFormat("\r\nDelete\t{0} \r\nwhere\tatePrimaryKey_ = {1}",
                             "dbo.AppraisalTypeEvents",
                             LandscapeDBDataContext.ToSql(atePrimaryKey_));
        }
        
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
            {
                return;
            }
			
			var name = "dbo.AppraisalTypeEvents";
			// Substring(4) drops the "dbo." prefix, giving the procedure name
			// Upsert_AppraisalTypeEvents; the call passes type, event and order but not the
			// identity key.
			name = name.Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", name
	 			, LandscapeDBDataContext.ToSql(ateType)
	 			, LandscapeDBDataContext.ToSql(ateEvent)
	 			, LandscapeDBDataContext.ToSql(ateOrder)
			);		
        }
        
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
            {
                return;
            }
			
			output.AppendFormat("\r\nUpdate\t{0}", "dbo.AppraisalTypeEvents");
			output.AppendFormat("\r\n\tset\t\tateType = {0}, ateEvent = {1}, ateOrder = {2}", 
				LandscapeDBDataContext.ToSql(ateType), 
				LandscapeDBDataContext.ToSql(ateEvent), 
				LandscapeDBDataContext.ToSql(ateOrder));
			output.AppendFormat("\r\n\twhere\tatePrimaryKey_ = {0}", LandscapeDBDataContext.ToSql(atePrimaryKey_));
        }

        /// <summary>
        /// Registers the entity with the shared default context; the parameterless constructor
        /// always calls this, while passing false skips it.
        /// </summary>
        void OnCreated()
        {
        	LandscapeDBDataContext.Default.Subscribe(this);
        }
        

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
            // Dependent SecurityLogs rows are queued first so they go out in the same submit as
            // this row.
            DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

        public override void Update(LightBindingDataSource other)
        {
            // The cast throws InvalidCastException for any other LightBindingDataSource type; only
            // the three data columns are copied, leaving the key and loaded associations
            // untouched.
            AppraisalTypeEvent item = (AppraisalTypeEvent)other;
            ateType = item.ateType;
            ateEvent = item.ateEvent;
            ateOrder = item.ateOrder;
        }

		public AppraisalTypeEvent()
			: this(true)
		{
		}
		
		public AppraisalTypeEvent(bool subscribeToChanges)
		{
            _AppraisalType = default(EntityRef<AppraisalType>);
            _KeyEvent = default(EntityRef<KeyEvent>);
			if (subscribeToChanges)
			{
				OnCreated();
			}
		}

        /// <summary>
        /// Sets all associated many-to-one references to default(EntityRef)
        /// Helps the garbage collector
        /// </summary>
        public override void Dispose()
        {
            _AppraisalType = default(EntityRef<AppraisalType>);
            _KeyEvent = default(EntityRef<KeyEvent>);
            base.Dispose();
        }
		
		[PropID(38)]
		[Column(Storage="_atePrimaryKey_", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int atePrimaryKey_
		{
			get
			{
				return this._atePrimaryKey_;
			}
			set
			{
				if ((this._atePrimaryKey_ != value))
				{
					this._atePrimaryKey_ = value;
					// The number passed to OnChange matches the PropID attribute on this property;
					// keep the two aligned when adding columns.
					OnChange(38, value);
				}
			}
		}
		
		[PropID(39)]
		[Column(Storage="_ateType", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ateType
		{
			get
			{
				return this._ateType;
			}
			set
			{
                if (this._ateType != value)
				{
					// Once the parent is loaded or assigned, the key may only change through the
					// AppraisalType property, whose setter clears the reference before writing the
					// key.
					if (this._AppraisalType.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._ateType = value;
					OnChange(39, value);
				}
			}
		}
		
		[PropID(40)]
		[Column(Storage="_ateEvent", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ateEvent
		{
			get
			{
				return this._ateEvent;
			}
			set
			{
                if (this._ateEvent != value)
				{
					if (this._KeyEvent.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._ateEvent = value;
					OnChange(40, value);
				}
			}
		}
		
		[PropID(41)]
		[Column(Storage="_ateOrder", DbType="SmallInt NOT NULL", CanBeNull=false)]
		public short ateOrder
		{
			get
			{
				return this._ateOrder;
			}
			set
			{
				if ((this._ateOrder != value))
				{
					this._ateOrder = value;
					OnChange(41, value);
				}
			}
		}
		
		[Association(Name="AppraisalType_AppraisalTypeEvent", Storage="_AppraisalType", ThisKey="ateType", OtherKey="atID", IsForeignKey=true)]
        [XmlIgnore]
		public AppraisalType AppraisalType
		{
			get
			{
                try
                {
                    if (!this._AppraisalType.HasLoadedOrAssignedValue)
                    {
                        // Lazy load through the shared default context rather than whichever
                        // context this entity belongs to.
                        this._AppraisalType.Entity = LandscapeDBDataContext.Default.AppraisalTypes[this.ateType].First();
                    }
                    return this._AppraisalType.Entity;
                }
                catch (SqlException error)
                {
                    // SQL Server error 4060 means the requested database could not be opened; the
                    // connection is flagged down, the error is logged and null is returned instead
                    // of throwing.
                    if (error.Number == 4060)
                    {
                        Connection.ConnectionIsDown = true;
                    }
                    error.WriteToLog();
                    return null;
                }
			}
			set
			{
                var previousValue = this._AppraisalType.Entity;
				// The block also runs for an unchanged value when nothing is loaded yet, so a
				// first assignment always writes the key.
				if (((previousValue != value) 
							|| (this._AppraisalType.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AppraisalType.Entity = null;
					}
                    // Resetting the reference clears HasLoadedOrAssignedValue, which lets the
                    // ateType setter below run without throwing
                    // ForeignKeyReferenceAlreadyHasValueException.
                    _AppraisalType = default(System.Data.Linq.EntityRef<AppraisalType>);
					if ((value != null))
					{
						this.ateType = value.atID;
					}
                    else
                    {
                        // A null parent leaves the key as Guid.Empty, since the column is NOT
                        // NULL.
                        this.ateType = default(System.Guid);
                    }
					this._AppraisalType.Entity = value;
				}
			}
		}
		
		[Association(Name="KeyEvent_AppraisalTypeEvent", Storage="_KeyEvent", ThisKey="ateEvent", OtherKey="keID", IsForeignKey=true)]
        [XmlIgnore]
		public KeyEvent KeyEvent
		{
			get
			{
                try
                {
                    if (!this._KeyEvent.HasLoadedOrAssignedValue)
                    {
                        // Same lazy load as AppraisalType, keyed by ateEvent against KeyEvents.
                        this._KeyEvent.Entity = LandscapeDBDataContext.Default.KeyEvents[this.ateEvent].First();
                    }
                    return this._KeyEvent.Entity;
                }
                catch (SqlException error)
                {
                    // Error 4060 handling mirrors the AppraisalType getter: flag the connection
                    // down, log, return null.
                    if (error.Number == 4060)
                    {
                        Connection.ConnectionIsDown = true;
                    }
                    error.WriteToLog();
                    return null;
                }
			}
			set
			{
                var previousValue = this._KeyEvent.Entity;
				if (((previousValue != value) 
							|| (this._KeyEvent.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._KeyEvent.Entity = null;
					}
                    // Clearing the reference first keeps the ateEvent setter from throwing because
                    // a KeyEvent is already loaded.
                    _KeyEvent = default(System.Data.Linq.EntityRef<KeyEvent>);
					if ((value != null))
					{
						this.ateEvent = value.keID;
					}
                    else
                    {
                        // A null KeyEvent leaves ateEvent as Guid.Empty.
                        this.ateEvent = default(System.Guid);
                    }
					this._KeyEvent.Entity = value;
				}
			}
		}

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            // Matches logs by the pair of type and event Guids, not by the identity key; for
            // example a log with DataID equal to ateType and Data2ID equal to ateEvent is removed,
            // while one matching only ateType stays.
            foreach (var item in db.SecurityLogs.Filter(s => s.DataID == ateType && s.Data2ID == ateEvent))
            {
                item.DeleteOnSubmit(db);
            }
        }
	}
}
