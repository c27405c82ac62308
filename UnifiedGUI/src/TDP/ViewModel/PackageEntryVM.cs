/*
 * Presents one entry of a technical data package to the view. Name, size and modification time
 * pass straight through from the model entry. The root and attached flags are held locally and
 * pushed out through the two delegates given at construction. Each delegate gets the entry name
 * and the requested value, and returns whether the package change succeeded. On failure the flag
 * is set back, and an error naming the active package file and the model's last error is shown.
 */
using System;

using UnifiedGUI.Services;
using IPackageEntry = UnifiedGUI.TDP.Model.IPackageEntry;



namespace UnifiedGUI.TDP.ViewModel
{
   internal class PackageEntryVM
   {
      private readonly Model.TDPModel _model;
      private readonly IPackageEntry _packageEntry;
      /// <summary>
      /// Called with the entry name and the new flag value; a false return means the package was
      /// not changed.
      /// </summary>
      private readonly Func<string, bool, bool> _setRoot;
      private readonly Func<string, bool, bool> _setAttached;

      private bool _isRoot;
      private bool _isAttached;

      public PackageEntryVM(Model.TDPModel model, IPackageEntry packageEntry, bool isRoot, bool isAttached,
                            Func<string, bool, bool> setRoot, Func<string, bool, bool> setAttached)
      {
         _model = model;
         _packageEntry = packageEntry;
         _isRoot = isRoot;
         _isAttached = isAttached;
         _setRoot = setRoot;
         _setAttached = setAttached;
      }

      public string Name
      {
         get { return _packageEntry.Name; }
      }

      public Int64 Size
      {
         get { return _packageEntry.Size; }
      }

      public string SizeText
      {
         get { return _packageEntry.SizeText; }
      }

      public DateTime LastModified
      {
         get { return _packageEntry.LastModified; }
      }

      public string LastModifiedText
      {
         get { return _packageEntry.LastModifiedText; }
      }

      public bool IsRoot
      {
         get { return _isRoot; }
         set
         {
            _isRoot = value;
            if (_setRoot(Name, _isRoot) == false)
            {
               // Reverts to the opposite of the requested value, e.g. checking the box (true) when
               // the call fails leaves the flag false.
               _isRoot = value == false;

               ServiceLocator.Dialog.ShowErrorMessage(
                  this,
                  "Technical Data Package",
                  "Could not modify package:\n[" + _model.ActivePackage.FileName + "]\n\n" + _model.LastError);
            }
         }
      }

      public bool IsAttached
      {
         get { return _isAttached; }
         set
         {
            _isAttached = value;

            if (_setAttached(Name, _isAttached) == false)
            {
               _isAttached = value == false;

               ServiceLocator.Dialog.ShowErrorMessage(
                  this,
                  "Technical Data Package",
                  "Could not modify package:\n[" + _model.ActivePackage.FileName + "]\n\n" + _model.LastError);
            }
         }
      }
   }
}
