/*
 * Keeps trace items grouped into collections by category, under one tracer collection. Each trace
 * collection and item stores its fields behind setters that raise a change notification only when
 * the value really changes. The notification carries an ID that matches the property's PropID and
 * its entry in Props. The extension methods let any object log its text and forward itself to the
 * tracer reached through LightBindingSource.Tracer.
 */
using System;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Helper
{
	public class Tracer : ThreadedCollections.old.ThreadSafeCollection<TraceCollection>
	{
		public Tracer(LandscapeHelper.ILightBindingSource parent, int myID) : base(parent, myID)
		{
		}

		/// <summary>
		/// Scans the collections in order while holding a lock on the tracer, and returns the first
		/// whose Category equals the key by ordinal string comparison. It returns null if nothing
		/// matches.
		/// </summary>
		public TraceCollection this[string category]
		{
			get
			{
				lock (this)
				{
					foreach (TraceCollection coll in this)
					{
						if (coll.Category == category)
							return coll;
					}
				}
				return null;
			}
		}

		public void WriteLine(object o, string category)
		{

		}

		/// <summary>
		/// An unknown category returns null from the indexer, so the call does nothing instead of
		/// throwing.
		/// </summary>
		public void ClearCategory(string category)
		{
			TraceCollection col = this[category];
			if (col != null)
				col.Clear();
		}

		public new enum Props { MySelf = 78788688 }
	}
	public class TraceCollection : ThreadedCollections.old.ThreadSafeCollection<TraceItem>
	{
		private string _Category;
		private bool _Delete;

		public TraceCollection(LandscapeHelper.ILightBindingSource parent, int myID) : base(parent, myID)
		{
		}

		[IsSerializable(true), PropID(78988789)]
		public string Category
		{
			get { return _Category; }
			set
			{
				// The equality check means setting the same value again raises no OnChange.
				if (_Category == value) return; _Category = value; OnChange(78988789, value);
			}
		}
		[IsSerializable(true), PropID(78988790)]
		public bool Delete
		{
			get { return _Delete; }
			set
			{
				if (_Delete == value) return; _Delete = value; OnChange(78988790, value);
			}
		}

		/// <summary>
		/// The attribute ties this method to the Delete property's ID. The method itself empties
		/// every item in the collection.
		/// </summary>
		[DependsOn(78988790)]
		public void DeleteChanged()
		{
			Clear();
		}
		public new enum Props { MySelf = 78988788, Category = 78988789, Delete = 78988790 }
	}
	public class TraceItem : LightBindingSource
	{
		private int _Counter;
		private DateTime _Timestamp;
		private string _Text;

		[IsSerializable(true), PropID(78788788)]
		public int Counter
		{
			get { return _Counter; }
			set
			{
				if (_Counter == value) return; _Counter = value; OnChange(78788788, value);
			}
		}
		[IsSerializable(true), PropID(78788789)]
		public DateTime Timestamp
		{
			get { return _Timestamp; }
			set
			{
				if (_Timestamp == value) return; _Timestamp = value; OnChange(78788789, value);
			}
		}
		[IsSerializable(true), PropID(78788790)]
		public string Text
		{
			get { return _Text; }
			set
			{
				if (_Text == value) return; _Text = value; OnChange(78788790, value);
			}
		}
		/// <summary>
		/// These values repeat the PropID numbers on the properties above, so the two must be
		/// edited together.
		/// </summary>
		public enum Props { Counter = 78788788, Timestamp = 78788789, Text = 78788790 }
	}

	public static class Converter
	{
		public static void WriteLine(this object o, string category)
		{
			// ToString is called inside the lambda, so the text is built only if WriteToLog
			// invokes it.
			System.Converter.WriteToLog(() => o.ToString());
			Landscape.Helper.ThreadedCollections.old.LightBindingSource.Tracer.WriteLine(o, category);
		}
		public static void ClearCategoryListener(this object o, string category)
		{
			Landscape.Helper.ThreadedCollections.old.LightBindingSource.Tracer.ClearCategory(category);
		}
	}
}
