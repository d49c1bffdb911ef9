/*
 * Wraps a product for one user as a bindable item whose IsVisible flag is kept in step with the
 * database. Turning it on creates a ProductUser link for the product and user, and turning it off
 * deletes one. The setters raise OnChange with the property ID from Props only when the value
 * really changes.
 */
using System;
using Landscape.Helper.ThreadedCollections.old;
using Landscape.Data;
using Landscape.Helper;
using LandscapeHelper;

namespace Landscape.Business.Data
{
  public class ProductData : LightBindingSource
  {
    public enum Props
    {
      Product,
      IsVisible
    };

    public ProductData(Landscape.Data.Product product, Landscape.Data.User user, LandscapeDBDataContext context)
    {
      Product = product;
      User = user;
      Context = context;
    }

    Landscape.Data.User User { get; set; }
    LandscapeDBDataContext Context { get; set; }

    Landscape.Data.Product _Product;
    [PropIDAttribute((int)Props.Product)]
    public Landscape.Data.Product Product
    {
      get { return _Product; }
      set
      {
        if (_Product == value) { return; }
        _Product = value;
        OnChange((int)Props.Product, value);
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
        OnChange((int)Props.IsVisible, value);
      }
    }
    
    /// <summary>
    /// Carries the IsVisible property ID and is not called anywhere in this class. It creates a
    /// link only when the lookup for this product and user has no items, so a repeated true adds no
    /// duplicate. Any exception is logged and breaks into the debugger rather than being rethrown.
    /// </summary>
    [DependsOnAttribute((int)Props.IsVisible)]
    void IsVisibleChanged()
    {
      try
      {
        if (IsVisible)
        {
          if (Context.ProductUsers[Product.pID][User.uID].Items.Count == 0)
          {
            ProductUser.Create(User, Product, Context);
            Connection.SubmitChanges(Context, true);
          }
        }
        else
        {
          var pu = Context.ProductUsers[Product.pID][User.uID].FirstItem();
          if (pu != null)
          {
            pu.DeleteOnSubmit(Context);
            Connection.SubmitChanges(Context, false);
          }
        }
      }
      catch (Exception x)
      {
        x.WriteToLog();
        DebugOnlyBase.Break();
      }
    }
  }
}
