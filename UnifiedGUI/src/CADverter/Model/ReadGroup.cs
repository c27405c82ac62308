/*
 * Collects the translators of one family and keeps one of them active, defaulting to the first one
 * added; ActiveCADverter can be reassigned at any time, including to null.
 */
using System.Collections.Generic;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
  internal interface IReadGroup
  {
    List<ICADverter> CADverters { get; }
    string Family { get; }
    ICADverter? ActiveCADverter { get; set; }
  }

  internal class ReadGroup : IReadGroup
  {
    public ReadGroup(string family)
    {
      _family = family;
    }

    public List<ICADverter> CADverters => _cadverters;

    public string Family => _family;

    public ICADverter? ActiveCADverter { get; set; }

    public void Add(ICADverter cadverter)
    {
      _cadverters.Add(cadverter);

      // Only the very first add picks the active translator, so later adds never replace a chosen
      // one.
      if (_cadverters.Count == 1)
      {
        ActiveCADverter = cadverter;
      }
    }

    private readonly string _family;
    private readonly List<ICADverter> _cadverters = new List<ICADverter>();
  }
}
