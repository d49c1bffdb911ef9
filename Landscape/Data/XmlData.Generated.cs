/*
 * Maps dbo.XmlData, a table with one Xml column, to an object holding that column as an XElement.
 * It writes Delete, Exec Upsert_XmlData or Update statements for the row into a StringBuilder. The
 * data setter reports changes through OnChange with id 268, and Update copies data from another
 * XmlData through that setter.
 */
using Landscape.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Text;
using System.Xml.Linq;
using Landscape.Helper.ThreadedCollections.old;
using Landscape;


namespace Landscape.Data
{
	[Table(Name = "dbo.XmlData")]
	public partial class XmlData : LightBindingDataSource, IDeletable, 
		IScriptUpdate
	{
		#region internal fields


		private XElement _data;

		#endregion
		#region Script updates


		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat(@"
Delete	dbo.XmlData 
where	");
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (OverrideScriptInsert(output))
				return;
				
			// Substring(4) strips "dbo.", leaving XmlData for the Upsert_ procedure name.
			string insertProcedureNameEnding = "dbo.XmlData".Substring(4);
			output.AppendFormat(@"
	Exec Upsert_{0} {1}", 
				insertProcedureNameEnding, LandscapeDBDataContext.ToSql(data));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;
				
			output.AppendFormat(@"
Update	dbo.XmlData
	set		data = {0}
	where	", 
					LandscapeDBDataContext.ToSql(data));
		}
		#endregion

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}
		
		public override void Update(LightBindingDataSource other)
		{

			var source = (XmlData)other;
			data = source.data;

		}


		#region Constructors

		public XmlData() : this(true)
        {

		}

		public XmlData(bool subscribeToChanges)
            : base()
		{	


		}

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion Constructors

		/// <summary>
		/// UpdateCheck.Never keeps this Xml column out of LINQ to SQL's optimistic concurrency
		/// comparison.
		/// </summary>
		[PropID(268)]
		[Column(Storage="_data", DbType="Xml", UpdateCheck = UpdateCheck.Never)]
		public XElement data
		{
			get { return _data; }
			set
			{
				// XElement does not overload !=, so this compares references: a new element with
				// identical content still raises OnChange.
				if (_data != value)
				{
					_data = value;
					OnChange(268, value);
				}
			}
		}

	}
}
