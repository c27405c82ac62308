namespace UnifiedGUI.DordeRio.Model
{
  /// <summary>
  /// Tracks which DordeRio processes the user has marked as favourites.
  /// </summary>
  interface IFavouriteProcessesManager
  {
    bool IsFavourite(ViewModel.ProcessEntryViewModel process);
    void SetFavourite(ViewModel.ProcessEntryViewModel process, bool isFavourite);
  }
}
