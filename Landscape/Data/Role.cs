/*
 * Maps one row of dbo.Roles for LINQ to SQL, reports each column change through OnChange with its
 * PropID, writes insert, update and delete SQL scripts for the row, and answers read-only and
 * hidden queries for secured items. Those permission queries first check a per-role dictionary
 * built from Security rows on first use, then fall back to one Security lookup. Deleting a role
 * first queues the deletion of its Security and SecurityLog rows and removes or reassigns its
 * UserRole rows, then queues the role itself. The parameterless constructor subscribes the new
 * instance to the default data context.
 */
namespace Landscape.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Text;
	using System.Data.Linq.Mapping;
	using LandscapeHelper;
	using Landscape.Helper.ThreadedCollections.old;

	[Table(Name = "dbo.Roles")]
	public class Role : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		/// <summary>
		/// Built on first read from the Security rows whose sRoleID equals rID, then kept for the
		/// life of this instance, so Security rows changed later are not reflected here.
		/// </summary>
		public Dictionary<Guid, Access> AllSecurities
		{
			get
			{
				if (_allSecurities == null)
				{
					_allSecurities = BuildSecurities();
				}
				return _allSecurities;
			}
			private set
			{
				_allSecurities = value;
			}
		}
		/// <summary>
		/// The row gets a fresh Guid key and is only queued; nothing reaches the database until the
		/// context submits.
		/// </summary>
		public static Role Create(string name, LandscapeDBDataContext context)
		{
			var result = new Role { rID = Guid.NewGuid(), rName = name };
			context.InsertOnSubmit(result);
			return result;
		}
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			// Security rows are matched here on sWhoID, while BuildSecurities matches on sRoleID.
			foreach (var row in db.Securities.Filter(r => r.sWhoID == rID))
			{
				row.DeleteOnSubmit(db);
			}

			// set to restricted if no more UserRoles
			Role restricted = db.Roles.SingleEntity(r => r.rName == "Restricted");
			// If no role is named "Restricted", restrictedRID stays Guid.Empty and reassigned
			// links get that value.
			Guid restrictedRID = Guid.Empty;
			if (restricted != null)
				restrictedRID = restricted.rID;

			foreach (UserRole ur in db.UserRoles.Filter(u => u.urRoleID == rID))
			{
				try
				{
					// A user who still holds another role just loses this link, while a user whose
					// only role is this one keeps a UserRole row moved to Restricted. For example,
					// a user with roles A and B loses the A row when A is deleted, but a user with
					// only A gets urRoleID = restrictedRID.
					if (db.UserRoles.Any(urole => urole.urUserID == ur.urUserID && urole.urRoleID != ur.urRoleID))
						ur.DeleteOnSubmit(db);
					else
						ur.urRoleID = restrictedRID;
				}
				catch (Exception ex)
				{
					// If the check throws, the error is logged and the link is reassigned rather
					// than deleted, so the user keeps a row.
					DebugOnly.Break();
					Converter.WriteToLog(() => $"Error in {this.GetType()}: {ex}");
					ur.urRoleID = restrictedRID;
				}
			}

			foreach (SecurityLog sl in db.SecurityLogs.Filter(s => s.DataID == rID))
			{
				sl.DeleteOnSubmit(db);
			}
		}

		public IEnumerable<UserRole> UserRoles
		{
			get
			{
				// Looks the links up through the context's UserRoles indexer keyed by this role's
				// rID.
				return Connection.Context.UserRoles[rID].Items;
			}
		}

		public override string ToString()
		{
			return rName;
		}

		private Dictionary<Guid, Access> _allSecurities;
		private Dictionary<Guid, Access> BuildSecurities()
		{
			IQueryable<Security> ss = from s in Connection.Context.Securities
									  where
									  s.sRoleID == rID
									  select s;

			var result = new Dictionary<Guid, Access>();
			// When several rows share an sWhatID, the first one enumerated wins and the rest are
			// skipped, so Add never throws on a duplicate key.
			foreach (Security s in ss)
			{
				if (!result.ContainsKey(s.sWhatID))
				{
					result.Add(s.sWhatID, new Access(s.IsReadOnly, s.IsHidden));
				}
			}
			return result;
		}

		private static Role Create(string name, string comments, bool isDeletable)
		{
			var r = new Role
			{
				rName = name,
				rComments = comments,
				rID = Guid.NewGuid(),
				rIsDeletable = isDeletable
			};
			return r;
		}

		/// <summary>
		/// A cached Access with IsReadOnly set decides the answer. Otherwise a Security row for
		/// this item whose sWhoID is rID gives true when sReadOnly is 1. Any other case returns
		/// null, never false.
		/// </summary>
		public bool? IsReadOnly(Guid what)
		{
			Access access = null;
			if (AllSecurities.ContainsKey(what))
				access = AllSecurities[what];
			if (access != null && access.IsReadOnly.HasValue)
			{
				return access.IsReadOnly;
			}
			Security sec = Connection.Context.Securities.SingleEntity(s => s.sWhatID == what && s.sWhoID == this.rID);
			if (sec != null && sec.sReadOnly == 1)
			{
				return true;
			}
			return null;
		}

		/// <summary>
		/// Follows the same order as IsReadOnly: a cached IsHidden value first, then a Security row
		/// with sHidden equal to 1, and null in every other case.
		/// </summary>
		public bool? IsHidden(Guid what)
		{
			Access access = null;
			if (AllSecurities.ContainsKey(what))
				access = AllSecurities[what];
			if (access != null && access.IsHidden.HasValue)
			{
				return access.IsHidden;
			}
			Security sec = Connection.Context.Securities.SingleEntity(s => s.sWhatID == what && s.sWhoID == this.rID);
			if (sec != null && sec.sHidden == 1)
			{
				return true;
			}
			return null;
		}

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat(
@"
Delete	dbo.Roles 
where	rID = {0}", LandscapeDBDataContext.ToSql(rID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// When the override hook returns true, its output replaces the default Upsert call.
			if (OverrideScriptInsert(output))
				return;

			// Substring(4) drops the four characters "dbo.", so the call becomes Upsert_Roles,
			// with the arguments in column order starting with rID.
			string tablePart = ("dbo.Roles").Substring(4);
			output.AppendFormat(
@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}", tablePart,
		LandscapeDBDataContext.ToSql(rID),
		LandscapeDBDataContext.ToSql(rName),
		LandscapeDBDataContext.ToSql(rComments),
		LandscapeDBDataContext.ToSql(rIsDeletable),
		LandscapeDBDataContext.ToSql(rReadOnly),
		LandscapeDBDataContext.ToSql(rHidden),
		LandscapeDBDataContext.ToSql(rIsAdmin));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;

			output.AppendFormat(
@"
Update	dbo.Roles
	set		rName = {0}, rComments = {1}, rIsDeletable = {2}, rReadOnly = {3}, rHidden = {4}, rIsAdmin = {5}
	where	rID = {6}", LandscapeDBDataContext.ToSql(rName),
		LandscapeDBDataContext.ToSql(rComments),
		LandscapeDBDataContext.ToSql(rIsDeletable),
		LandscapeDBDataContext.ToSql(rReadOnly),
		LandscapeDBDataContext.ToSql(rHidden),
		LandscapeDBDataContext.ToSql(rIsAdmin),
		LandscapeDBDataContext.ToSql(rID));
		}

		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		/// <summary>
		/// References are queued before the role, so their deletions go out in the same submit as
		/// the role's.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		/// <summary>
		/// Copies every mapped column except rID and Identity_. The cast throws
		/// InvalidCastException when other is not a Role.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			var item = (Role)other;
			this.rName = item.rName;
			this.rComments = item.rComments;
			this.rIsDeletable = item.rIsDeletable;
			this.rReadOnly = item.rReadOnly;
			this.rHidden = item.rHidden;
			this.rIsAdmin = item.rIsAdmin;
		}

		public Role()
			: this(true)
		{ }
		/// <summary>
		/// Pass false for an instance that should not be subscribed to
		/// LandscapeDBDataContext.Default.
		/// </summary>
		public Role(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				OnCreated();
		}
		
		public override void Dispose()
		{
			base.Dispose();
		}


		/// <summary>
		/// The database generates this value, and AutoSync.Always refreshes it after each submit.
		/// Like every setter below, it calls OnChange with its PropID only when the value actually
		/// changes.
		/// </summary>
		[PropID(117)]
		[Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_ == value))
				{
					return;
				}
				_Identity_ = value;

				this.OnChange(117, value);
			}
		}

		[PropID(118)]
		[Column(Storage = "_rID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public System.Guid rID
		{
			get
			{
				return this._rID;
			}
			set
			{
				if ((this._rID != value))
				{
					_rID = value;

					this.OnChange(118, value);
				}
			}
		}

		[PropID(119)]
		[Column(Storage = "_rName", DbType = "NVarChar(30) NOT NULL", CanBeNull = false)]
		public string rName
		{
			get
			{
				return this._rName;
			}
			set
			{
				// Setting the current value again raises no OnChange(119).
				if (string.Equals(_rName, value, StringComparison.InvariantCulture))
				{
					return;
				}
				_rName = value;

				this.OnChange(119, value);
			}
		}

		[PropID(120)]
		[Column(Storage = "_rComments", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
		public string rComments
		{
			get
			{
				return this._rComments;
			}
			set
			{
				if (string.Equals(_rComments, value, StringComparison.InvariantCulture))
				{
					return;
				}
				_rComments = value;

				this.OnChange(120, value);
			}
		}

		[PropID(121)]
		[Column(Storage = "_rIsDeletable", DbType = "Bit")]
		public bool? rIsDeletable
		{
			get
			{
				return this._rIsDeletable;
			}
			set
			{
				if ((this._rIsDeletable != value))
				{
					_rIsDeletable = value;

					this.OnChange(121, value);
				}
			}
		}

		/// <summary>
		/// rReadOnly and rHidden are TinyInt flags stored as bytes, unlike the bit columns
		/// rIsDeletable and rIsAdmin.
		/// </summary>
		[PropID(122)]
		[Column(Storage = "_rReadOnly", DbType = "TinyInt NOT NULL", CanBeNull = false)]
		public byte rReadOnly
		{
			get
			{
				return this._rReadOnly;
			}
			set
			{
				if ((this._rReadOnly != value))
				{
					_rReadOnly = value;

					this.OnChange(122, value);
				}
			}
		}

		[PropID(123)]
		[Column(Storage = "_rHidden", DbType = "TinyInt NOT NULL", CanBeNull = false)]
		public byte rHidden
		{
			get
			{
				return this._rHidden;
			}
			set
			{
				if ((this._rHidden != value))
				{
					_rHidden = value;

					this.OnChange(123, value);
				}
			}
		}

		[PropID(124)]
		[Column(Storage = "_rIsAdmin", DbType = "Bit", CanBeNull = false)]
		public bool rIsAdmin
		{
			get
			{
				return this._rIsAdmin;
			}
			set
			{
				if ((this._rIsAdmin != value))
				{
					_rIsAdmin = value;

					this.OnChange(124, value);
				}
			}
		}

		private int _Identity_;

		private System.Guid _rID;

		private string _rName;

		private string _rComments;

		private Nullable<bool> _rIsDeletable;

		private byte _rReadOnly;

		private byte _rHidden;

		private bool _rIsAdmin;
	}
}
