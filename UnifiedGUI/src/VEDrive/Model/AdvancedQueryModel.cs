/*
 * Holds the state behind an advanced query form: a list of query terms, a list of claim IDs, a
 * start–stop range and an optional decimation value. The form adds blank rows through the Add
 * methods and removes the currently selected row through the Remove methods. The CanAdd checks
 * hold back a new blank row until every existing row has text. IsValid rejects entries that
 * contain the ':' or ',' separators, which GetAdvancedQuery does not check itself, so validation
 * must come before building the string.
 */
using System.Collections.Generic;
using UnifiedGUI.Framework;

namespace UnifiedGUI.VEDrive.Model
{
    internal class AdvancedQueryModel : PropertyNotifyBase
    {
        #region Fields

        /// <summary>
        /// Joins entries within one field, e.g. two queries "a" and "b" become "a:b"; for that
        /// reason no entry may contain it.
        /// </summary>
        private const string ITEM_SEPARATOR = ":";
        /// <summary>
        /// Separates the query, range, decimation and claim fields in the final string.
        /// </summary>
        private const string FIELD_SEPARATOR = ",";

        private System.Collections.ObjectModel.ObservableCollection<ListItem> _queries = new System.Collections.ObjectModel.ObservableCollection<ListItem>();
        private System.Collections.ObjectModel.ObservableCollection<ListItem> _claimIds = new System.Collections.ObjectModel.ObservableCollection<ListItem>();

        /// <summary>
        /// The default range is 1-1000; the StartValue and StopValue setters keep start no greater
        /// than stop.
        /// </summary>
        private int _start = 1;
        private int _stop = 1000;
        /// <summary>
        /// Written into the query string only when _hasDecimation is set; otherwise "-1" takes its
        /// place if a claim field follows.
        /// </summary>
        private int _decimation;
        private bool _hasDecimation;

        private ListItem _selectedQuery;
        private ListItem _selectedClaim;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts each list with one blank row so the form has an entry to type into.
        /// </summary>
        public AdvancedQueryModel()
        {
            this.AddQuery();
            this.AddClaim();
        }

        #endregion

        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<ListItem> QueryItems
        {
            get { return _queries; }
        }
        public System.Collections.ObjectModel.ObservableCollection<ListItem> ClaimItems
        {
            get { return _claimIds; }
        }
        public int StartValue
        {
            get { return _start; }
            // Raising the start past the stop drags the stop up with it, e.g. start 1500 with stop
            // 1000 makes both 1500.
            set
            {
                _start = value;
                if (_stop < _start)
                {
                    _stop = _start;
                    OnPropertyChanged("StopValue");
                }
            }
        }
        public int StopValue
        {
            get { return _stop; }
            // Lowering the stop below the start pulls the start down, e.g. stop 0 with start 1
            // makes both 0.
            set
            {
                _stop = value;
                if (_stop < _start)
                {
                    _start = _stop;
                    OnPropertyChanged("StartValue");
                }
            }
        }
        public int DecimationValue
        {
            get { return _decimation; }
            set
            {
                _decimation = value;
            }
        }
        public ListItem SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                _selectedQuery = value;
            }
        }
        public ListItem SelectedClaim
        {
            get { return _selectedClaim; }
            set
            {
                _selectedClaim = value;
            }
        }
        public bool HasDecimation
        {
            get { return _hasDecimation; }
            set
            {
                _hasDecimation = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns false while any row is empty or whitespace, so another blank row is offered only
        /// once every existing row has text; an empty list returns true.
        /// </summary>
        public bool CanAddQuery()
        {
            foreach (ListItem item in _queries)
            {
                if (string.IsNullOrWhiteSpace(item.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public void AddQuery()
        {
            _queries.Add(new ListItem());
        }

        /// <summary>
        /// Removes the currently selected row; if the selection is not in the list, the collection
        /// is left unchanged.
        /// </summary>
        public void RemoveQuery()
        {
            _queries.Remove(_selectedQuery);
        }

        /// <summary>
        /// Same rule as CanAddQuery, applied to the claim ID rows.
        /// </summary>
        public bool CanAddClaim()
        {
            foreach (ListItem item in _claimIds)
            {
                if (string.IsNullOrWhiteSpace(item.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public void AddClaim()
        {
            _claimIds.Add(new ListItem());
        }

        public void RemoveClaim()
        {
            _claimIds.Remove(_selectedClaim);
        }

        /// <summary>
        /// Rows that are exactly empty are skipped and claim rows are optional, but at least one
        /// non-empty query row is required, and any non-empty row containing ':' or ',' fails the
        /// whole check.
        /// </summary>
        public bool IsValid()
        {
            bool hasQuery = false;

            foreach (ListItem item in _queries)
            {
                if (item.Value != string.Empty)
                {
                    if (!IsValidString(item.Value))
                    {
                        return false;
                    }
                    hasQuery = true;
                }
            }
            // We must have at least one query:
            if (!hasQuery)
            {
                return false;
            }

            foreach (ListItem item in _claimIds)
            {
                if (item.Value != string.Empty)
                {
                    if (!IsValidString(item.Value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds "queries,start-stop[,decimation][,claims]", leaving out the trailing fields that
        /// are not needed.
        /// </summary>
        public string GetAdvancedQuery()
        {
            string[] tokens = new string[4];
            tokens[0] = string.Empty;
            foreach (ListItem item in _queries)
            {
                if (item.Value != string.Empty)
                {
                    tokens[0] += (tokens[0] == string.Empty ? "" : ITEM_SEPARATOR) + item.Value;
                }
            }
            // The range is written as "start-stop", e.g. "1-1000".
            tokens[1] = _start.ToString() + "-" + _stop.ToString();

            // "-1" stands in for no decimation, so that claim IDs, when present, stay in the
            // fourth position.
            tokens[2] = _hasDecimation ? _decimation.ToString() : "-1";

            tokens[3] = string.Empty;
            foreach (ListItem item in _claimIds)
            {
                if (item.Value != string.Empty)
                {
                    tokens[3] += (tokens[3] == string.Empty ? "" : ITEM_SEPARATOR) + item.Value;
                }
            }

            // Use all the tokens if Claim IDs where specified; otherwise ignore them
            // and optionally decimation:
            int howManyTokens = (tokens[3] == string.Empty ? (_hasDecimation ? 3 : 2) : 4);
            // Worked example: queries "a" and "b", range 1-1000, no decimation and claim "c" give
            // "a:b,1-1000,-1,c"; without the claim the result is "a:b,1-1000", and with decimation
            // 5 and no claim it is "a:b,1-1000,5".
            return string.Join(FIELD_SEPARATOR, tokens, 0, howManyTokens);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// True when the text contains neither separator, so it cannot split into extra fields or
        /// items.
        /// </summary>
        private bool IsValidString(string name)
        {
            return (!name.Contains(FIELD_SEPARATOR) && !name.Contains(ITEM_SEPARATOR));
        }

        #endregion
    }
}
