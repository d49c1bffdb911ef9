/*
 * Pairs a site with a user as a bindable item whose IsVisible flag adds or removes the matching
 * UserSite link in the database. The IsVisible setter raises OnChange first and then calls
 * IsVisibleChanged directly.
 */
using Landscape.Helper.ThreadedCollections.old;
using Landscape.Data;
using Landscape.Helper;

namespace Landscape.Business.Data
{
  public class SiteData : LightBindingSource
  {
    public enum Props
    {
      Site,
      IsVisible
    };

    public SiteData(Landscape.Data.Site site, Landscape.Data.User user, LandscapeDBDataContext context)
    {
      Site = site;
      User = user;
      Context = context;
    }

    public Landscape.Data.User User { get; set; }
    LandscapeDBDataContext Context { get; set; }

    Landscape.Data.Site _Site;
    [PropIDAttribute((int)Props.Site)]
    public Landscape.Data.Site Site
    {
      get { return _Site; }
      set
      {
        if (_Site == value) { return; }
        _Site = value;
        OnChange((int)Props.Site, value);
      }
    }

    internal bool _IsVisible;
    [PropIDAttribute((int)Props.IsVisible)]
    public bool IsVisible
    {
      get { return _IsVisible; }
      set
      {
        if (_IsVisible == value) { return; }
        _IsVisible = value;
        OnChange((int)Props.IsVisible, value);
        IsVisibleChanged();
      }
    }

    /// <summary>
    /// Adds a link only when none exists for this user and site, so a repeated true adds no
    /// duplicate. On false it deletes the first link found, if there is one. Exceptions are not
    /// caught here and pass to the caller of the setter.
    /// </summary>
    [DependsOnAttribute((int)Props.IsVisible)]
    void IsVisibleChanged()
    {
      if (IsVisible)
      {
        if (Context.UserSites[User.uID][Site.sID].Count == 0)
        {
          UserSite.Create(User, Site, Context);
          Connection.SubmitChanges(Context, true);
        }
      }
      else
      {
        var us = Context.UserSites[User.uID][Site.sID].FirstItem();
        if (us != null)
        {
          us.DeleteOnSubmit(Context);
          Connection.SubmitChanges(Context, false);
        }
      }
    }
  }
}
