/*
 * Binds a role to a user as an item with a visibility flag and a sort order, both mirrored in
 * UserRole rows. The IsVisible setter runs IsVisibleChanged before OnChange. IsVisibleChanged adds
 * or removes the row, clears the shared UserData._UserRoles entry on removal, and copies the new
 * flag onto matching entries in User.Role.Manager. OrderChanged writes Order into the row's
 * urOrder. Both methods lock on the same per-instance object.
 */
using System.Collections.Generic;
using Landscape.Data;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using System.Linq;
using System;

namespace Landscape.Business.Data
{
  public class RoleDataBasic : LightBindingSource
  {
    public enum Props
    {
      Role,
      IsVisible,
      Order
    }

    public RoleDataBasic(Role role, UserData user, LandscapeDBDataContext context)
    {
      // 255 lies outside the range OrderChanged writes (0 to 254), so a new instance holds a
      // placeholder order that reaches the database only after a real value is set.
      Order = 255;
      Role = role;
      User = user;
      Context = context;
    }

    public UserData User { get; set; }
    LandscapeDBDataContext Context { get; set; }

    Role _Role;
    [PropIDAttribute((int)Props.Role)]
    public Role Role
    {
      get { return _Role; }
      set
      {
        if (_Role == value) { return; }
        _Role = value;
        OnChange((int)Props.Role, value);
      }
    }
    
    bool _IsVisible;
    [PropIDAttribute((int)Props.IsVisible)]
    public bool IsVisible
    {
      get { return _IsVisible; }
      set
      {
        if (_IsVisible == value) { return; }
        _IsVisible = value;
        IsVisibleChanged();
        OnChange((int)Props.IsVisible, value);
      }
    }

    int _Order;
    [PropIDAttribute((int)Props.Order)]
    public int Order
    {
      get { return _Order; }
      set
      {
        if (_Order == value) { return; }
        _Order = value;
        OnChange((int)Props.Order, value);
      }
    }

    object myLock = new object();
    internal void IsVisibleChanged()
    {
      if (IsVisible)
      {
        lock (myLock)
        {
          try
          {
            if (Context.UserRoles[User.User.uID][Role.rID].Items.Count == 0)
            {
              UserRole.Create(User.User, Role, Context);
              Connection.SubmitChanges(Context, true);
              // Copies the new link onto every entry of this role that belongs to the same user.
              // The IsVisible setter's equality check makes this a no-op for entries that are
              // already true.
              foreach (var roleData in User.Role.Manager)
              {
                if (roleData.Role.rID == Role.rID)
                {
                  foreach (var user in roleData)
                  {
                    if (user.User.uID == User.User.uID)
                    {
                      user.IsVisible = true;
                    }
                  }
                }
              }
            }
          }
          catch (NullReferenceException x)
          {
            DebugOnlyBase.Break();
            x.ToString().WriteToLog();
          }
          catch (Exception x)
          {
            DebugOnlyBase.Break();
            x.ToString().WriteToLog();
          }
        }
      }
      else
      {
        lock (myLock)
        {
          // Deletes each matching UserRole row and submits after every deletion. It then drops the
          // user ID from the static role map so that later cache lookups agree with the database.
          foreach (var userRole in Context.UserRoles.Where(u => u.urRoleID == Role.rID && u.urUserID == User.User.uID))
          {
            userRole.DeleteOnSubmit(Context);
            Connection.SubmitChanges(Context, true);
          }
          if (UserData._UserRoles.ContainsKey(Role.rID) && UserData._UserRoles[Role.rID].Contains(User.User.uID))
          {
            UserData._UserRoles[Role.rID].Remove(User.User.uID);
          }

          foreach (var roleData in User.Role.Manager)
          {
            if (roleData.Role.rID == Role.rID)
            {
              foreach (var user in roleData)
              {
                if (user.User.uID == User.User.uID)
                {
                  user.IsVisible = false;
                }
              }
            }
          }
        }
      }
    }

    [DependsOnAttribute((int)Props.Order)]
    void OrderChanged()
    {
      lock (myLock)
      {
        if (Role == null) { return; }
        try
        {
          var ur = Context.UserRoles[Role.rID][User.User.uID].FirstItem();
          // Writes only when a row exists, differs from Order, and Order is between 0 and 254. For
          // example, Order 12 with urOrder 3 stores 12, while 255 or -1 are skipped, so the byte
          // cast cannot wrap.
          if (ur != null && ur.urOrder != Order && Order >= 0 && Order < 255)
          {
            ur.urOrder = (byte)Order;
            Connection.SubmitChanges(Context, false);
          }
        }
        catch (Exception x)
        {
          x.WriteToLog();
        }
      }
    }
  }
}
