/*
 * Maps one row of dbo.AccountCodeCategories to a bindable object through LINQ to SQL attributes,
 * with Name, IsIncome and IsCashItem wrappers over the mapped acc-prefixed properties. Every
 * mapped setter compares the new value first and passes its PropID and value to OnChange only on a
 * real change. Create builds and queues a new row, DeleteOnSubmit queues the dependent account
 * codes and security logs before the row itself, and the Script methods write T-SQL text for the
 * same columns. Construction through the parameterless constructor also subscribes the instance to
 * LandscapeDBDataContext.Default.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Text;

using Landscape.Helper;
using System.Data.Linq.Mapping;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.AccountCodeCategories")]
    public class AccountCodeCategory : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        private int _Identity_;

        private System.Guid _accID;

        private string _accName;

        private bool _accIsIncome;

        private bool _accIsCashItem;

        /// <summary>
        /// Forwards to accName, so edits made through this wrapper still pass through its change
        /// check and OnChange call.
        /// </summary>
        public string Name
        {
            get { return accName; }
            set { accName = value; }
        }

        public bool IsIncome
        {
            get { return accIsIncome;  }
            set { accIsIncome = value; }
        }

        public bool IsCashItem
        {
            get { return accIsCashItem;  }
            set { accIsCashItem = value; }
        }
        /// <summary>
        /// Queues deletion of each account code whose acCategoryID matches this category and each
        /// security log whose DataID is this key; it only queues and submits nothing itself.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (var item in db.AccountCodes.Filter(a => a.acCategoryID == accID))
            {
                item.DeleteOnSubmit(db);
            }

            foreach (var item in db.SecurityLogs.Filter(s => s.DataID == accID))
            {
                item.DeleteOnSubmit(db);
            }
        }
        public override string ToString()
        {
            return accName;
        }

        /// <summary>
        /// The object initializer runs the parameterless constructor, so the result is subscribed
        /// to LandscapeDBDataContext.Default even when a different context is passed in; the fresh
        /// Guid becomes the key, and Identity_ stays 0 until the database generates it.
        /// </summary>
        public static AccountCodeCategory Create(string name, bool isCashItem, bool isIncome, LandscapeDBDataContext context)
        {
            var tmp = new AccountCodeCategory
            {
                accID = Guid.NewGuid(),
                accIsCashItem = isCashItem,
                accIsIncome = isIncome,
                accName = name
            };
            context.InsertOnSubmit(tmp);
            return tmp;
        }

        /// <summary>
        /// Queried through Connection.Context on each read and not cached in the object.
        /// </summary>
        public IEnumerable<AccountCode> AccountCodes
        {
            get
            {
                return Connection.Context.AccountCodes.Filter(ac => ac.acCategoryID == accID);
            }
        }

        #region Compare Database Override

        /// <summary>
        /// Unlike the insert and update scripts, this has no override hook and always appends the
        /// Delete statement keyed on accID.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.AccountCodeCategories 
where	accID = {0}", LandscapeDBDataContext.ToSql(accID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;
            const string table = "dbo.AccountCodeCategories";
            // Strips the schema prefix, so "dbo.AccountCodeCategories" becomes
            // "AccountCodeCategories" and the statement calls Upsert_AccountCodeCategories.
            var procedureName = table.Substring("dbo.".Length);
            // Arguments are positional: key, name, income flag, then cash flag. Identity_ is left
            // out because the database generates it.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}", procedureName
, LandscapeDBDataContext.ToSql(accID)
, LandscapeDBDataContext.ToSql(accName)
, LandscapeDBDataContext.ToSql(accIsIncome)
, LandscapeDBDataContext.ToSql(accIsCashItem)
);
        }

        public void ScriptUpdate(StringBuilder output)
        {
            // A true result from the override hook means it already wrote the script, so nothing
            // more is appended.
            if (OverrideScriptUpdate(output)) return;
            output.AppendFormat(@"
Update	dbo.AccountCodeCategories
	set		accName = {0}, accIsIncome = {1}, accIsCashItem = {2}
	where	accID = {3}"
, LandscapeDBDataContext.ToSql(accName)
, LandscapeDBDataContext.ToSql(accIsIncome)
, LandscapeDBDataContext.ToSql(accIsCashItem)
, LandscapeDBDataContext.ToSql(accID)
);
        }

        #endregion

        #region Partials

        private void OnCreated()
        {
            Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
        }

        public static bool Cacheable = true;
        public static bool KeepInSync = false;

        /// <summary>
        /// References are queued before the row itself, so the dependent rows go ahead of the
        /// category they point at.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Throws InvalidCastException when other is not an AccountCodeCategory. It copies only the
        /// non-key columns and goes through the setters, so OnChange fires only for values that
        /// differ.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var src = (AccountCodeCategory)other;
            accName = src.accName;
            accIsIncome = src.accIsIncome;
            accIsCashItem = src.accIsCashItem;
        }

        public AccountCodeCategory()
            : this(true)
        {
        }

        /// <summary>
        /// Passing false skips OnCreated, so the instance is never subscribed to
        /// LandscapeDBDataContext.Default.
        /// </summary>
        public AccountCodeCategory(bool subscribeToChanges)
        {
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// IsDbGenerated with AutoSync.Always tells LINQ to SQL to read this value back from the
        /// database after each insert and update.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        [PropIDAttribute(0)]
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
                    this.OnChange(0, value);
                }
            }
        }

        /// <summary>
        /// The Guid primary key; UpdateCheck.Never keeps it out of the optimistic concurrency
        /// check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_accID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        [PropIDAttribute(1)]
        public System.Guid accID
        {
            get
            {
                return this._accID;
            }
            set
            {
                if ((this._accID != value))
                {
                    this._accID = value;
                    this.OnChange(1, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_accName", DbType = "NVarChar(30)")]
        [PropIDAttribute(2)]
        public string accName
        {
            get
            {
                return this._accName;
            }
            set
            {
                if ((!this._accName.EqualsInvariant(value)))
                {
                    this._accName = value;
                    this.OnChange(2, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_accIsIncome", DbType = "Bit NOT NULL", CanBeNull = false)]
        [PropIDAttribute(3)]
        public bool accIsIncome
        {
            get
            {
                return this._accIsIncome;
            }
            set
            {
                if ((this._accIsIncome != value))
                {
                    this._accIsIncome = value;
                    this.OnChange(3, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_accIsCashItem", DbType = "Bit NOT NULL", CanBeNull = false)]
        [PropIDAttribute(4)]
        public bool accIsCashItem
        {
            get
            {
                return this._accIsCashItem;
            }
            set
            {
                if ((this._accIsCashItem != value))
                {
                    this._accIsCashItem = value;
                    this.OnChange(4, value);
                }
            }
        }
    }
}
