using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace UnifiedGUI.PDMExchange.Model
{
    #region Inner Types

    /// <summary>
    /// One search result: a file with its URI, IV URL and thumbnail.
    /// </summary>
    public interface ISearchItem
    {
        /// <summary>
        /// Gets the file name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        string Uri { get; }

        /// <summary>
        /// Gets the IV Url.
        /// </summary>
        string IvUrl { get; }

        /// <summary>
        /// Gets the thumbnail image.
        /// </summary>
        ImageSource ThumbnailImage { get; }
    }

    /// <summary>
    /// CanSearch, CanMoveBack and CanMoveNext let the UI enable its commands without starting a
    /// search.
    /// </summary>
    public interface ISearchManager
    {
        bool CanSearch { get; }

        bool CanMoveBack { get; }

        bool CanMoveNext { get; }

        string[] SimilarProfiles { get; }
        
        void Reset();

        /// <summary>
        /// The ids are ISearchOptionEntry.Id values.
        /// </summary>
        void DeselectOptions(string[] ids);

        void SelectOptions(string[] ids);

        void StartSearch(System.Collections.Generic.List<string[]> options);

        /// <summary>
        /// A similar search takes an item together with one of the SimilarProfiles names.
        /// </summary>
        void SearchSimilar(ISearchItem item, string profile);

        void SearchDuplicates(ISearchItem item);
    }

    internal interface ISearchOptionEntry
    {
        /// <summary>
        /// Gets the search item ID.
        /// </summary>
        string Id { get; }
        
        /// <summary>
        /// Gets the search item name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the search item description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the search item value.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Gets or sets the flag to indicate that the option is selected.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets the flag to indicate that the option has at least one incompatible option.
        /// </summary>
        bool HasIncompatibilities { get; }

        /// <summary>
        /// HasIncompatibilities reports whether any IDs are listed here.
        /// </summary>
        string[] IncompatibleIDs { get; }
    }

    /// <summary>
    /// Results arrive as a list of ISearchItem.
    /// </summary>
    public interface ISearchPage
    {
        void SetResults(System.Collections.Generic.IList<ISearchItem> items);
    }
    #endregion Inner Types
}
