namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// This class will provide function pointers to the respective constructors.  There is ambiguity 
    /// with constructors that have the same signature, other than argument name.  However, you can 
    /// define de 'type of delegate' and then assign the respective constructor, in the respective calling member.
    /// </summary>
    internal static class TreeNodeFactory
    {
        /// <summary>
        /// All parameters are optional, so a node can be created with no model instance attached.
        /// </summary>
        public static TALLANEXTreeNode CreateTreeNode(INameHelper instanceNameHelper = null, INameHelper objectNameHelper = null,
             PSOInstance pso = null, int id = -1, TALLANEXTreeNode parent = null)
        {
            return new TALLANEXTreeNode(instanceNameHelper, objectNameHelper, pso, id, parent);
        }

        public static ExternalFileTreeNode CreateTreeNode(string fileName, TALLANEXTreeNode parent)
        {
            return new ExternalFileTreeNode(fileName, parent);
        }

        /// <summary>
        /// Copies only the two known node types; any other IDXNTreeNode throws.
        /// </summary>
        public static IDXNTreeNode CopyTreeNode(IDXNTreeNode fromNode, TALLANEXTreeNode parent)
        {
            if (fromNode is TALLANEXTreeNode)
            {
                return new TALLANEXTreeNode(fromNode as TALLANEXTreeNode, parent);
            }
            else if (fromNode is ExternalFileTreeNode)
            {
                return new ExternalFileTreeNode(fromNode as ExternalFileTreeNode, parent);
            }
            else
            {
                throw new System.ArgumentException("Invalid type for fromNode");
            }
        }
    }
}
