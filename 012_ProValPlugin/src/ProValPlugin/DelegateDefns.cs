using Landscape.Data.Postcodes;
using Newtonsoft.Json;
using ProVal.GoogleMapApi;
using ProValLS.BusinessRules;
using ProValPlugin.Sections;
using Images;
using System.Data.Linq;
using ProVal.UI.Controls;
using System.Windows.Media.Animation;
using Landscape.Properties;

namespace ProValPlugin
{
  public delegate void SaveEventHandler(object sender, SaveEventArgs e);

  public delegate void ElementChanged(object sender, ElementChangedEventArgs e);

  public delegate void AddItemEventHandler(object sender, AddDeleteCostsEventArgs e);

  public delegate void DeleteItemEventHandler(object sender, AddDeleteCostsEventArgs e);

  public delegate void DisplayingEventHandler(object sender, GoogleMapDisplayingEventArgs args);
}
