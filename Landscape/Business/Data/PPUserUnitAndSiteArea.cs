/*
 * Lists every value of the unit-area and site-area enums. The byte indexers don't search the list:
 * they pass the byte to Users.GetUnitArea or Users.GetSiteArea.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class PPUnitAreaList : List<Users.UnitArea> {
		public PPUnitAreaList() {
			foreach (var x in Enum.GetValues(typeof(Users.UnitArea))) {
				this.Add((Users.UnitArea)x);
			}
		}
		/// <summary>
		/// The result depends only on the byte passed in, not on what the list holds.
		/// </summary>
		public Users.UnitArea this[byte name] {
			get {
				return Users.GetUnitArea(name);
			}
		}
	}

	public class PPSiteAreaList: List<Users.SiteArea> {
		public PPSiteAreaList() {
			foreach (var x in Enum.GetValues(typeof(Users.SiteArea))) {
				this.Add((Users.SiteArea)x);
			}
		}
		public Users.SiteArea this[byte name] {
			get {
				return Users.GetSiteArea(name);
			}
		}
	}
}
