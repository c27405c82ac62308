/*
 * Converts a TALLANEXTreeNode hierarchy back into a PSOObject graph, either whole or filtered for
 * export. The whole conversion reuses the original PSO objects and instances of unmodified nodes
 * and rebuilds only modified ones. The filtered export builds new objects. GetStartRoot picks
 * where to begin, HasDescendantsToExport prunes branches with nothing marked, and a name-keyed
 * store makes each object appear once however many instances use it.
 */
using System.Collections.Generic;
using System.IO;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.Model
{
    internal static class TALLANEXTreeNodeExtensions
    {
        #region Methods

        public static PSOObject ConvertToPSOObject(this TALLANEXTreeNode root)
        {
            return CreateObject(root);
        }

        public static PSOObject ExportToPSOObject(this TALLANEXTreeNode root, ExportNodeOption nodeOption, bool isAssemblySpace, int[] ids, PSOAttribute readCode)
        {
            // With every node exported, local transforms and no id filter, the export is the same
            // as a plain conversion, so the reuse path is taken.
            if (nodeOption == ExportNodeOption.AllNodes && !isAssemblySpace && ids == null)
            {
                return ConvertToPSOObject(root);
            }
            return ExportObject(GetStartRoot(root, nodeOption, ids),
                nodeOption,
                new Dictionary<string, PSOObject>(),
                isAssemblySpace,
                ids,
                readCode);
        }

        private static PSOObject CreateObject(TALLANEXTreeNode node)
        {
            PSOObject psoObject;
            // An unmodified node returns its original object, so the result shares objects with
            // the tree's PSO data.
            if (node.IsModified)
            {
                psoObject = new PSOObject(node.PSOInstance.Child.Name);
                if (!string.IsNullOrWhiteSpace(node.PSOInstance.Child.File))
                {
                    // The file is taken from the node, but only when the original object had one.
                    psoObject.File = node.File;
                }

                foreach (var child in node.Children)
                {
                    if (child is TALLANEXTreeNode)
                    {
						if ((child as TALLANEXTreeNode).IsModified)
						{
							psoObject.Children.Add(CreateInstance(child as TALLANEXTreeNode));
						}
						else
						{
							// An unchanged child keeps its original instance, with its transform
							// and attributes.
							psoObject.Children.Add((child as TALLANEXTreeNode).PSOInstance);
						}
                    }
                    else if (child is ExternalFileTreeNode)
                    {
						// File nodes become attached files on the object rather than child
						// instances.
						psoObject.AttachFile((child as ExternalFileTreeNode).FileName);
                    }
                }

                foreach (PSOAttribute a in node.PSOInstance.Child.Attributes)
                {
                    psoObject.Attributes.Add(a);
                }
            }
            else
            {
                psoObject = node.PSOInstance.Child;
            }
            return psoObject;
        }

        internal static PSOInstance CreateInstance(TALLANEXTreeNode node)
        {
            PSOInstance psoInstance;
            if (node.IsModified)
            {
                psoInstance = new PSOInstance(node.InstanceName);
                // A transform is stored only when it is not identity or not at the origin, so an
                // untransformed instance carries none.
                if (!TransformExtensions.IsIdentityMatrix(node.Transform) || !TransformExtensions.IsPositionAtOrigin(node.Transform))
                {
                    psoInstance.SetTransform(node.Transform);
                }
                psoInstance.Child = CreateObject(node);

                foreach (PSOAttribute a in node.PSOInstance.Attributes)
                {
                    psoInstance.Attributes.Add(a);
                }
            }
            else
            {
                psoInstance = node.PSOInstance;
            }
            return psoInstance;
        }

        private static PSOObject ExportObject(TALLANEXTreeNode node,
            ExportNodeOption nodeOption,
            IDictionary<string, PSOObject> objStore,
            bool isAssemblySpace,
            int[] ids,
            PSOAttribute readCode)
        {
            PSOObject psoObject = null;
            // Only the start root is built with an empty store, so in assembly space just its
            // direct child instances get global transforms; deeper levels stay relative to their
            // parent.
            bool useGlobalTransform = isAssemblySpace && objStore.Count == 0;
            bool readCodeAdded = false;

            string nodeName = node.PSOInstance.Child.Name;
            // A name already exported returns the same object, so a shared object appears once and
            // keeps the filtering from its first visit.
            if (objStore.ContainsKey(nodeName))
            {
                return objStore[nodeName];
            }

            psoObject = new PSOObject(nodeName);
            // readCode goes only on the start root's object; the source's TS_ATTR_READ_LEG_CODE
            // attribute is then skipped below, so it is not added twice.
            if (objStore.Count == 0 && readCode != null)
            {
                psoObject.Attributes.Add(readCode);
                readCodeAdded = true;
            }

            // The object is registered before its children are built, so a descendant with the
            // same name resolves to this object instead of recursing again.
            objStore.Add(nodeName, psoObject);

            if (!string.IsNullOrWhiteSpace(node.PSOInstance.Child.File))
            {
                psoObject.File = node.File;
            }

            foreach (var child in node.Children)
            {
                // Only tree-node children with something marked at or below them are exported;
                // file nodes are not carried over here.
                if (child is TALLANEXTreeNode &&
                    HasDescendantsToExport(child as TALLANEXTreeNode, nodeOption, ids))
                {
                    psoObject.Children.Add(ExportInstance(child as TALLANEXTreeNode, nodeOption, useGlobalTransform, objStore, isAssemblySpace, ids));
                }
            }

            foreach (PSOAttribute a in node.PSOInstance.Child.Attributes)
            {
                if (a.Name != "TS_ATTR_READ_LEG_CODE" || !readCodeAdded)
                {
                    psoObject.Attributes.Add(a);
                }
            }
            return psoObject;
        }

        private static PSOInstance ExportInstance(TALLANEXTreeNode node,
            ExportNodeOption nodeOption,
            bool useGlobalTransform,
            IDictionary<string, PSOObject> objStore,
            bool isAssemblySpace,
            int[] ids)
        {
            var psoInstance = new PSOInstance(node.InstanceName);

            PSOAttribute readCode = null;

            // In assembly space we need to use the doubles for transforms as the SetTransform with
            // an array will convert the transform to single precision float
            if (useGlobalTransform)
            {
                var trans = node.GetGlobalTransform();
                if (!TransformExtensions.IsIdentityMatrix(trans) || !TransformExtensions.IsPositionAtOrigin(trans))
                {
                    psoInstance.SetTransform(trans);
                }
            }
            else
            {
                if (!TransformExtensions.IsIdentityMatrix(node.Transform) || !TransformExtensions.IsPositionAtOrigin(node.Transform))
                {
                    psoInstance.SetTransform(node.Transform);
                }
            }
            psoInstance.Child = ExportObject(node, nodeOption, objStore, isAssemblySpace, ids, readCode);

            foreach (PSOAttribute a in node.PSOInstance.Attributes)
            {
                psoInstance.Attributes.Add(a);
            }
            return psoInstance;
        }

        /// <summary>
        /// Descends while the current node is unmarked and exactly one child branch holds marked
        /// nodes. Example: for root, A, B in a chain with only B marked, the result is A, so B is
        /// still exported as an instance under A with its transform. Two marked branches stop at
        /// their common parent.
        /// </summary>
        private static TALLANEXTreeNode GetStartRoot(TALLANEXTreeNode node,
                ExportNodeOption nodeOption,
                int[] ids)
        {
            if (IsNodeMarkedForExport(node, nodeOption, ids))
            {
                return node;
            }

            TALLANEXTreeNode childExport = null;
            foreach (var child in node.Children)
            {
                if (child is TALLANEXTreeNode && HasDescendantsToExport(child as TALLANEXTreeNode, nodeOption, ids))
                {
                    if (childExport == null)
                    {
                        childExport = child as TALLANEXTreeNode;
                    }
                    else
                    {
                        return node;
                    }
                }
            }

            if (childExport != null)
            {
                if (IsNodeMarkedForExport(childExport, nodeOption, ids))
                {
                    return node;
                }
                return GetStartRoot(childExport, nodeOption, ids);
            }

            return node;
        }

        private static bool HasDescendantsToExport(TALLANEXTreeNode node,
                ExportNodeOption nodeOption,
                int[] ids)
        {
            // Depth-first: returns true as soon as this node or any descendant is marked.
            if (IsNodeMarkedForExport(node, nodeOption, ids))
            {
                return true;
            }

            foreach (var child in node.Children)
            {
                if (child is TALLANEXTreeNode && HasDescendantsToExport(child as TALLANEXTreeNode, nodeOption, ids))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsNodeMarkedForExport(TALLANEXTreeNode node,
                ExportNodeOption nodeOption,
                int[] ids)
        {
            // An id list overrides nodeOption: only listed ids count, even when the option is
            // AllNodes.
            if (ids != null)
            {
                for (var i = 0; i < ids.Length; i += 1)
                {
                    if (ids[i] == node.ID)
                    {
                        return true;
                    }
                }
                return false;
            }
            else if (nodeOption == ExportNodeOption.VisibleNodes)
            {
                // A node counts unless IsVisible is false.
                if (node.IsVisible != false)
                {
                    return true;
                }
            }
            else if (nodeOption == ExportNodeOption.HighlightedNodes)
            {
                if (node.IsHighlighted)
                {
                    return true;
                }
            }
            else
            {
                // AllNodes, and any other option, marks every node.
                return true;
            }
            return false;
        }
        #endregion
    }
}
