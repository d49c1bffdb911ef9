/*
 * Declares five event delegate signatures, each taking a sender and an EventArgs subclass, and
 * three EventArgs subclasses that add no data of their own.
 */
using Newtonsoft.Json;
using ProValLS.BusinessRules;
using ProValPlugin.Sections;
using Images;
using System.Data.Linq;
using System.Windows.Media.Animation;

namespace ProValPlugin
{
  public delegate void SaveEventHandler(object sender, SaveEventArgs e);

  public delegate void ElementChanged(object sender, ElementChangedEventArgs e);

  /// <summary>
  /// Add and delete handlers share AddDeleteCostsEventArgs, so one method with this signature can
  /// be subscribed to both.
  /// </summary>
  public delegate void AddItemEventHandler(object sender, AddDeleteCostsEventArgs e);

  public delegate void DeleteItemEventHandler(object sender, AddDeleteCostsEventArgs e);

  public delegate void DisplayingEventHandler(object sender, GoogleMapDisplayingEventArgs args);

  public class SaveEventArgs : System.EventArgs
  {
  }

  public class AddDeleteCostsEventArgs : System.EventArgs
  {
  }

  public class GoogleMapDisplayingEventArgs : System.EventArgs
  {
  }
}
