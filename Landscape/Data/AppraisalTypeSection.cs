/*
 * Maps one row of dbo.AppraisalTypeSections, which pairs a type Guid with a section Guid and an
 * order. Each column setter stores a new value only when it differs from the old one, and then
 * passes it to the base class under that column's PropID number. The Script methods append T-SQL
 * text for delete, upsert and update to a caller's StringBuilder. DeleteOnSubmit queues dependents
 * before the row itself. Instances built with the parameterless constructor subscribe to
 * LandscapeDBDataContext.Default.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AppraisalTypeSections")]
	public class AppraisalTypeSection : LightBindingDataSource, IDeletable, IScriptUpdate
	{
        public static bool Cacheable = true;
        public static bool KeepInSync = false;

        public void ScriptDelete(StringBuilder output)
        {
            // Rows are matched by the identity key. That key keeps its default 0 until the
            // database assigns a value on insert (AutoSync.OnInsert).
            output.AppendFormat("\r\nDelete\tdbo.AppraisalTypeSections \r\nwhere\tatsPrimaryKey_ = {0}", LandscapeDBDataContext.ToSql(this.atsPrimaryKey_));
        }

        public void ScriptInsert(StringBuilder output)
        {
            // When the base hook returns true, the default upsert call is not appended.
            if (OverrideScriptInsert(output)) return;

            // Substring(4) drops the "dbo." prefix, so the call reads Exec
            // Upsert_AppraisalTypeSections. The identity key is not passed, because the database
            // generates it.
            string tableName = "dbo.AppraisalTypeSections".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", tableName, LandscapeDBDataContext.ToSql(this.atsTypeID), LandscapeDBDataContext.ToSql(this.atsSectionID), LandscapeDBDataContext.ToSql(this.atsOrder));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // Only the three data columns are set; the identity key appears only in the where
            // clause.
            output.AppendFormat("\r\nUpdate\tdbo.AppraisalTypeSections\r\n\tset\t\tatsTypeID = {0}, atsSectionID = {1}, atsOrder = {2}\r\n\twhere\tatsPrimaryKey_ = {3}", LandscapeDBDataContext.ToSql(this.atsTypeID), LandscapeDBDataContext.ToSql(this.atsSectionID), LandscapeDBDataContext.ToSql(this.atsOrder), LandscapeDBDataContext.ToSql(this.atsPrimaryKey_));
        }


        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // Dependents are queued through DeleteReferences before this row is queued.
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        public override void Update(LightBindingDataSource other)
        {
            // Throws InvalidCastException when other is not an AppraisalTypeSection. The primary
            // key is not copied, so this row keeps its own identity.
            var dataSource = (AppraisalTypeSection)other;
            this.atsTypeID = dataSource.atsTypeID;
            this.atsSectionID = dataSource.atsSectionID;
            this.atsOrder = dataSource.atsOrder;
        }



		private int _atsPrimaryKey_;
		
		private System.Guid _atsTypeID;
		
		private System.Guid _atsSectionID;
		
		private int _atsOrder;
		
		public AppraisalTypeSection() : 
				this(true)
		{
		}

        public AppraisalTypeSection(bool subscribeToChanges)
        {
            // Passing false skips the subscription to LandscapeDBDataContext.Default; the
            // parameterless constructor passes true.
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atsPrimaryKey_", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(42)]
        public int atsPrimaryKey_
		{
			get
			{
				return this._atsPrimaryKey_;
			}
			set
			{
				// An equal value returns without reaching OnChange, so setting the same key again
				// has no effect.
				if ((this._atsPrimaryKey_.IsEquivalentTo(value) == false))
				{
					this._atsPrimaryKey_ = value;
					// The number passed matches this property's PropID, 42.
					base.OnChange(42, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atsTypeID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
        [PropID(43)]
        public System.Guid atsTypeID
		{
			get
			{
				return this._atsTypeID;
			}
			set
			{
				// The Guid setters follow the same rule: OnChange is reached only when the value
				// differs.
				if ((this._atsTypeID.IsEquivalentTo(value) == false))
				{
					this._atsTypeID = value;
					base.OnChange(43, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atsSectionID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
        [PropID(44)]
        public System.Guid atsSectionID
		{
			get
			{
				return this._atsSectionID;
			}
			set
			{
				if ((this._atsSectionID.IsEquivalentTo(value) == false))
				{
					this._atsSectionID = value;
					base.OnChange(44, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atsOrder", DbType="Int NOT NULL", CanBeNull=false)]
        [PropID(45)]
        public int atsOrder
		{
			get
			{
				return this._atsOrder;
			}
			set
			{
				// For example, setting atsOrder from 3 to 3 does nothing, while setting it from 3
				// to 4 stores 4 and calls OnChange(45, 4).
				if ((this._atsOrder.IsEquivalentTo(value) == false))
				{
					this._atsOrder = value;
					base.OnChange(45, value);
				}
			}
		}
    }
}
