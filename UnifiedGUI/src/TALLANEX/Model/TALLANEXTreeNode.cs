/*
 * Wraps one PSOInstance as a node in an assembly tree and keeps per-node overrides (instance name,
 * transform) apart from the PSO data until a save rebuilds it. The main constructor loads children
 * recursively through TreeNodeFactory, and the copy constructor clones an existing subtree. When a
 * non-root node is first marked modified, the change climbs the parent chain. On the way it makes
 * a shared instance name unique, and EnsureObjectIsUnique swaps a shared object for a renamed
 * clone. Each parent's visibility, highlight, transparency and selectable flags are recomputed
 * from its children by the Update methods after children change. The two name helpers are handed
 * down to every child node, so reference counts cover the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.Model
{
    public class TALLANEXTreeNode : ComponentNode
    {
        /// <summary>
        /// Key passed to the property service at construction; the value it returns is the
        /// attribute name whose value is shown as the node tip.
        /// </summary>
        private const string TP_NODE_ATTR = "Solrelia.TALLANEX.Attribute";

        private PSOInstance _pso;
        /// <summary>
        /// Reference counts for instance names; IsModified and the name-reference methods use it to
        /// detect and resolve shared names.
        /// </summary>
        private readonly INameHelper _instanceNameHelper;
        /// <summary>
        /// Reference counts for object names; EnsureObjectIsUnique uses it to decide whether the
        /// object must be cloned.
        /// </summary>
        private readonly INameHelper _objectNameHelper;
        /// <summary>
        /// When this is null or whitespace, GenerateNodeTip always yields a null tip.
        /// </summary>
        private readonly string _tipAttribute;

        // Children.
        private readonly ObservableCollection<IDXNTreeNode> _children = new ObservableCollection<IDXNTreeNode>();

        // Flags.
        private readonly int _activityID;
        /// <summary>
        /// Only ever set to true here: in the constructors, AddChild and AddExternalFile.
        /// </summary>
        private bool _isSubAssy;
        private bool _isExpanded;

        // Node tip.
        private string _nodeTip = null;

        // Instance overrides.
        private string _instanceName = null;
        /// <summary>
        /// Null means no override, so Transform falls back to the PSO's own transform.
        /// </summary>
        private double[] _transform = null;

        /// <summary>
        /// With a null pso, no children are loaded and no tip is generated.
        /// </summary>
        public TALLANEXTreeNode(INameHelper instanceNameHelper, INameHelper objectNameHelper, PSOInstance pso, int id, TALLANEXTreeNode parent = null)
            : base(parent)
        {
            _instanceNameHelper = instanceNameHelper;
            _objectNameHelper = objectNameHelper;
            _pso = pso;
            _activityID = id;
            _tipAttribute = ServiceLocator.SolreliaProps.GetProperty(TP_NODE_ATTR);
            if (_pso != null) {
                // A node counts as a sub-assembly if the instance has children or its object has
                // attached files; the Child null check guards only the second test.
                if (_pso.HasChildren() || (_pso.Child != null && _pso.Child.HasAttachedFiles())) {
                    _isSubAssy = true;
                    LoadChildren();
                }
                GenerateNodeTip();
            }
        }

        /// <summary>
        /// Clone constructor: the clone shares the source's name helpers, its PSOInstance and its
        /// transform array, which is assigned and not copied.
        /// </summary>
        public TALLANEXTreeNode(TALLANEXTreeNode node, TALLANEXTreeNode parent)
            : base(parent)
        {
            _instanceNameHelper = node._instanceNameHelper;
            _objectNameHelper = node._objectNameHelper;
            _pso = node._pso;

            _transform = node._transform;
            _isSubAssy = node.IsSubAssy;
            // The flag is set directly, not through IsModified, so no renaming, object cloning or
            // parent propagation runs for the clone.
            if (node.IsModified) {
                _state |= NodeStates.Modified;
            }
            else {
                // The instance-name override is copied only when the source is unmodified.
                _instanceName = node._instanceName;
            }

            if (_pso != null) { // Nothing really needs to be done below here in a clone apart from children instances.
                foreach (var c in node.Children)
                {
                    // Geometry nodes made by AddComponentNode are skipped; every other child is
                    // deep-copied through the factory with this clone as its parent.
                    if (!(c is AssemblyComponentTreeNode))
                        Children.Add(TreeNodeFactory.CopyTreeNode(c, this));
                }

                _isExpanded = node.IsExpanded;
            }
        }

        public override string DisplayName
        {
            // For example, object "Bracket" with instance name "B1" gives "Bracket (B1)"; a blank
            // instance name gives just "Bracket".
            get { return _pso.ObjectName + (string.IsNullOrWhiteSpace(InstanceName) ? "" : " (" + InstanceName + ")"); }
        }

        public override bool IsExpanded
        {
            get { return _isExpanded; }
            set {
                if (value != _isExpanded) {
                    _isExpanded = value;
                    // Expanding recurses up to the root, because each parent's setter does the
                    // same; collapsing leaves the parent alone.
                    if (_isExpanded && Parent != null) { // If this node is expanded, ensure the parent node is as well.
                        Parent.IsExpanded = true;
                    }
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public PSOInstance PSOInstance
        {
            get { return _pso; }
        }

        public string ObjectName
        {
            get { return _pso.ObjectName; }
        }

        public string InstanceName
        {
            get { return _instanceName != null ? _instanceName : _pso.Name; }
            set {
                if (_instanceName != value) {
                    // Setting the PSO's own name clears the override. For example, with PSO name
                    // "A", setting "B" stores "B" and marks the node modified; setting "A"
                    // afterwards stores null, but the node stays modified.
                    _instanceName = _pso.Name == value ? null : value;
                    OnPropertyChanged("DisplayName");
                    if (_instanceName != null) {
                        // IsModified may itself set InstanceName to a unique name. The flag is
                        // already set by then, so that inner call only reaches the
                        // object-uniqueness branch and the recursion stops.
                        IsModified = true;
                    }
                }
            }
        }

        public double[] Transform
        {
            get { return _transform != null ? _transform : _pso.Transform; }
            set {
                // A value equivalent to the PSO transform clears the override instead of storing
                // it.
                _transform = _pso.Transform.IsEquivalent(value) ? null : value;
                if (_transform != null) {
                    IsModified = true;
                }
            }
        }

        public IEnumerable<PSOAttribute> Attributes
        {
            get { return _pso.Attributes; }
        }

        public IEnumerable<PSOAttribute> ObjectAttributes
        {
            // An instance with no object yields an empty sequence rather than null.
            get { return _pso.Child != null ? _pso.Child.Attributes : Enumerable.Empty<PSOAttribute>(); }
        }

        public string NodeTip
        {
            get { return _nodeTip; }
            private set {
                if (_nodeTip != value) {
                    _nodeTip = value;
                    OnPropertyChanged("NodeTip");
                }
            }
        }

        public string File
        {
            get
            {
                // Uses the object's own file when it is not blank; otherwise walks up the
                // ancestors to the first one with a file, and returns null past the root.
                var file = _pso.Child.File;
                if (!string.IsNullOrWhiteSpace(file)) {
                    return file;
                }
                if (Parent == null) {
                    return null;
                }

                return Parent.File;
            }
        }

        public override bool HasChildren
        {
            // True when the PSO has children or when nodes were added to this tree node.
            get { return _pso.HasChildren() || _children.Count > 0; }
        }

        public bool IsSubAssy
        {
            get { return _isSubAssy; }
        }

        public bool IsModified
        {
            get { return _state.HasFlag(NodeStates.Modified); }
            set {
                // Only a real change of the flag does the work below. On the first switch to
                // modified, a non-root node makes a shared instance name unique, makes its object
                // unique and marks its parent modified. Root nodes just set the flag.
                if (_state.HasFlag(NodeStates.Modified) != value) {
                    if (value) {
                        _state |= NodeStates.Modified;
                        if (Parent != null) {
                            if (_instanceNameHelper.IsNameShared(InstanceName)) {
                                InstanceName = _instanceNameHelper.GetUniqueName(InstanceName);
                            }
                            EnsureObjectIsUnique();
                            Parent.IsModified = true;
                        }
                    }
                    else {
                        // Clearing does not propagate to the parent or to the children.
                        _state &= ~NodeStates.Modified;
                    }
                    OnPropertyChanged("IsModified");
                }
                else if (value && Parent != null) {
                    // This case caters for renaming the object.
                    EnsureObjectIsUnique();
                }
            }
        }

        public ObservableCollection<IDXNTreeNode> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// After a save: children first, then this node take the PSO data that was written, so
        /// later saves reuse it, and are marked unmodified.
        /// </summary>
        public void ClearModified()
        {
            // Only modified TALLANEXTreeNode children recurse, so each child's PSO is rebuilt
            // before this node's own PSO is rebuilt from it.
            foreach (var node in _children) {
				if (node is TALLANEXTreeNode && (node as TALLANEXTreeNode).IsModified) {
					(node as TALLANEXTreeNode).ClearModified();
				}
            }
            _pso = TALLANEXTreeNodeExtensions.CreateInstance(this);
            IsModified = false;
        }

        public bool Contains(IDXNTreeNode node)
        {
            return _children.Contains(node);
        }

        public override double[] GetGlobalTransform()
        {
            return GetGlobalTransform(Transform);
        }

        public double[] GetGlobalTransform(double[] localTransform)
        {
            // A root always reports identity, whatever its local transform. For a chain root → A →
            // B, B's global transform is Multiply(Multiply(identity, A local), B local).
            return Parent != null ? MathsService.MultiplyTransforms(Parent.GetGlobalTransform(), localTransform) : UnifiedGUI.TALLANEX.Model.PSOInstance.IdentityMatrix();
        }

        public void AddChild(IDXNTreeNode node)
        {
            // The first added child makes the node a sub-assembly and sets IsLoadedInViewer to
            // false.
            if (!_isSubAssy) {
                _isSubAssy = true;
                IsLoadedInViewer = false;
            }

            _children.Add(node);
            if (node is TALLANEXTreeNode) {
                // Names are registered for the whole added subtree, and selectability is
                // recomputed because the new child may be selectable.
                AddNameReference(node as TALLANEXTreeNode);
                UpdateSelectableState();
            }
            // Marking this node modified also marks every ancestor modified, through the
            // IsModified setter.
            IsModified = true;
        }

        public bool AddExternalFile(string fileName)
        {
            if (!_isSubAssy) {
                _isSubAssy = true;
                IsLoadedInViewer = false;
            }

            // A duplicate file name returns false without adding a node, although the sub-assembly
            // flag above may already have been set.
            foreach (var n in _children) {
                if (n is ExternalFileTreeNode && (n as ExternalFileTreeNode).FileName == fileName) {
                    return false;
                }
            }

            _children.Add(TreeNodeFactory.CreateTreeNode(fileName, this));
            IsModified = true;
            return true;
        }

        public IComponentNode AddComponentNode()
        {
            // The geometry node goes in at index 0, and the insert runs through the dispatcher's
            // Invoke. The node is not marked modified.
            IComponentNode node = new AssemblyComponentTreeNode(_pso.ObjectName + " (geometry)", this);
            ServiceLocator.Dispatcher.Invoke(new Action(() => _children.Insert(0, node)));
            return node;
        }

        public bool RemoveChildNode(IDXNTreeNode node)
        {
            // After a successful removal, the aggregate states are recomputed, since the removed
            // child may have decided them.
            var removed = _children.Remove(node);
            if (removed) {
                if (node is TALLANEXTreeNode) {
                    RemoveNameReference(node as TALLANEXTreeNode);
                    UpdateHighlightState();
                    UpdateTransparencyState();
                    UpdateSelectableState();
                    UpdateVisibleState();
                }
                IsModified = true;
            }

            return removed;
        }

        private void LoadChildren()
        {
            // Instance children become tree nodes through the factory, with the shared helpers,
            // activity ID and this node as parent; attached files are added after them as file
            // nodes.
            foreach (var c in _pso.Child.Children) {
                _children.Add(TreeNodeFactory.CreateTreeNode(_instanceNameHelper, _objectNameHelper, c, _activityID, this));
            }

            foreach (var file in _pso.Child.AttachedFiles) {
                _children.Add(TreeNodeFactory.CreateTreeNode(file, this));
            }
        }

        public bool HasAncestor(int id)
        {
            // Starts from the parent, so the node's own ID never matches; the result is true only
            // when some ancestor has the given ID.
            var node = Parent;
            while (node != null && node.ID != id) {
                node = node.Parent;
            }

            return node != null;
        }

        public void UpdateVisibleState()
        {
            // Returns a three-state result over component children only. Null means any child is
            // null or the children are mixed; true means all are visible; false means all are
            // hidden or there are no component children. For example, children true, false give
            // null.
            var visibleNode = false;
            var hiddenNode = false;
            foreach (var child in _children)
            {
                if (child is IComponentNode)
                {
                    if (((IComponentNode)child).IsVisible == null) {
                        IsVisible = null;
                        return;

                    } else if (((IComponentNode)child).IsVisible == true) {
                        if (hiddenNode) {
                            IsVisible = null;
                            return;
                        }
                        visibleNode = true;

                    } else if (((IComponentNode)child).IsVisible == false) {
                        if (visibleNode) {
                            IsVisible = null;
                            return;
                        }
                        hiddenNode = true;
                    } 
                }
            }
            IsVisible = visibleNode;
        }

        /// <summary>
        /// Highlighted only if at least one component child is highlighted and no non-highlighted
        /// selectable child exists; a mix gives false. Non-selectable, non-highlighted children are
        /// ignored.
        /// </summary>
        public void UpdateHighlightState()
        {
            var highlightNode = false;
            var normalSelectableNode = false;
            foreach (var child in _children)
            {
                if (child is IComponentNode)
                {
                    if (((IComponentNode) child).IsHighlighted) {
                        if (normalSelectableNode) {
                            IsHighlighted = false;
                            return;
                        }
                        highlightNode = true;

                    } else if (((IComponentNode) child).IsSelectable) {
                        if (highlightNode) {
                            IsHighlighted = false;
                            return;
                        }
                        normalSelectableNode = true;
                    } 
                }
            }
            IsHighlighted = highlightNode && !normalSelectableNode;
        }

        /// <summary>
        /// Same rule as the highlight: transparent only when there are transparent children and no
        /// non-transparent selectable child; a mix gives false.
        /// </summary>
        public void UpdateTransparencyState()
        {
            var transparentNode = false;
            var nonTransparentNode = false;
            foreach (var child in _children)
            {
                if (child is IComponentNode)
                {
                    if (((IComponentNode)child).IsTransparent)
                    {
                        if (nonTransparentNode)
                        {
                            IsTransparent = false;
                            return;
                        }
                        transparentNode = true;
                    }
                    else if (((IComponentNode)child).IsSelectable)
                    {
                        if (transparentNode)
                        {
                            IsTransparent = false;
                            return;
                        }
                        nonTransparentNode = true;
                    }
                }
            }
            IsTransparent = transparentNode;
        }

        /// <summary>
        /// True as soon as any component child is selectable; no children gives false.
        /// </summary>
        public void UpdateSelectableState()
        {
            foreach (var child in _children) {
                if (child is IComponentNode && ((IComponentNode)child).IsSelectable) {
                    IsSelectable = true;
                    return;
                }
            }
            IsSelectable = false;
        }

        public void AddAttribute(PSOAttribute item)
        {
            _pso.Attributes.Add(item);
            // The tip is regenerated only when the added attribute is the configured tip
            // attribute.
            if (item.Name == _tipAttribute) {
                GenerateNodeTip();
            }
        }

        public void RemoveAttribute(PSOAttribute item)
        {
            _pso.Attributes.Remove(item);
            if (item.Name == _tipAttribute) {
                // Writes the field directly, so no NodeTip change notification is raised. The tip
                // is cleared even if the object still carries a matching attribute.
                _nodeTip = null;
            }
        }

        private void AddNameReference(TALLANEXTreeNode node)
        {
            // Adds one reference for the node's current instance name, then recurses through its
            // TALLANEXTreeNode descendants; RemoveNameReference mirrors this.
            _instanceNameHelper.AddReference(node.InstanceName);
            if (node.HasChildren) {
                foreach (var child in node.Children) {
                    if (child is TALLANEXTreeNode) {
                        AddNameReference(child as TALLANEXTreeNode);
                    }
                }
            }
        }

        private void RemoveNameReference(TALLANEXTreeNode node)
        {
            _instanceNameHelper.RemoveReference(node.InstanceName);
            if (node.HasChildren) {
                foreach (var child in node.Children) {
                    if (child is TALLANEXTreeNode) {
                        RemoveNameReference(child as TALLANEXTreeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the object name is shared. The node then gets a new PSOInstance with the
        /// same instance name and attributes, plus a new object with a unique name, and it stops
        /// sharing the old object.
        /// </summary>
        private void EnsureObjectIsUnique()
        {
            if (_objectNameHelper.IsNameShared(ObjectName)) {
                var newInstance = new PSOInstance(InstanceName);

                // If the transform isn't an identity matrix, 
                // copy it to the new instance before cloning the object
                if (!Transform.IsIdentityMatrix() || !Transform.IsPositionAtOrigin()) {
                    newInstance.SetTransform(Transform);
                }

                foreach (var attr in _pso.Attributes) {
                    newInstance.Attributes.Add(attr);
                }

                // Clone the object
                var newObject = new PSOObject(_objectNameHelper.GetUniqueName(PSOInstance.Child.Name));
                // The cached geometry file ("_geom" added for a sub-assembly, as the viewer load
                // reads it) is copied under the new object name. An existing target is never
                // overwritten. A failed copy is logged and the clone goes ahead without geometry.
                var geom = IsSubAssy ? "_geom" : "";
                // Cache paths are keyed by the activity ID and the object name, plus the "_geom"
                // suffix for a sub-assembly.
                var origFile = ServiceLocator.Cache.GetComponentFile(_activityID, PSOInstance.Child.Name + geom);
                if (System.IO.File.Exists(origFile)) {
                    var newFile = ServiceLocator.Cache.GetComponentFile(_activityID, newObject.Name + geom);
                    if (!System.IO.File.Exists(newFile)) {
                        try {
                            System.IO.File.Copy(origFile, newFile);
                        } catch (Exception ex) {
                            ServiceLocator.Log.Exception("Failed to copy component file: " + ObjectName, ex);
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(PSOInstance.Child.File)) {
                    // The object's own file is non-blank here, so File returns that file, not one
                    // inherited from an ancestor.
                    newObject.File = File;
                }
                foreach (var attr in PSOInstance.Child.Attributes) {
                    newObject.Attributes.Add(attr);
                }

                // Attach the new object to the instance
                newInstance.Child = newObject;
                // From here on, this node's edits go to the clone and not to the object other
                // instances share.
                _pso = newInstance;
                OnPropertyChanged("ObjectName");
                OnPropertyChanged("DisplayName");
            }
        }

        private void GenerateNodeTip()
        {
            string tip = null;

            // Instance attributes are checked before object attributes, and the first match wins,
            // formatted as "Name: Value". For example, tip attribute "Part No" found only on the
            // object with value "42" gives "Part No: 42".
            if (!string.IsNullOrWhiteSpace(_tipAttribute)) {
                // There are two places to check - An attribute of the instance...
                foreach (var attr in _pso.Attributes) {
                    if (attr.Name == _tipAttribute) {
                        tip = attr.Name + ": " + attr.Value;
                        break;
                    }
                }
                // ...or an attribute of the object.
                if (tip == null && _pso.Child != null) {
                    foreach (var attr in _pso.Child.Attributes) {
                        if (attr.Name == _tipAttribute) {
                            tip = attr.Name + ": " + attr.Value;
                            break;
                        }
                    }
                }
            }
            
            NodeTip = tip;
        }
    }
}
