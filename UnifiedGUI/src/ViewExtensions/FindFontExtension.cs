using System;
using System.IO;
using System.Windows.Markup;

namespace UnifiedGUI.ViewExtensions
{
	// a useful helper extension to help locate a usable font on a platform, so we don't have to assume it exists.
	// apparently the '=' style syntax for NameValue pairs gets translated to camel cased vs ignored otherwise.
	// with the removal of expression attributes within XAML, we need to manually resolve a font source from
	// the set of possibly fonts installed on the system.
	[MarkupExtensionReturnType(typeof(Uri))]
	internal class FindFontExtension : MarkupExtension
	{
		public FindFontExtension() {}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Font files are tried in order of preference in the system Fonts folder; each name
			// keeps its leading backslash because it is appended directly to the folder path.
			string fontFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
			string[] fonts = new [] { @"\SEGOEUI.TTF", @"\ARIAL.TTF", @"\TIMES.TTF" };

			foreach (string name in fonts)
			{
				if (File.Exists(fontFolder + name)) return new Uri(fontFolder + name);
			}

			// Null when none of the three files exists.
			return null;
		}
	}
}
