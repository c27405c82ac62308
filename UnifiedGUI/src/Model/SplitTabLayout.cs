/*
 * Holds a named workspace arrangement and turns it into one pipe-separated string and back. ToText
 * writes the string; FromText parses it and returns null for any malformed input instead of
 * throwing. SplitTabLayoutConverter plugs both into the TypeConverter mechanism, so the layout can
 * be stored wherever string conversion is used. The constructor keeps the panel and length arrays
 * it is given rather than copying them.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace UnifiedGUI.Model
{
    /// <summary>
    /// A named arrangement of the split-tab workspace: the panels with their corners in display
    /// order, the split flags and the grid lengths. Stored as text through SplitTabLayoutConverter.
    /// </summary>
    [TypeConverter(typeof(SplitTabLayoutConverter))]
    public class SplitTabLayout : ISplitTabLayout
    {
        #region Inner Types
        public enum CornerPosition
        {
            NW,
            NE,
            SW,
            SE
        }
        #endregion

        #region Fields
        /// <summary>
        /// Each entry pairs a panel name with its corner, in display order. PanelName and
        /// PanelLocation read the same index, so index i always refers to one panel.
        /// </summary>
        private readonly Tuple<string, CornerPosition>[] _panels;
        private readonly double[] _gridLengths;
        #endregion

        #region Constructors
        /// <summary>
        /// gridLengths may be null for a single view.
        /// </summary>
        public SplitTabLayout(string name, Tuple<string, CornerPosition>[] panels, bool isSingleView,
            bool isFirstSplit, bool isLastSplit, bool isHorizontal, double[] gridLengths)
        {
            Name = name;
            _panels = panels;
            IsSingleView = isSingleView;
            IsFirstSplit = isFirstSplit;
            IsLastSplit = isLastSplit;
            IsHorizontal = isHorizontal;
            // A null becomes an empty array, so GridLengths and ToText need no null checks. A
            // single view then writes an empty lengths field, as in
            // "Solo|True|False|False|False||Viewer:NW".
            _gridLengths = gridLengths ?? new double[0];
        }
        #endregion

        #region ISplitTabLayout
        public string Name { get; private set; }
        public bool IsSingleView { get; private set; }
        public bool IsFirstSplit { get; private set; }
        public bool IsLastSplit { get; private set; }
        public bool IsHorizontal { get; private set; }
        public int PanelCount { get { return _panels.Length; } }
        /// <summary>
        /// The index must be below PanelCount, or the array access throws IndexOutOfRangeException.
        /// </summary>
        public string PanelName(int index) { return _panels[index].Item1; }
        public CornerPosition PanelLocation(int index) { return _panels[index].Item2; }

        /// <summary>
        /// Lengths not given count as 1, an equal share.
        /// </summary>
        public double GridLengths(int index) { return index < _gridLengths.Length ? _gridLengths[index] : 1.0; }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The stored text: name|single|first|last|horizontal|lengths|panels, where lengths are
        /// comma separated and panels are "name:corner" pairs separated by ';'. For example
        /// "Two|False|False|False|True|1,1|File Browser:NW;Viewer:NE".
        /// </summary>
        internal string ToText()
        {
            // The flags are written as "True" or "False", which bool.TryParse reads back. Lengths
            // use the invariant culture so that 1.5 is written "1.5" and not "1,5", which would
            // clash with the comma separator.
            return string.Join("|", Name, IsSingleView, IsFirstSplit, IsLastSplit, IsHorizontal,
                string.Join(",", _gridLengths.Select(l => l.ToString(CultureInfo.InvariantCulture))),
                string.Join(";", _panels.Select(p => p.Item1 + ":" + p.Item2)));
        }

        /// <summary>
        /// Reads the text written by ToText; null when it does not have that form.
        /// </summary>
        internal static SplitTabLayout FromText(string text)
        {
            // A name containing '|' splits into more than seven fields, so that text is rejected
            // with null.
            string[] fields = text.Split('|');
            bool isSingleView, isFirstSplit, isLastSplit, isHorizontal;
            if (fields.Length != 7 || !bool.TryParse(fields[1], out isSingleView) || !bool.TryParse(fields[2], out isFirstSplit)
                || !bool.TryParse(fields[3], out isLastSplit) || !bool.TryParse(fields[4], out isHorizontal))
            {
                return null;
            }
            try
            {
                // RemoveEmptyEntries turns an empty lengths field into an empty array, so a single
                // view round-trips.
                double[] lengths = fields[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
                // Splitting at the last ':' lets panel names contain colons: "C:Data:NE" gives the
                // name "C:Data" and corner NE. A pair with no colon makes Substring throw, and so
                // does an unknown corner name in Enum.Parse; the catch below turns both into null.
                Tuple<string, CornerPosition>[] panels = fields[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => Tuple.Create(p.Substring(0, p.LastIndexOf(':')),
                                              (CornerPosition)Enum.Parse(typeof(CornerPosition), p.Substring(p.LastIndexOf(':') + 1))))
                    .ToArray();
                return new SplitTabLayout(fields[0], panels, isSingleView, isFirstSplit, isLastSplit, isHorizontal, lengths);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Converts a SplitTabLayout to and from its stored text.
    /// </summary>
    public class SplitTabLayoutConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            // Malformed text yields null rather than an exception. A value that is not a string
            // goes to the base converter, which throws NotSupportedException.
            return text != null ? SplitTabLayout.FromText(text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            SplitTabLayout layout = value as SplitTabLayout;
            // Any other destination type, or a value that is not a layout, goes to the base
            // converter. When the target is a string, the base uses ToString, which gives only the
            // Name.
            if (destinationType == typeof(string) && layout != null)
            {
                return layout.ToText();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
