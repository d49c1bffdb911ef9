/*
 * Lists every User.Status enum value in declaration order; the string indexer resolves a name
 * through Users.GetStatus.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class PPStatusList : List<User.Status>
	{

		public PPStatusList()
		{
			foreach(User.Status u in Enum.GetValues(typeof(User.Status)))
				Add(u);
		}

		public User.Status this [string name] {
			get {
				return Users.GetStatus(name);
			}
		}

	}
}
