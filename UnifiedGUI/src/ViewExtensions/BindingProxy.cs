using System.Windows;

namespace UnifiedGUI.ViewExtensions
{
    /// <summary>
    /// Fixes the problem of binding context in data grid columns
    /// </summary>
    internal class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable needs this override so WPF can clone the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        /// <summary>
        /// Because the proxy derives from Freezable, a resource of this type can inherit the
        /// DataContext and pass it on to elements outside the visual tree, such as data grid
        /// columns.
        /// </summary>
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
                                                                    "Data",
                                                                    typeof(object),
                                                                    typeof(BindingProxy),
                                                                    new UIPropertyMetadata(null)
                                                                    );
    }
}
