/*
 * Leaf tree node for an assembly component that shows a fixed name, never reports children or
 * expansion, and takes its global transform from its parent node.
 */
using System;

namespace UnifiedGUI.TALLANEX.Model
{
    internal class AssemblyComponentTreeNode: ComponentNode 
    {
        private readonly string _displayName;

        public AssemblyComponentTreeNode(string name, TALLANEXTreeNode owner) : base(owner)
        {
            _displayName = name;
            // A new node starts in the Processing state; `_state` is inherited, since it is not
            // declared here.
            _state = NodeStates.Processing;
        }

        public override string DisplayName
        {
            get
            {
               return _displayName;
            }
        }

        public override bool IsExpanded
        {
            get
            {
                return false;
            }
            set { throw new NotImplementedException();}

        }

        public override bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public override double[] GetGlobalTransform()
        {
            // Returns the parent's transform unchanged, so this node adds no placement of its own.
            return Parent.GetGlobalTransform();
        }
    }
}
