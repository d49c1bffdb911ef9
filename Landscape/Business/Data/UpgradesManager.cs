/*
 * Keeps the bindable list of upgrades for one data context, loaded at construction from every
 * stored upgrade with the highest uSqlFileNumber first. New rows are created, submitted at once
 * and then wrapped. Each wrapper holds a reference to this manager so that it can save and remove
 * itself.
 */
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;

namespace Landscape.Business.Data
{
	public class UpgradesManager : ThreadSafeCollection<Upgrade>
	{
		private LandscapeDBDataContext _Context;
		private FilterType _FilterType;

		public UpgradesManager(ILightBindingSource parent, LandscapeDBDataContext ctx) : base(parent)
		{
			Context = ctx;
			foreach (Landscape.Data.Upgrade upgrade in ctx.Upgrades.OrderByDescending(i => i.uSqlFileNumber))
				AddNew(upgrade);
		}

		[PropID((int) Props.Context)]
		public LandscapeDBDataContext Context
		{
			get => _Context;
			set
			{
				if (_Context == value) return;
				_Context = value;
				OnChange((int) Props.Context, value);
			}
		}

		[PropID((int) Props.FilterType)]
		public FilterType FilterType
		{
			get => _FilterType;
			set
			{
				if (_FilterType == value) return;
				_FilterType = value;
				OnChange((int) Props.FilterType, value);
			}
		}

		public Upgrade AddNew()
		{
			Landscape.Data.Upgrade n = Landscape.Data.Upgrade.Create(0, true, "", Context);
			// The submit happens before the wrapper exists, so the wrapper is only added once Save
			// has returned.
			Save();
			return AddNew(n);
		}

		public Upgrade AddNew(Landscape.Data.Upgrade data)
		{
			Upgrade n = new Upgrade(this, data);
			Add(n);
			return n;
		}

		/// <summary>
		/// Submits this manager's own Context, which Upgrade.DeleteTriggerChanged calls after
		/// queuing a delete.
		/// </summary>
		public void Save()
		{
			Connection.SubmitChanges(Context);
		}

		public enum Props
		{
			MySelf = 0,
			Context,
			FilterType
		}
	}
}
