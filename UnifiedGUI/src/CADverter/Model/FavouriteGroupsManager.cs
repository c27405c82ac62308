/*
 * Groups the direct translators by the CAD system they write, and tracks which of those groups are
 * favourites. Groups are built once in the constructor, sorted by system name, and favourites are
 * restored from the comma-separated names kept in PropertyData. SetFavourite keeps that stored
 * list in step and raises OnFavouriteGroupChange only when membership actually changes, while
 * setting IsShowingFavourites always stores the flag and raises OnFavouriteStateChange.
 */
using System.Collections.Generic;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
  internal interface IFavouriteGroupsManager
  {
    event System.Action OnFavouriteStateChange;

    event System.Action OnFavouriteGroupChange;

    ICollection<DirectCADverterGroup> DirectGroups { get; }

    ICollection<DirectCADverterGroup> FavouriteGroups { get; }

    bool IsShowingFavourites { get; set; }

    bool IsFavourite(DirectCADverterGroup translator);

    void SetFavourite(DirectCADverterGroup translator, bool isFavourite);
  }

  internal class FavouriteGroupsManager : IFavouriteGroupsManager
  {
    public FavouriteGroupsManager(UnifiedGUI.Services.ITranslators translators)
    {
      _translators = translators;
      CreateTranslatorGroups();
    }

    public event System.Action OnFavouriteStateChange;

    public event System.Action OnFavouriteGroupChange;

    public ICollection<DirectCADverterGroup> DirectGroups => _directGroups;

    public ICollection<DirectCADverterGroup> FavouriteGroups => _favouriteGroups;

    public bool IsShowingFavourites
    {
      get => PropertyData.IsShowingFavourites;
      set
      {
        PropertyData.IsShowingFavourites = value;
        // Raised on every set, even when the stored value does not change.
        if (OnFavouriteStateChange != null)
        {
          OnFavouriteStateChange();
        }
      }
    }

    public bool IsFavourite(DirectCADverterGroup translator)
    {
      return _favouriteGroups.Contains(translator);
    }

    public void SetFavourite(DirectCADverterGroup translator, bool isFavourite)
    {
      bool changed = false;
      if (isFavourite)
      {
        if (!_favouriteGroups.Contains(translator))
        {
          _favouriteGroups.Add(translator);
          changed = true;
        }
      }
      else if (_favouriteGroups.Contains(translator))
      {
        _favouriteGroups.Remove(translator);
        changed = true;
      }

      if (changed)
      {
        string names = string.Empty;
        foreach (DirectCADverterGroup wrapper in _favouriteGroups)
        {
          // Names follow the list's order, which is load order plus later additions at the end;
          // favourites "A" then "B" give "A,B".
          names += (names.Length == 0 ? "" : ",") + wrapper.Name;
        }
        PropertyData.FavouriteNames = names;
        OnFavouriteGroupChange?.Invoke();
      }
    }

    private void CreateTranslatorGroups()
    {
      // Keying by CADSystemWrite merges every translator that writes the same system into one
      // group, and the sorted keys make the groups come out in alphabetical order of system.
      SortedDictionary<string, DirectCADverterGroup> groups = new SortedDictionary<string, DirectCADverterGroup>();
      foreach (var i in _translators.DirectTranslators)
      {
        string system = i.ConfigDefinition.CADSystemWrite;
        if (groups.ContainsKey(system))
        {
          groups[system].Add(i);
        }
        else
        {
          groups.Add(system, new DirectCADverterGroup(this, i));
        }
      }
      // Values of the sorted dictionary, so DirectGroups keeps the alphabetical order.
      _directGroups = groups.Values;

      HashSet<string>? names = null;
      string favs = PropertyData.FavouriteNames;
      // A null or empty stored string leaves names null, which makes every group a favourite; an
      // empty string written after the last favourite is removed is read back this way.
      if (!string.IsNullOrEmpty(favs))
      {
        names = new HashSet<string>(favs.Split(','));
      }
      foreach (DirectCADverterGroup g in _directGroups)
      {
        if (names == null || names.Contains(g.Name))
        {
          _favouriteGroups.Add(g);
        }
      }
    }

    private readonly ITranslators _translators;
    private ICollection<DirectCADverterGroup>? _directGroups;
    private readonly List<DirectCADverterGroup> _favouriteGroups = new List<DirectCADverterGroup>();
  }
}
