using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// The translator settings of the user, kept in the property service.
    /// </summary>
    internal static class PropertyData
    {
        private const string BATCH_MODE = "CADverter.BatchMode";
        private const string SHOW_CONFIRM = "CADverter.ShowConfirm";
        private const string OUTPUT_PATH = "CADverter.OutputPath";
        private const string BATCH_EXPORT_FILE = "CADverter.BatchExportFile";
        private const string SHOW_FAVOURITES = "CADverter.ShowFavourites";
        private const string FAVOURITE_NAMES = "CADverter.FavouriteNames";

        /// <summary>Whether new translations go to the batch instead of running at once.</summary>
        public static bool IsBatchMode
        {
            get { return ServiceLocator.Property.Get(BATCH_MODE, false); }
            set { ServiceLocator.Property.Set(BATCH_MODE, value); }
        }

        /// <summary>Whether a translation is confirmed by the user before it runs.</summary>
        public static bool ShowConfirm
        {
            get { return ServiceLocator.Property.Get(SHOW_CONFIRM, true); }
            set { ServiceLocator.Property.Set(SHOW_CONFIRM, value); }
        }

        /// <summary>The folder for translated files; blank means the folder of the input file.</summary>
        public static string OutputPath
        {
            get { return ServiceLocator.Property.Get(OUTPUT_PATH, string.Empty); }
            set { ServiceLocator.Property.Set(OUTPUT_PATH, value); }
        }

        /// <summary>The file the batch script was last exported to.</summary>
        public static string BatchExportFile
        {
            get { return ServiceLocator.Property.Get(BATCH_EXPORT_FILE, string.Empty); }
            set { ServiceLocator.Property.Set(BATCH_EXPORT_FILE, value); }
        }

        /// <summary>Whether the tile shows only the favourite translator groups.</summary>
        public static bool IsShowingFavourites
        {
            get { return ServiceLocator.Property.Get(SHOW_FAVOURITES, false); }
            set { ServiceLocator.Property.Set(SHOW_FAVOURITES, value); }
        }

        /// <summary>The names of the favourite translator groups, comma-separated.</summary>
        public static string FavouriteNames
        {
            get { return ServiceLocator.Property.Get(FAVOURITE_NAMES, string.Empty); }
            set { ServiceLocator.Property.Set(FAVOURITE_NAMES, value); }
        }
    }
}
