/*
 * Wraps one stored upgrade row for data binding, exposing whether a re-run control is shown and a
 * trigger that deletes the row. Deletion queues the row on Connection.Context, submits through the
 * owning manager and then removes this wrapper from the manager's collection.
 */
using System.Windows;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class Upgrade : LightBindingSource
	{
		private UpgradesManager _Manager;
		private Landscape.Data.Upgrade _Data;

		private bool _DeleteTrigger;

		private Visibility _ReRunVisibility;

		public Upgrade(UpgradesManager manager, Landscape.Data.Upgrade data)
		{
			Data = data;
			Manager = manager;
		}

		[PropID((int) Props.Manager)]
		public UpgradesManager Manager
		{
			get => _Manager;
			set
			{
				if (_Manager == value) return;
				_Manager = value;
				OnChange((int) Props.Manager, value);
			}
		}

		[PropID((int) Props.Data)]
		public Landscape.Data.Upgrade Data
		{
			get => _Data;
			set
			{
				if (_Data == value) return;
				_Data = value;
				OnChange((int) Props.Data, value);
			}
		}

		[PropID((int) Props.DeleteTrigger)]
		public bool DeleteTrigger
		{
			get => _DeleteTrigger;
			set
			{
				if (_DeleteTrigger == value) return;
				_DeleteTrigger = value;
				OnChange((int) Props.DeleteTrigger, value);
			}
		}

		[PropID((int) Props.ReRunVisibility)]
		public Visibility ReRunVisibility
		{
			get => _ReRunVisibility;
			set
			{
				if (_ReRunVisibility == value) return;
				_ReRunVisibility = value;
				OnChange((int) Props.ReRunVisibility, value);
			}
		}

		[DependsOn((int) Props.Data, 297)]
		public void UpdateVisibility()
		{
			// Visible when the upgrade succeeded and Collapsed otherwise; with no Data the
			// previous value is kept.
			if (Data != null) ReRunVisibility = Data.uSucceeded ? Visibility.Visible : Visibility.Collapsed;
		}

		[DependsOn((int) Props.DeleteTrigger)]
		public void DeleteTriggerChanged()
		{
			// Setting the trigger back to false does nothing. The wrapper leaves the collection
			// only after Save returns, so if the submit throws, it stays listed.
			if (DeleteTrigger)
			{
				Connection.Context.DeleteOnSubmit(Data);
				Manager.Save();
				Manager.Remove(this);
			}
		}

		public enum Props
		{
			Data = 0,
			Manager,
			DeleteTrigger,
			ReRunVisibility
		}
	}
}
