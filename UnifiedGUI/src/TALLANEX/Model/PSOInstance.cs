using System;
using System.Globalization;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// Represents an object instance in the PSO document hierarchy.
    /// </summary>
    public class PSOInstance : PSOBase, IComparable<PSOInstance>
    {
        // The TALLANEX instance can contain only one object
        private PSOObject _child;

        /// <summary>
        /// Gets an identity matrix value that can be used as the default TALLANEX instance
        /// matrix.
        /// </summary>
        public static double[] IdentityMatrix()
        {
            // 12 values: nine for the 3x3 rotation part, then the three position values that
            // SetPosition writes at indices 9 to 11.
            return new double[] { 1, 0, 0, 
                                  0, 1, 0, 
                                  0, 0, 1, 
                                  0, 0, 0 };
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PSOInstance class.
        /// </summary>
        /// <param name="name">The name of the instance.</param>
        public PSOInstance(string name)
            : base(name)
        {
        }

        #endregion // Constructors


        #region Propeties

        public string ObjectName
        {
            get
            {
                if (_child == null)
                    return "<error: no object>";

                return _child.Name;
            }
        }
        /// <summary>
        /// Gets an array of 12 values defining the transform matrix for this instance.  The
        /// value can be set using the SetTransform methods.
        /// </summary>
        public double[] Transform
        {
            get { return _transform; }
        }

        /// <summary>
        /// Gets or sets the object for this instance.  The object can be set only once.
        /// </summary>
        public PSOObject Child
        {
            get
            {
                return _child;
            }
            set
            {
                // Setting the child a second time throws, even when setting it to null or to the
                // same object.
                if (_child != null)
                    throw new Exception("Child cannot be changed");

                _child = value;
                OnPropertyChanged("ObjectName");
            }
        }

        #endregion // Properties


        #region Public Methods

        /// <summary>
        /// Compares the specified instance to this one to determine the sort order.
        /// </summary>
        /// <param name="other">The other instance.</param>
        public int CompareTo(PSOInstance other)
        {
            // Instances are sorted by their object names when both have one, otherwise by their
            // own names.
            if (_child != null && other.Child != null)
            {
                return _child.Name.CompareTo(other.Child.Name);
            }

            return Name.CompareTo(other.Name);
        }


        #endregion // Public Methods


        #region Psop Method Overrides

        /// <summary>
        /// Returns true if the object is being loaded.
        /// </summary>
        public override bool IsLoading
        {
            get
            {
                return base.IsLoading || (_child != null && _child.IsLoading);
            }
            set
            {
                // Monitor child load state to determine when instance is truly loaded
                if (_child != null)
                {
                    if (_child.IsLoading)
                    {
                        _child.PropertyChanged += IsLoadingMonitor;
                    }

                    if (!_child.IsLoading)
                    {
                        base.IsLoading = false;
                        _child.PropertyChanged -= IsLoadingMonitor;
                    }
                }
                else
                {
                    base.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Returns true if this is a parent object.
        /// </summary>
        public override bool HasChildren()
        {
            return _child != null && _child.HasChildren();
        }

        #endregion // Psop Method Overrides


        #region Public Methods

        /// <summary>
        /// Sets the Transform matrix for this instance.
        /// </summary>
        /// <param name="values">The matrix values.</param>
        public void SetTransform(double[] values)
        {
            // Throws on null input via values.Length; the array is copied, so later changes to the
            // caller's array do not affect the transform.
            if (values.Length != 12)
            {
                throw new ArgumentException("Transform must contain 12 values: " + values);
            }

            Array.Copy(values, _transform, 12);
        }

        /// <summary>
        /// Sets the Transform matrix for this instance.
        /// </summary>
        /// <param name="data">The string encoded transform matrix values.</param>
        public void SetTransform(string data)
        {
            // Sets only the nine rotation values; position is set separately by SetPosition.
            string[] tokens = data.Split(',');

            if (tokens.Length != 9)
            {
                throw new ArgumentException("Transform must contain 9 values: " + data);
            }

            for (int n = 0; n < 9; n++)
            {
                // A token that fails to parse leaves 0 in its slot, since TryParse writes its
                // default on failure. Files write numbers with a decimal point, whatever the culture.
                double.TryParse(tokens[n], NumberStyles.Float, CultureInfo.InvariantCulture, out _transform[n]);
            }
        }

        /// <summary>
        /// Sets the position for this instance.
        /// </summary>
        public void SetPosition(string data)
        {
            string[] tokens = data.Split(',');

            if (tokens.Length != 3)
            {
                throw new ArgumentException("Position must contain 3 values: " + data);
            }

            for (int n = 0; n < 3; n++)
            {
                double.TryParse(tokens[n], NumberStyles.Float, CultureInfo.InvariantCulture, out _transform[9 + n]);
            }
        }

        /// <summary>
        /// Sets the Scale for this instance.
        /// </summary>
        public void SetScale(string data)
        {
            // An unparsable scale becomes 0 rather than keeping the default of 1.
            double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out _scale);
        }

        #endregion // Public Methods


        #region Event Handlers

        // PSOInstances can monitor the child PSOObjects IsLoading state
        // to determine when all TALLANEX data has been loaded
        private void IsLoadingMonitor(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any IsLoading change ends the wait, assuming the child only ever goes from loading
            // to loaded.
            if (e.PropertyName == "IsLoading")
            {
                if (_child != null)
                {
                    // Stop monitoring object state changes
                    _child.PropertyChanged -= IsLoadingMonitor;
                }

                base.IsLoading = false;
            }
        }

        #endregion // Event Handlers


        #region Fields

        // Default transform is the identity matrix
        private readonly double[] _transform = IdentityMatrix();
        private double _scale = 1;
        #endregion // Fields
    }
}
