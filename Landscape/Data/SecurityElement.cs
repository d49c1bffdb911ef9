/*
 * Maps rows of dbo.SecurityElements to objects that form a tree, where seParentID holds the seID
 * of another row. Each column setter asks Converter.IsEquivalentTo whether the value really
 * changed, and only then stores it and calls OnChange with the number from the property's PropID
 * attribute. The default constructor subscribes the new instance to
 * LandscapeDBDataContext.Default. The hierarchy helpers query Connection.Context to walk up to
 * ancestors or to list children. The Script methods append delete, upsert or update SQL to a
 * caller's StringBuilder, and the insert and update ones do so only when the override hooks return
 * false.
 */
using Landscape.Data;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using Landscape.Helper.ThreadedCollections;
using Landscape.Helper.ThreadedCollections.old;
using System.Linq;
using System.Data.Linq;
using static SelleRia.International;
using System.Text;
using System.Xml.Serialization;
namespace Landscape.Data{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SecurityElements")]
	public class SecurityElement : LightBindingDataSource, IDeletable, IScriptUpdate
	{
				
		private int _Identity_;
		
		private System.Guid _seID;
		
		private string _seName;
		
		private System.Nullable<System.Guid> _seParentID;
		
		private string _seContextHelp;
		
		private string _seType;
		
		private byte _seReadOnly;
		
		private byte _seHidden;
		
		private EntityRef<SecurityElement> _SecurityElement1;

		/// <summary>
		/// Hierarchical name of the security element.
		/// </summary>
		public string HierarchicalName => getHierarchicalName(this, seName);

		/// <summary>
		/// Local/ translated name of the security element.
		/// </summary>
		public string LocalName => seName.LocalisedWithComment("Securable item");
		/// <summary>
		/// Prefixes the name of each ancestor in turn, joined by "-". For example, "Edit" under
		/// "Orders" under a root "Sales" gives "Sales-Orders-Edit". An element with no matching
		/// parent returns the name unchanged. Each level issues its own query.
		/// </summary>
		private string getHierarchicalName(SecurityElement sE, string name)
		{
			// seID is the primary key, so this normally yields at most one parent row.
			foreach (var securityElement in Connection.Context.SecurityElements.Filter(s=>s.seID==sE.seParentID)) {
				name = getHierarchicalName(securityElement, securityElement.seName) + "-" + name;
			}
			return name;
		}

		public override string ToString() => seName.LocalisedWithComment("Security Element Name");
		/// <summary>
		/// All security items that are children of this element.
		/// </summary>
		public IEnumerable<SecurityElement> SecurityElements => Connection.Context.SecurityElements.Filter(se => se.seParentID == seID);
		/// <summary>
		/// Delete references to this entity.
		/// </summary>
		/// <param name="db">The landscape database context.</param>
		public override void DeleteReferences(LandscapeDBDataContext db) {
			// Each child runs its own DeleteOnSubmit, which deletes its own children first, so the
			// whole subtree is queued.
			foreach (SecurityElement securityElement in db.SecurityElements.Filter(s=> s.seParentID == seID)) {
				securityElement.DeleteOnSubmit(db);
			} 
			// Security log rows are matched by DataID against this element's seID.
			foreach (SecurityLog securityLog in db.SecurityLogs.Filter(s=> s.DataID == seID)) {
				securityLog.DeleteOnSubmit(db);
			}
		}
		/// <summary>
		/// Script the delete of this element.
		/// </summary>
		public void ScriptDelete(StringBuilder output) {
			output.Append($"\r\nDelete\tdbo.SecurityElements \r\nwhere\tseID = {LandscapeDBDataContext.ToSql(seID)}");
		}
		/// <summary>
		/// Script the insert of this security element.
		/// </summary>
		public void ScriptInsert(StringBuilder output) {
			if (OverrideScriptInsert(output)) return;
			// Substring(4) strips the leading "dbo.", so the statement calls the procedure
			// Upsert_SecurityElements.
			var procName = "dbo.SecurityElements".Substring(4);
			// Arguments follow the column order seID, seName, seParentID, seContextHelp, seType,
			// seReadOnly, seHidden. The database-generated Identity_ is left out.
			output.Append($"\r\n\tExec Upsert_{procName} {LandscapeDBDataContext.ToSql(seID)}, {LandscapeDBDataContext.ToSql(seName)}, {LandscapeDBDataContext.ToSql(seParentID)}, {LandscapeDBDataContext.ToSql(seContextHelp)}, {LandscapeDBDataContext.ToSql(seType)}, {LandscapeDBDataContext.ToSql(seReadOnly)}, {LandscapeDBDataContext.ToSql(seHidden)}");
		}
		/// <summary>
		/// Script the update of this security element.
		/// </summary>
		public void ScriptUpdate(StringBuilder output) {
			if (OverrideScriptUpdate(output)) return;
			// Writes every mapped column except the key and Identity_, and targets the row by
			// seID.
			output.Append($"\r\nUpdate\tdbo.SecurityElements\r\n\tset\t\tseName = {LandscapeDBDataContext.ToSql(seName)}, seParentID = {LandscapeDBDataContext.ToSql(seParentID)}, seContextHelp = {LandscapeDBDataContext.ToSql(seContextHelp)}, seType = {LandscapeDBDataContext.ToSql(seType)}, seReadOnly = {LandscapeDBDataContext.ToSql(seReadOnly)}, seHidden = {LandscapeDBDataContext.ToSql(seHidden)}\r\n\twhere\tseID = {LandscapeDBDataContext.ToSql(seID)}");
		}
		
    public static bool Cacheable = true;
		public static bool KeepInSync = false;
		
    /// <summary>
    /// Runs only from the constructor, and only when subscribeToChanges is true.
    /// </summary>
    private void OnCreated() {
		LandscapeDBDataContext.Default.Subscribe(this);	
    }
		/// <summary>
		/// Delete this record and its references on submit.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context) {
			// Children and log rows are queued before this row, so they are pending deletion
			// alongside it.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		/// <summary>
		/// Copies every editable column but not seID or Identity_, so the row's identity is kept.
		/// The cast throws if other is a different entity type.
		/// </summary>
		public override void Update(LightBindingDataSource other) {
			var real = (SecurityElement)other;
			this.seName = real.seName;
			this.seParentID = real.seParentID;
			this.seContextHelp = real.seContextHelp;
			this.seType = real.seType;
			this.seReadOnly = real.seReadOnly;
			this.seHidden = real.seHidden;
		}
	/// <summary>
	/// A plain construction always subscribes to the default context.
	/// </summary>
	public SecurityElement() : this(true) {
	}
	
	/// <summary>
	/// Pass false to build an instance that is not subscribed, for example a scratch copy.
	/// </summary>
	public SecurityElement(bool subscribeToChanges) {
		this._SecurityElement1 = default(EntityRef<SecurityElement>);
		 if (subscribeToChanges) {
		OnCreated();
		 }	
	}
	
	public override void Dispose() {
		// Resets the parent reference so the disposed object drops the loaded parent entity.
		this._SecurityElement1 = default(EntityRef<SecurityElement>);
		base.Dispose();		
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
	[PropID(137)]
	public int Identity_ {
		get {
			return this._Identity_;
		}
		set {
			// OnChange fires only on a real change, so setting the same value raises nothing.
			if ((!Converter.IsEquivalentTo(this._Identity_, value))) {
				this._Identity_ = value;
				OnChange(137, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
	[PropID(138)]
	public System.Guid seID {
		get {
			return this._seID;
		}
		set {
			if ((!Converter.IsEquivalentTo((object)this._seID, (object)value))) {
				this._seID = value;
				OnChange(138, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seName", DbType="NVarChar(250) NOT NULL", CanBeNull=false)]
	[PropID(139)]
	public string seName {
		get {
			return this._seName;
		}
		set {
			// String columns are compared with InvariantCulture, so values that differ only in
			// letter case still count as a change.
			if ((!Converter.IsEquivalentTo(this._seName, value, StringComparison.InvariantCulture))) {
				this._seName = value;
				OnChange(139, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seParentID", DbType="UniqueIdentifier")]
	[PropID(140)]
	public System.Nullable<System.Guid> seParentID {
		get {
			return this._seParentID;
		}
		set {
			if ((!Converter.IsEquivalentTo((object)this._seParentID, (object)value))) {
				// Once the parent entity has been loaded or assigned, setting seParentID directly
				// throws. Change the parent through SecurityElement1, which resets the reference
				// first.
				if (this._SecurityElement1.HasLoadedOrAssignedValue) {
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				}
				this._seParentID = value;
				OnChange(140, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seContextHelp", DbType="NText", UpdateCheck=UpdateCheck.Never)]
	[PropID(141)]
	public string seContextHelp {
		get {
			return this._seContextHelp;
		}
		set {
			if ((!Converter.IsEquivalentTo(this._seContextHelp, value, StringComparison.InvariantCulture))) {
				this._seContextHelp = value;
				OnChange(141, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seType", DbType="NVarChar(100)")]
	[PropID(142)]
	public string seType {
		get {
			return this._seType;
		}
		set {
			if ((!Converter.IsEquivalentTo(this._seType, value, StringComparison.InvariantCulture))) {
				this._seType = value;
				OnChange(142, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seReadOnly", DbType="TinyInt NOT NULL", CanBeNull=false)]
	[PropID(143)]
	public byte seReadOnly {
		get {
			return this._seReadOnly;
		}
		set {
			if ((!Converter.IsEquivalentTo((object)this._seReadOnly, (object)value))) {
				this._seReadOnly = value;
				OnChange(143, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_seHidden", DbType="TinyInt NOT NULL", CanBeNull=false)]
	[PropID(144)]
	public byte seHidden {
		get {
			return this._seHidden;
		}
		set {
			if ((!Converter.IsEquivalentTo((object)this._seHidden, (object)value))) {
				this._seHidden = value;
				OnChange(144, value);
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SecurityElement_SecurityElement", Storage="_SecurityElement1", ThisKey="seParentID", OtherKey="seID", IsForeignKey=true), XmlIgnore()]
	public SecurityElement SecurityElement1 {
		get {
				try {
					if ((this._SecurityElement1.HasLoadedOrAssignedValue == false)) {
						// Loads the parent on first access from the default context by seParentID
						// and takes the first match. Later calls reuse the stored entity.
						this._SecurityElement1.Entity = LandscapeDBDataContext.Default.SecurityElements[seParentID].First();
					}
					return this._SecurityElement1.Entity;
				}
			catch (System.Data.SqlClient.SqlException ex) {
				// SQL error 4060 marks the connection as down. Every SqlException is logged, and
				// the getter returns null instead of throwing.
				if (ex.Number == 4060) Connection.ConnectionIsDown = true;
				Converter.WriteToLog(ex);
				return null;
			}
		}
		set {
			SecurityElement previousValue = this._SecurityElement1.Entity;
						// Runs the reassignment when the parent differs or has never been loaded,
						// so the first assignment always syncs seParentID.
						if (((previousValue != value) 
						|| (this._SecurityElement1.HasLoadedOrAssignedValue == false))) {
				if ((previousValue != null)) {
					this._SecurityElement1.Entity = null;
				}
				// A fresh EntityRef has HasLoadedOrAssignedValue false, which keeps the seParentID
				// setter below from throwing.
				this._SecurityElement1 = new EntityRef<SecurityElement>();
				if ((value != null)) {
					this.seParentID = value.seID;
				}
				else {
					// Assigning null clears the foreign key, which makes the element a root.
					this.seParentID = default(Nullable<System.Guid>);
				}
				// The entity is stored only after the key is set, so both stay consistent for
				// later reads.
				this._SecurityElement1.Entity = value;
			}
		}
	}

	}

}
