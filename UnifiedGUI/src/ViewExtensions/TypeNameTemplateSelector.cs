using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.ViewExtensions
{
	/// <summary>
	/// A DataTemplateSelector that attempts to find a DataTemplate using the DataContext's type name from
	/// the resources in the hosting element.  This makes it quite easy to setup simple views wrapping
	/// specialized data contexts.
	/// 
	///  <template>Name == DataContext.GetType().Name</template>
	/// 
	/// Type Names are adjusted to strip any generic decorations.  For instance if your type is
	/// named Foo`1, the name will simply be Foo when trying to find the macthing DataTemplate.
	/// </summary>
	internal class TypeNameTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			DataTemplate res = null;

			if (item != null)
			{
				FrameworkElement fe = container as FrameworkElement;

				if (fe != null)
				{
					// Only the short type name is used, so types with the same name in different
					// namespaces map to the same template key.
					string find = item.GetType().Name;
					int idx = find.IndexOf('`');

					// Cut at the backtick that marks generic arity; names without one are used
					// whole.
					if (idx > 0) find = find.Substring(0, idx);

					// FindResource may throw exception on resources not in scope, so
					// catch any and report not found.
					try { res = fe.FindResource(find) as DataTemplate; } catch {}
				}
			}
			// Null when the item is null, the container is not a FrameworkElement, or no
			// DataTemplate exists under the name, including when another kind of resource holds
			// that key.
			return res;
		}
	}
}
