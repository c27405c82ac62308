/*
 * The list is read once in the constructor from the user's properties and is afterwards changed
 * only through SetFavourite, which writes it back in full.
 */
using System.Collections.Generic;
using UnifiedGUI.DordeRio.ViewModel;
using UnifiedGUI.Services;

namespace UnifiedGUI.DordeRio.Model
{
  /// <summary>
  /// Keeps the names of the favourite processes and stores them in the user's properties as a
  /// comma-separated list.
  /// </summary>
  internal class FavouriteProcessesManager : IFavouriteProcessesManager
  {
    public FavouriteProcessesManager(IPropertyService propertyService)
    {
      _propertyService = propertyService;

      string favs = _propertyService.Get(FAVOURITE_NAMES, string.Empty);
      if (!string.IsNullOrEmpty(favs))
      {
        // Names are split on ',', so a name that contains a comma comes back as two entries.
        _favouriteNames.AddRange(favs.Split(','));
      }
    }

    public bool IsFavourite(ProcessEntryViewModel process)
    {
      return _favouriteNames.Contains(process.Name);
    }

    public void SetFavourite(ProcessEntryViewModel process, bool isFavourite)
    {
      bool changed = false;
      // Adding a name already present, or removing one that is absent, leaves changed false, so
      // nothing is written.
      if (isFavourite)
      {
        if (!_favouriteNames.Contains(process.Name))
        {
          _favouriteNames.Add(process.Name);
          changed = true;
        }
      }
      else if (_favouriteNames.Contains(process.Name))
      {
        _favouriteNames.Remove(process.Name);
        changed = true;
      }

      if (changed)
      {
        _propertyService.Set(FAVOURITE_NAMES, string.Join(",", _favouriteNames));
      }
    }

    private const string FAVOURITE_NAMES = "Publish.Favourites";

    private readonly IPropertyService _propertyService;
    private readonly List<string> _favouriteNames = new List<string>();
  }
}
