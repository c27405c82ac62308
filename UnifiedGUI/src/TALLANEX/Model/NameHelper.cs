using System;
using System.Collections.Generic;

namespace UnifiedGUI.TALLANEX.Model
{
   /// <summary>
   /// Implements a class that can keep track of names that are in use and generate unique names.
   /// </summary>
   public class NameHelper : INameHelper
   {
      #region INameHelper Members

      public void Clear()
      {
         _nameRefs.Clear();
      }

      /// <summary>
      /// Throws if the name is already present (Dictionary.Add); a count of 0 reserves the name
      /// without a reference.
      /// </summary>
      public void AddName(string name, bool addReference = true)
      {
         _nameRefs.Add(name, addReference ? 1 : 0);
      }

      public void AddReference(string name)
      {
         if (!_nameRefs.ContainsKey(name))
         {
            AddName(name, true);
         }
         else
         {
            _nameRefs[name] += 1;
         }
      }

      /// <summary>
      /// Returns the name itself if unused, otherwise the first free numbered variant, which it
      /// also registers with one reference. Example: "Box" gives "Box_1"; "Box2" gives "Box3", or
      /// "Box4" if "Box3" is taken.
      /// </summary>
      public string GetUniqueName(string name)
      {
         if (!_nameRefs.ContainsKey(name))
         {
            return name; // This name is ready to use
         }

         // Parse the name to get a unique suffix that
         // we can use to generate a new name
         int n = name.Length - 1;

         // Walks back over trailing digits but never to index 0, so a name made only of digits
         // keeps its first digit in the base.
         for (; n > 0 && char.IsDigit(name[n]); n--) ;

         string baseName;
         int num;

         // TryParse also fails when the digit run exceeds int range; such names fall back to the
         // "_1" suffix.
         if (n < name.Length - 1 && int.TryParse(name.Substring(n + 1), out num))
         {
            // The base name has a numeric suffix
            baseName = name.Substring(0, n + 1);
         }
         else
         {
            // The base name has no numeric suffix
            baseName = name + "_";
            num = 1;
         }

         // Keep checking the unique name 
         while (_nameRefs.ContainsKey(baseName + num.ToString()))
         {
            num += 1;
         }

         AddName(baseName + num.ToString(), true);

         return baseName + num.ToString();
      }

      public bool IsNameShared(string name)
      {
         // Throws KeyNotFoundException for a name that is not tracked.
         return (_nameRefs[name] > 1);
      }

      public bool IsNameUnique(string name)
      {
         return !_nameRefs.ContainsKey(name);
      }

      public void RemoveReference(string name)
      {
         if (!_nameRefs.ContainsKey(name))
         {
            throw new ArgumentException("The name is not in the collection: " + name);
         }

         // The entry is removed at one reference; a name added with a count of 0 is instead
         // decremented to -1.
         if (_nameRefs[name] == 1)
         {
            _nameRefs.Remove(name); // We no longer need to keep track of this name
         }
         else
         {
            _nameRefs[name] -= 1;
         }
      }

      #endregion


      #region Fields

      Dictionary<string, int> _nameRefs = new Dictionary<string, int>();

      #endregion
   }
}
