/*
 * Maps one row of dbo.TCIMultipliers, which belongs to a MultiplierGroup through tmGroup. A row
 * holds a named multiplier value, a build category, an optional one-letter cost group, an optional
 * line number and an order. Two static switches translate between the stored cost-group letter and
 * a label such as "C2". Read-only properties build display text and a key from the row and its
 * group. The Group property lazily loads the group from LandscapeDBDataContext.Default and sets
 * tmGroup to match on assignment; after that, tmGroup can only change through Group. Setters pass
 * changed values to the base class by PropID, and the Script methods write T-SQL.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;
using System.Windows;
using System.Windows.Threading;
using System.Data.OleDb;
using System.Runtime.CompilerServices;

namespace Landscape.Data
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TCIMultipliers")]
	public class TCIMultiplier : LightBindingDataSource, ITCIMultiplier, IDeletable, IScriptUpdate
	{
        /// <summary>
        /// Uses only the first character, so "JX" maps like 'J'. An empty string throws
        /// IndexOutOfRangeException, and null throws NullReferenceException.
        /// </summary>
        public static string GetCostGroupFromLetter(string strLetter)
        {
            return GetCostGroupFromLetter(strLetter[0]);
        }

        /// <summary>
        /// Letters come in three runs of six. A to F give A1 to F1, H to M give A2 to F2, and N to
        /// S give A3 to F3; for example, 'J' is the third letter of the second run and gives "C2".
        /// G, T to Z, lowercase letters and a null letter all give "All".
        /// </summary>
        public static string GetCostGroupFromLetter(char? letter)
        {
            if (!letter.HasValue)
                return "All";

            switch (letter.Value)
            {
                case 'A': return "A1";
                case 'B': return "B1";
                case 'C': return "C1";
                case 'D': return "D1";
                case 'E': return "E1";
                case 'F': return "F1";
                case 'H': return "A2";
                case 'I': return "B2";
                case 'J': return "C2";
                case 'K': return "D2";
                case 'L': return "E2";
                case 'M': return "F2";
                case 'N': return "A3";
                case 'O': return "B3";
                case 'P': return "C3";
                case 'Q': return "D3";
                case 'R': return "E3";
                case 'S': return "F3";
                default: return "All";
            }
        }

        /// <summary>
        /// Reverses GetCostGroupFromLetter, so "C2" gives 'J'. A bare letter A to F is read as its
        /// run-1 label, so "A" and "A1" both give 'A'. Any other text, including "All" and null,
        /// gives 'Z', which GetCostGroupFromLetter maps back to "All".
        /// </summary>
        public static char GetLetterFromCostGroup(string costGroup)
        {
            switch (costGroup)
            {
                case "A": return 'A';
                case "B": return 'B';
                case "C": return 'C';
                case "D": return 'D';
                case "E": return 'E';
                case "F": return 'F';

                case "A1": return 'A';
                case "B1": return 'B';
                case "C1": return 'C';
                case "D1": return 'D';
                case "E1": return 'E';
                case "F1": return 'F';

                case "A2": return 'H';
                case "B2": return 'I';
                case "C2": return 'J';
                case "D2": return 'K';
                case "E2": return 'L';
                case "F2": return 'M';

                case "A3": return 'N';
                case "B3": return 'O';
                case "C3": return 'P';
                case "D3": return 'Q';
                case "E3": return 'R';
                case "F3": return 'S';
                default: return 'Z';
            }
        }
        /// <summary>
        /// A null tmCostGroup goes to the nullable overload and gives "All".
        /// </summary>
        public string CostGroupString { get { return GetCostGroupFromLetter(tmCostGroup); } }

        /// <summary>The name of the group the multiplier is in.</summary>
        public string mtMultiplierGroup { get { return Group?.mgName; } }

        /// <summary>
        /// Without a group, the key is the formatted name alone. With a group, it is the group's
        /// key, an underscore, then the formatted name.
        /// </summary>
        public string Key
        {
            get
            {
                // The first read of Group may query the database. It returns null after a
                // SqlException, which also lands in this branch.
                if (Group == null)
                    return tmName.MakeName();
                return Group.Key + "_" + tmName.MakeName();
            }
        }

        public string FeatureName { get { return string.Format("{0:000}: {1}", tmLineNumber, tmName); } }
		public void ScriptDelete(StringBuilder output)
		{
			// Rows are matched by the Guid key tmID.
			output.AppendFormat("\r\nDelete\tdbo.TCIMultipliers \r\nwhere\ttmID = {0}", LandscapeDBDataContext.ToSql(this.tmID));
		}

        public void ScriptInsert(StringBuilder output)
        {
            // When the base hook returns true, the default upsert call below is skipped.
            if (OverrideScriptInsert(output)) return;

            // Substring(4) strips "dbo.", so the call is Exec Upsert_TCIMultipliers. The eight
            // column values follow in the listed order, with the key first.
            string tableName = "dbo.TCIMultipliers".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", tableName, LandscapeDBDataContext.ToSql(this.tmID), LandscapeDBDataContext.ToSql(this.tmGroup), LandscapeDBDataContext.ToSql(this.tmName), LandscapeDBDataContext.ToSql(this.tmBuildCategory), LandscapeDBDataContext.ToSql(this.tmCostGroup), LandscapeDBDataContext.ToSql(this.tmMultiplier), LandscapeDBDataContext.ToSql(this.tmLineNumber), LandscapeDBDataContext.ToSql(this.tmOrder));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // Every non-key column is rewritten; tmID appears only in the where clause, so the key
            // never changes.
            output.AppendFormat("\r\nUpdate\tdbo.TCIMultipliers\r\n\tset\t\ttmGroup = {0}, tmName = {1}, tmBuildCategory = {2}, tmCostGroup = {3}, tmMultiplier = {4}, tmLineNumber = {5}, tmOrder = {6}\r\n\twhere\ttmID = {7}", LandscapeDBDataContext.ToSql(this.tmGroup), LandscapeDBDataContext.ToSql(this.tmName), LandscapeDBDataContext.ToSql(this.tmBuildCategory), LandscapeDBDataContext.ToSql(this.tmCostGroup), LandscapeDBDataContext.ToSql(this.tmMultiplier), LandscapeDBDataContext.ToSql(this.tmLineNumber), LandscapeDBDataContext.ToSql(this.tmOrder), LandscapeDBDataContext.ToSql(this.tmID));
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
            // Throws InvalidCastException for any other type. tmID and Identity_ are not copied.
            var dataSource = (TCIMultiplier)other;
            // tmGroup is copied through its setter. It throws if this row's Group is already
            // loaded or assigned and the ids differ.
            this.tmGroup = dataSource.tmGroup;
            this.tmName = dataSource.tmName;
            this.tmBuildCategory = dataSource.tmBuildCategory;
            this.tmCostGroup = dataSource.tmCostGroup;
            this.tmMultiplier = dataSource.tmMultiplier;
            this.tmLineNumber = dataSource.tmLineNumber;
            this.tmOrder = dataSource.tmOrder;
        }



		private int _Identity_;
		
		private System.Guid _tmID;
		
		private System.Guid _tmGroup;
		
		private string _tmName;
		
		private string _tmBuildCategory;
		
		private System.Nullable<char> _tmCostGroup;
		
		private double _tmMultiplier;
		
		private System.Nullable<int> _tmLineNumber;
		
		private int _tmOrder;
		
		private EntityRef<MultiplierGroup> _Group;
		
		public TCIMultiplier() : 
				this(true)
		{
		}

        public TCIMultiplier(bool subscribeToChanges)
        {
            // The row starts with no loaded or assigned group, so tmGroup can be set freely until
            // Group is read or assigned.
            this._Group = default(EntityRef<MultiplierGroup>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            // Resetting the reference drops the cached MultiplierGroup entity before base cleanup
            // runs.
            this._Group = default(EntityRef<MultiplierGroup>);
            base.Dispose();
        }
		
		/// <summary>
		/// Not the key: the database generates this value, and it is read back after every insert
		/// and update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
        [PropID(485)]
        public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_.IsEquivalentTo(value) == false))
				{
					this._Identity_ = value;
					base.OnChange(485, value);
				}
			}
		}
		
		/// <summary>
		/// The primary key is a Guid supplied by code, not generated by the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(486)]
        public System.Guid tmID
        {
            get
            {
                return this._tmID;
            }
            set
            {
                if ((this._tmID.IsEquivalentTo(value) == false))
                {
                    this._tmID = value;
                    base.OnChange(486, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmGroup", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
        [PropID(487)]
        public System.Guid tmGroup
        {
            get
            {
                return this._tmGroup;
            }
            set
            {
                if ((this._tmGroup.IsEquivalentTo(value) == false))
                {
                    // After the Group reference is loaded or assigned, a direct id change would no
                    // longer match it, so this throws; assign Group instead.
                    if (this._Group.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._tmGroup = value;
                    base.OnChange(487, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmName", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
        [PropID(488)]
        public string tmName
        {
            get
            {
                return this._tmName;
            }
            set
            {
                // The name counts as changed only when the invariant-culture comparison says so.
                if ((this._tmName.IsEquivalentTo(value, StringComparison.InvariantCulture) == false))
                {
                    this._tmName = value;
                    base.OnChange(488, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmBuildCategory", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
        [PropID(489)]
        public string tmBuildCategory
        {
            get
            {
                return this._tmBuildCategory;
            }
            set
            {
                if ((this._tmBuildCategory.IsEquivalentTo(value, StringComparison.InvariantCulture) == false))
                {
                    this._tmBuildCategory = value;
                    base.OnChange(489, value);
                }
            }
        }
		
		/// <summary>
		/// Holds a single character or NULL. A null value means no cost group and displays as
		/// "All".
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmCostGroup", DbType="Char(1)  NULL")]
        [PropID(490)]
        public System.Nullable<char> tmCostGroup
        {
            get
            {
                return this._tmCostGroup;
            }
            set
            {
                // A change between null and a letter also counts as a difference and reaches
                // OnChange.
                if ((this._tmCostGroup.IsEquivalentTo(value) == false))
                {
                    this._tmCostGroup = value;
                    base.OnChange(490, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmMultiplier", DbType="Float", CanBeNull=false)]
        [PropID(491)]
        public double tmMultiplier
        {
            get
            {
                return this._tmMultiplier;
            }
            set
            {
                if ((this._tmMultiplier.IsEquivalentTo(value) == false))
                {
                    this._tmMultiplier = value;
                    base.OnChange(491, value);
                }
            }
        }
		
		/// <summary>
		/// The column is nullable; FeatureName prints a null line number as empty text.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmLineNumber", DbType="Int NULL")]
        [PropID(492)]
        public System.Nullable<int> tmLineNumber
        {
            get
            {
                return this._tmLineNumber;
            }
            set
            {
                if ((this._tmLineNumber.IsEquivalentTo(value) == false))
                {
                    this._tmLineNumber = value;
                    base.OnChange(492, value);
                }
            }
        }
		
		/// <summary>
		/// tmOrder is a plain int column, passed last in both the upsert and update scripts.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tmOrder", DbType="Int NOT NULL", CanBeNull=false)]
        [PropID(493)]
        public int tmOrder
        {
            get
            {
                return this._tmOrder;
            }
            set
            {
                if ((this._tmOrder.IsEquivalentTo(value) == false))
                {
                    this._tmOrder = value;
                    base.OnChange(493, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="TCIMultiplier_MultiplierGroup", Storage="_Group", ThisKey="tmGroup", OtherKey="mgID", IsForeignKey=true)]
        [XmlIgnore]
        public MultiplierGroup Group
        {
            get
            {
                try
                {
                    // A group that was loaded once, or assigned (even as null), is returned
                    // without another query.
                    if (this._Group.HasLoadedOrAssignedValue)
                    {
                        return this._Group.Entity;
                    }
                    // First throws InvalidOperationException when no group has this id. Only
                    // SqlException is caught, so that error reaches the caller.
                    this._Group.Entity = LandscapeDBDataContext.Default.MultiplierGroups[tmGroup].First();
                    return this._Group.Entity;
                }
                catch (System.Data.SqlClient.SqlException sqle)
                {
                    // Error number 4060 also sets Connection.ConnectionIsDown. Each SqlException
                    // is logged, and null is returned, which makes Key fall back to the name
                    // alone.
                    if (sqle.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    sqle.WriteToLog();
                    return null;
                }
            }
            set
            {
                MultiplierGroup previousValue = this._Group.Entity;
                // Runs when the group differs or when nothing was loaded yet.
                if (((previousValue != value)
                                || (this._Group.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Group.Entity = null;
                    }
                    // A fresh EntityRef clears HasLoadedOrAssignedValue, so the tmGroup assignment
                    // below passes its guard.
                    this._Group = new EntityRef<MultiplierGroup>();
                    if ((value != null))
                    {
                        tmGroup = value.mgID;
                    }
                    else
                    {
                        // Clearing the group sets tmGroup to Guid.Empty.
                        tmGroup = default(System.Guid);
                    }
                    // Set after tmGroup, so the reference and the id end up matching.
                    this._Group.Entity = value;
                }
            }
        }
	}
}
