/*
 * Serializable clipboard record that carries a node ID and a copy flag under a custom clipboard
 * format name.
 */
using System;

namespace UnifiedGUI.TALLANEX.Model
{
	[Serializable]
	class ClipNodeData
	{
		public const string CLIPBOARD_FORMAT = "TALLANEX.Node";

		public int ID { get; set; }

		public bool IsCopy { get; set; }
	}
}
