using System.ComponentModel;
using System.Diagnostics;

namespace DordeRio.MVVM
{
    /// <summary>
    /// Provides property change notification from a caller via the OnPropertyChanged method.
    /// The class actioning the change should also assume the responsibility for validating
    /// any new property values given to it by the caller.
    /// </summary>
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        protected PropertyNotifyBase() { }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The event is null when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        ///   Warns the developer if this object does not have
        ///   a public property with the specified name.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            // Debug builds only. A name with no matching public property triggers Debug.Fail.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                Debug.Fail("Invalid property name: " + propertyName);
        }
    }
}
