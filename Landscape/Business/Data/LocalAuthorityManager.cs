/*
 * Loads every local authority from the data context, sorted by name, into a bindable collection of
 * wrappers. New authorities are added to the same context and stay pending until Save submits
 * them. The context passed to the constructor is shared by loading, adding and saving, so new rows
 * and edits to loaded rows go out in one submit.
 */
using System;
using System.Linq;
using Landscape.Data;
using LandscapeHelper;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary>
    /// The local authorities (dbo.LocalAuthorities) of the local authority page, in name order.
    /// </summary>
    public class LocalAuthorityManager : ThreadSafeCollection<LocalAuthorityData>
    {
        public LocalAuthorityManager(LandscapeDBDataContext context, ILightBindingSource parent)
            : base(parent, (int)Props.MySelf)
        {
            // Set before the loop, because the loop queries through the Context property.
            Context = context;
            foreach (var la in Context.LocalAuthorities.OrderBy(l => l.laName))
                Add(new LocalAuthorityData(la));
        }

        [PropID((int)Props.Context)]
        public LandscapeDBDataContext Context
        {
            get { return _Context; } set { if (_Context == value) return; _Context = value; OnChange((int)Props.Context, value); }
        }
        private LandscapeDBDataContext _Context;

        public LocalAuthorityData AddLocalAuthority()
        {
            // A new row gets a fresh ID, a localised default name, start year 0 and is shown.
            var la = new LocalAuthority()
            {
                laID = Guid.NewGuid(),
                laName = SelleRia.International.LocalisedWithComment("New Local Authority", "Default name for a new local authority"),
                laStartYear = 0,
                laDisplay = true,
            };
            // Nothing is written here; the insert stays pending on the context until its changes
            // are submitted, as Save does.
            Context.InsertOnSubmit(la);
            var data = new LocalAuthorityData(la);
            Add(data);
            return data;
        }

        public void Save()
        {
            Connection.SubmitChanges(Context);
        }

        public enum Props
        {
            MySelf = 0,
            Context = 1,
        }
    }

    /// <summary>
    /// A local authority of the <see cref="LocalAuthorityManager"/>.
    /// </summary>
    public class LocalAuthorityData : LightBindingSource
    {
        public LocalAuthorityData(LocalAuthority la)
        {
            LA = la;
        }

        public LocalAuthority LA { get; }
    }
}
