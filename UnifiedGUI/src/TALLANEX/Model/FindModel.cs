/*
 * Searches a tree of TALLANEX nodes for text in node names, attribute names or attribute values,
 * either stepping to the next or previous match with wraparound or collecting every match. It also
 * keeps a sorted list of attribute names for the single-property value filter. The find methods
 * take the root from the searchable tree, walk it in pre-order (forward) or reverse pre-order
 * (backward), and hand each hit back through SearchResult. The last text and hit are remembered,
 * so repeating a search continues from where it stopped. SetRoot starts a thread-pool build of the
 * name list, coordinated with any build already running through a manual-reset event and a cancel
 * flag. IsNoMatch latches after a failed search and blocks CanSearch until the text or an option
 * changes in a way that could produce a match.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using UnifiedGUI.Framework;
using UnifiedGUI.Services;


namespace UnifiedGUI.TALLANEX.Model
{
   /// <summary>
   /// Search options persist through ServiceLocator.Property under the TALLANEX.* keys, so each checkbox
   /// setter writes its value back and the constructor restores it.
   /// </summary>
   class FindModel : PropertyNotifyBase, IFindModel
   {
      /// <summary>
      /// Milliseconds SetRoot waits for a cancelled property-name build to finish before starting
      /// the next one.
      /// </summary>
      private const int EVENT_TIMEOUT = 1000;
      private const string TALLANEX_SEARCH_NODE_NAMES = "TALLANEX.SearchNodeNames";
      private const string TALLANEX_SEARCH_PROPERTY_NAMES = "TALLANEX.SearchPropertyNames";
      private const string TALLANEX_SEARCH_PROPERTY_VALUES = "TALLANEX.SearchPropertyValues";
      private const string TALLANEX_SEARCH_ALL_PROPERTIES = "TALLANEX.SearchAllProperties";
      private const string TALLANEX_SEARCH_PROPERTY_NAME = "TALLANEX.SearchPropertyName";
      private const string TALLANEX_SEARCH_MATCH_CASE = "TALLANEX.SearchMatchCase";


      public FindModel(ISearchableTree searchTree)
      {
         _searchTree = searchTree;

         _isSearchingNodeNames = ServiceLocator.Property.Get(TALLANEX_SEARCH_NODE_NAMES, true);
         _isSearchingPropertyNames = ServiceLocator.Property.Get(TALLANEX_SEARCH_PROPERTY_NAMES, false);
         _isSearchingPropertyValues = ServiceLocator.Property.Get(TALLANEX_SEARCH_PROPERTY_VALUES, false);
         _isSearchingAllProperties = ServiceLocator.Property.Get(TALLANEX_SEARCH_ALL_PROPERTIES, true);
         _propertyName = ServiceLocator.Property.Get(TALLANEX_SEARCH_PROPERTY_NAME, string.Empty);
         _isCaseMatched = ServiceLocator.Property.Get(TALLANEX_SEARCH_MATCH_CASE, false);
      }



      #region IFindModel members

      /// <summary>
      /// Changing the text clears IsNoMatch, so a miss on old text does not keep CanSearch false;
      /// no change event is raised for Text itself.
      /// </summary>
      public string Text
      {
         get
         {
            return _text;
         }
         set
         {
            _text = value;
            IsNoMatch = false;
         }
      }

      /// <summary>
      /// Each search-mode setter persists its value at once, but only turning a mode on clears
      /// IsNoMatch, because turning one off can only narrow the search and an earlier miss stays a
      /// miss.
      /// </summary>
      public bool IsSearchingNodeNames
      {
         get
         {
            return _isSearchingNodeNames;
         }
         set
         {
            _isSearchingNodeNames = value;
            ServiceLocator.Property.Set(TALLANEX_SEARCH_NODE_NAMES, _isSearchingNodeNames);

            if (value)
            {
               IsNoMatch = false;
            }
         }
      }

      public bool IsSearchingPropertyNames
      {
         get
         {
            return _isSearchingPropertyNames;
         }
         set
         {
            _isSearchingPropertyNames = value;
            ServiceLocator.Property.Set(TALLANEX_SEARCH_PROPERTY_NAMES, _isSearchingPropertyNames);

            if (value)
            {
               IsNoMatch = false;
            }
         }
      }

      public bool IsSearchingPropertyValues
      {
         get
         {
            return _isSearchingPropertyValues;
         }
         set
         {
            _isSearchingPropertyValues = value;
            ServiceLocator.Property.Set(TALLANEX_SEARCH_PROPERTY_VALUES, _isSearchingPropertyValues);

            if (value)
            {
               IsNoMatch = false;
            }
         }
      }

      /// <summary>
      /// Going from one named property to all properties widens value matching, which is why
      /// setting true clears IsNoMatch.
      /// </summary>
      public bool IsSearchingAllProperties
      {
         get
         {
            return _isSearchingAllProperties;
         }
         set
         {
            _isSearchingAllProperties = value;
            ServiceLocator.Property.Set(TALLANEX_SEARCH_ALL_PROPERTIES, _isSearchingAllProperties);

            if (value)
            {
               IsNoMatch = false;
            }
         }
      }

      public IEnumerable<string> PropertyNames
      {
         get
         {
            return _propertyNames;
         }
      }

      /// <summary>
      /// Unlike the checkbox setters, only a real change persists the name and clears IsNoMatch;
      /// the setter raises no change event, so BuildPropertyList raises it after assigning.
      /// </summary>
      public string PropertyName
      {
         get
         {
            return _propertyName;
         }
         set
         {
            if (_propertyName != value)
            {
               _propertyName = value;
               ServiceLocator.Property.Set(TALLANEX_SEARCH_PROPERTY_NAME, _propertyName);
               IsNoMatch = false;
            }
         }
      }

      public bool IsCaseMatched
      {
         get
         {
            return _isCaseMatched;
         }
         set
         {
            _isCaseMatched = value;
            ServiceLocator.Property.Set(TALLANEX_SEARCH_MATCH_CASE, _isCaseMatched);

            // Inverted test: turning case matching off is what widens matches, so that is the case
            // that clears IsNoMatch.
            if (!value)
            {
               IsNoMatch = false;
            }
         }
      }

      /// <summary>
      /// Set true by FindNode or FindAll after a miss; this is the only setter in the class that
      /// raises its own change event.
      /// </summary>
      public bool IsNoMatch
      {
         get
         {
            return _isNoMatch;
         }
         private set
         {
            _isNoMatch = value;
            OnPropertyChanged("IsNoMatch");
         }
      }

      /// <summary>
      /// Passing the same root again does nothing, so a repeated call does not restart the
      /// property-name build.
      /// </summary>
      public void SetRoot(TALLANEXTreeNode root)
      {
         // New search if root node has changed
         if (!ReferenceEquals(root, _root))
         {
            _root = root;
            // Forgetting the previous text makes the next find start from the root instead of
            // continuing from a node of the old tree.
            _previousSearchText = string.Empty;

            if (_root == null)
            {
               // A build still running for the old root is cancelled, so its names don't come back.
               _cancelBuild = true;
               _propertyNames.Clear();
               OnPropertyChanged("PropertyNames");
            }
            else
            {
               // The event is signalled while no build runs, so a 1 ms wait shows whether an
               // earlier build is still walking an older tree.
               if (!_buildPropertyListEvent.WaitOne(1))
               {
                  // The running build polls this flag and returns early; its finally block sets
                  // the event, ending the wait below.
                  _cancelBuild = true;

                  if (!_buildPropertyListEvent.WaitOne(EVENT_TIMEOUT))
                  {
                     // After the 1000 ms time-out the code goes on and starts the new build
                     // regardless.
                     ServiceLocator.Log.Debug("Time-out waiting for property list builder");
                  }
               }

               // Clearing the flag and resetting the event before queuing lets the new build run
               // uncancelled and marks it as running for later SetRoot calls.
               _cancelBuild = false;
               _buildPropertyListEvent.Reset();

               // The build runs on a thread-pool thread, so its PropertyNames and PropertyName
               // notifications come from that thread.
               ThreadPool.QueueUserWorkItem(t => BuildPropertyList(root));
            }
         }
      }

      public bool CanSearch()
      {
         // A latched miss, blank text, or all three search modes off disables searching;
         // IsSearchingAllProperties only picks which values are searched and is not checked.
         return !_isNoMatch && !string.IsNullOrWhiteSpace(_text) && (_isSearchingNodeNames || _isSearchingPropertyNames || _isSearchingPropertyValues);
      }

      public void FindNext()
      {
         FindNode(true);
      }

      public void FindPrevious()
      {
         FindNode(false);
      }

      /// <summary>
      /// Collects matches in pre-order below the StartSearch root and hands the array to the tree
      /// even when empty; it leaves the FindNext position untouched.
      /// </summary>
      public void FindAll()
      {
         var nodes = new List<TALLANEXTreeNode>();

         SearchAllNodes(_searchTree.StartSearch(), nodes);
         _searchTree.SearchResult(nodes.ToArray());

         if (nodes.Count == 0)
         {
            IsNoMatch = true;
         }
      }

      private void FindNode(bool isForward)
      {
         // The root is fetched on every search, so a changed tree resets continuation just as
         // SetRoot does.
         var root = _searchTree.StartSearch();

         if (!ReferenceEquals(root, _root))
         {
            _root = root;
            _previousSearchText = string.Empty;
         }

         TALLANEXTreeNode node;

         // Same text as last time continues from the previous hit; new text restarts from the
         // root, so searching "pump" twice gives the second match, while changing to "pumps" gives
         // the first.
         if (_previousSearchText == _text)
         {
            node = isForward ? SearchNextNode(_previousSearchNode) : SearchPreviousNode(_previousSearchNode);
         }
         else
         {
            _previousSearchText = _text;
            node = isForward ? SearchNextNode() : SearchPreviousNode();
         }

         // The result, null included, is reported and remembered; a null previous node makes the
         // next same-text search start from the root again.
         _searchTree.SearchResult(node);
         _previousSearchNode = node;

         if (node == null)
         {
            IsNoMatch = true;
         }
      }

      /// <summary>
      /// Pre-order successor: first the current node's own subtree, then later siblings and their
      /// subtrees up through each ancestor, then a wrap to the first match under the root.
      /// SearchForNextNode tests only descendants, so the wrap never matches _root itself.
      /// </summary>
      private TALLANEXTreeNode SearchNextNode(TALLANEXTreeNode node = null)
      {
         if (node != null)
         {
            TALLANEXTreeNode nextNode = SearchForNextNode(node);

            if (nextNode != null)
            {
               return nextNode;
            }

            nextNode = SearchNextParent(node);

            if (nextNode != null)
            {
               return nextNode;
            }
         }

         return SearchForNextNode(_root);
      }

      /// <summary>
      /// In reverse pre-order a node's own subtree comes after it, so it is skipped; the search
      /// climbs through earlier siblings and ancestors, then wraps to the last match under the
      /// root.
      /// </summary>
      private TALLANEXTreeNode SearchPreviousNode(TALLANEXTreeNode node = null)
      {
         if (node != null)
         {
            TALLANEXTreeNode prevNode = SearchPreviousParent(node);

            if (prevNode != null)
            {
               return prevNode;
            }
         }

         return SearchForPreviousNode(_root);
      }

      /// <summary>
      /// A child is tested before its subtree, so the first hit is the earliest pre-order match
      /// below the node; children that are not TALLANEXTreeNode are skipped together with
      /// everything under them.
      /// </summary>
      private TALLANEXTreeNode SearchForNextNode(TALLANEXTreeNode node)
      {
         foreach (var child in node.Children)
         {
            if (child is TALLANEXTreeNode)
            {
               if (IsNodeMatched(child as TALLANEXTreeNode))
               {
                  return (TALLANEXTreeNode)child;
               }

               var searchNode = SearchForNextNode((TALLANEXTreeNode)child);

               if (searchNode != null)
               {
                  return searchNode;
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Mirror image of SearchForNextNode: children from last to first, each subtree before the
      /// child itself, so the first hit is the last match in pre-order.
      /// </summary>
      private TALLANEXTreeNode SearchForPreviousNode(TALLANEXTreeNode node)
      {
         for (int n = node.Children.Count - 1; n >= 0; n--)
         {
            var child = node.Children[n];
            
            if (child is TALLANEXTreeNode)
            {
               var searchNode = SearchForPreviousNode((TALLANEXTreeNode)child);

               if (searchNode != null)
               {
                  return searchNode;
               }

               if (IsNodeMatched(child as TALLANEXTreeNode))
               {
                  return (TALLANEXTreeNode)child;
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Appends in the same pre-order that FindNext steps through.
      /// </summary>
      private void SearchAllNodes(TALLANEXTreeNode node, List<TALLANEXTreeNode> nodes)
      {
         foreach (var child in node.Children)
         {
            if (child is TALLANEXTreeNode)
            {
               if (IsNodeMatched(child as TALLANEXTreeNode))
               {
                  nodes.Add((TALLANEXTreeNode)child);
               }

               SearchAllNodes((TALLANEXTreeNode)child, nodes);
            }
         }
      }

      /// <summary>
      /// Example: with root R over A (children A1, A2) and B, starting at A1 this tests A2 and its
      /// subtree, then recurses with A and tests B and its subtree. It returns null once a node
      /// without a parent is reached.
      /// </summary>
      private TALLANEXTreeNode SearchNextParent(TALLANEXTreeNode node)
      {
         var parent = node.Parent;

         if (parent != null)
         {
            // Siblings up to and including the node itself are skipped; only those after it are
            // searched.
            bool nodeNotPassed = true;
            
            foreach (var child in parent.Children)
            {
               if (child is TALLANEXTreeNode)
               {
                  if (!nodeNotPassed)
                  {
                     if (IsNodeMatched(child as TALLANEXTreeNode))
                     {
                        return (TALLANEXTreeNode)child;
                     }

                     var searchNode = SearchForNextNode((TALLANEXTreeNode)child);

                     if (searchNode != null)
                     {
                        return searchNode;
                     }
                  }
                  else if (ReferenceEquals(child, node))
                  {
                     nodeNotPassed = false;
                  }
               }
            }

            return SearchNextParent(parent);
         }

         return null;
      }

      /// <summary>
      /// In the same tree, starting at B this tests A2, A1 and then A (each subtree before its
      /// root), then R as B's parent, before climbing further.
      /// </summary>
      private TALLANEXTreeNode SearchPreviousParent(TALLANEXTreeNode node)
      {
         var parent = node.Parent;

         if (parent != null)
         {
            bool nodeNotPassed = true;
            
            for (int n = parent.Children.Count - 1; n >= 0; n--)
            {
               var child = parent.Children[n];

               if (child is TALLANEXTreeNode)
               {
                  if (!nodeNotPassed)
                  {
                     var searchNode = SearchForPreviousNode((TALLANEXTreeNode)child);

                     if (searchNode != null)
                     {
                        return searchNode;
                     }

                     if (IsNodeMatched(child as TALLANEXTreeNode))
                     {
                        return (TALLANEXTreeNode)child;
                     }
                  }
                  else if (ReferenceEquals(child, node))
                  {
                     nodeNotPassed = false;
                  }
               }
            }

            // A parent precedes all its children in pre-order, so it is the next candidate once
            // earlier siblings are used up.
            if (IsNodeMatched(parent))
            {
               return parent;
            }

            return SearchPreviousParent(parent);
         }

         return null;
      }

      /// <summary>
      /// Any enabled criterion is enough. Names and values are searched in both Attributes and
      /// ObjectAttributes; with IsSearchingAllProperties off, only attributes whose Name equals
      /// PropertyName exactly (case-sensitive) have their values tested.
      /// </summary>
      private bool IsNodeMatched(TALLANEXTreeNode node)
      {
         if (_isSearchingNodeNames && ContainsText(node.ObjectName))
         {
            return true;
         }

         if (_isSearchingPropertyNames)
         {
            foreach (var attribute in node.Attributes)
            {
               if (ContainsText(attribute.Name))
               {
                  return true;
               }
            }

            foreach (var attribute in node.ObjectAttributes)
            {
               if (ContainsText(attribute.Name))
               {
                  return true;
               }
            }
         }

         if (_isSearchingPropertyValues)
         {
            if (_isSearchingAllProperties)
            {
               foreach (var attribute in node.Attributes)
               {
                  if (ContainsText(attribute.Value))
                  {
                     return true;
                  }
               }

               foreach (var attribute in node.ObjectAttributes)
               {
                  if (ContainsText(attribute.Value))
                  {
                     return true;
                  }
               }
            }
            else
            {
               foreach (var attribute in node.Attributes)
               {
                  if (attribute.Name == _propertyName &&
                     ContainsText(attribute.Value))
                  {
                     return true;
                  }
               }

               foreach (var attribute in node.ObjectAttributes)
               {
                  if (attribute.Name == _propertyName &&
                      ContainsText(attribute.Value))
                  {
                     return true;
                  }
               }
            }
         }

         return false;
      }

      private bool ContainsText(string item)
      {
         // Substring test: "Valve" contains "val" when case is ignored (IndexOf returns 0), but
         // not with case matching on (-1).
         return item.IndexOf(_text, _isCaseMatched ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
      }

      private void BuildPropertyList(TALLANEXTreeNode root)
      {
         try
         {
            // The selection is read before the list is emptied, so it can be kept if the new tree
            // still has that name.
            string selectedPropertyName = _propertyName;

            _propertyNames.Clear();
            OnPropertyChanged("PropertyNames");

            _propertyNameBulder.Clear();
            ExtractPropertyNames(root);

            // A cancelled build publishes nothing, which leaves the list cleared above empty.
            if (!_cancelBuild)
            {
               // A new set is published instead of refilling the old one, sorted by the default
               // string comparer.
               _propertyNames = new SortedSet<string>(_propertyNameBulder);
               OnPropertyChanged("PropertyNames");

               _propertyNameBulder.Clear();

               if (_propertyNames.Contains(selectedPropertyName))
               {
                  PropertyName = selectedPropertyName;
               }
               else
               {
                  // Otherwise the first name in sort order is picked; for an empty list Min yields
                  // null.
                  PropertyName = _propertyNames.Min;
               }

               // Raised here because the PropertyName setter never notifies, and the value may not
               // have changed at all.
               OnPropertyChanged("PropertyName");
            }
         }
         finally
         {
            // Runs even when extraction throws, so the event is always set again and a waiting
            // SetRoot is released.
            _cancelBuild = false;
            _buildPropertyListEvent.Set();
         }
      }

      private void ExtractPropertyNames(TALLANEXTreeNode node)
      {
         // Pre-order walk adding each distinct attribute name; the flag is checked before every
         // attribute and child and after each recursion, so a cancel stops the whole walk quickly.
         if (_cancelBuild)
         {
            return; // Abort
         }

         foreach (var attribute in node.Attributes)
         {
            if (_cancelBuild)
            {
               return; // Abort
            }

            if (!_propertyNameBulder.Contains(attribute.Name))
            {
               _propertyNameBulder.Add(attribute.Name);
            }
         }

         foreach (var attribute in node.ObjectAttributes)
         {
            if (_cancelBuild)
            {
               return; // Abort
            }

            if (!_propertyNameBulder.Contains(attribute.Name))
            {
               _propertyNameBulder.Add(attribute.Name);
            }
         }

         foreach (var child in node.Children)
         {
            if (_cancelBuild)
            {
               return; // Abort
            }

            if (child is TALLANEXTreeNode)
            {
               ExtractPropertyNames((TALLANEXTreeNode)child);

               if (_cancelBuild)
               {
                  return; // Abort
               }
            }
         }
      }

      #endregion IFindModel members


      #region Fields

      private readonly ISearchableTree _searchTree;
      private string _text;
      private bool _isSearchingNodeNames;
      private bool _isSearchingPropertyNames;
      private bool _isSearchingPropertyValues;
      private bool _isSearchingAllProperties;
      private string _propertyName;
      private bool _isCaseMatched;
      private bool _isNoMatch;
      private TALLANEXTreeNode _root;
      /// <summary>
      /// Continuation state for FindNode; both start null, so the first search with any text begins
      /// at the root.
      /// </summary>
      private string _previousSearchText;
      private TALLANEXTreeNode _previousSearchNode;

      /// <summary>
      /// Scratch set filled by ExtractPropertyNames and emptied after each build.
      /// </summary>
      private HashSet<string> _propertyNameBulder = new HashSet<string>();
      private SortedSet<string> _propertyNames = new SortedSet<string>();
      /// <summary>
      /// Created signalled, meaning no build is running until SetRoot resets it.
      /// </summary>
      private readonly ManualResetEvent _buildPropertyListEvent = new ManualResetEvent(true);
      /// <summary>
      /// Set by SetRoot to stop a running build; cleared by SetRoot before queuing and by the
      /// build's finally block.
      /// </summary>
      private bool _cancelBuild;

      #endregion Fields
   }
}
