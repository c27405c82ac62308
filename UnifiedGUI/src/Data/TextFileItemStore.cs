/*
 * Keeps a list of strings as the lines of one text file; reading gives an empty array if the file
 * is absent, and each write replaces the whole file.
 */
using System.Collections.Generic;
using System.IO;

namespace UnifiedGUI.Data
{
  internal class TextFileItemStore : IItemStore
  {
    private string _fileName;

    public TextFileItemStore(string fileName)
    {
      _fileName = fileName;
    }
  
    public string[] ReadItems()
    {
      if (File.Exists(_fileName))
      {        
        return File.ReadAllLines(_fileName);
      }
      else
      {
        return new string[] { };
      }
    }

    public void WriteItems(IEnumerable<string> entries)
    {
      File.WriteAllLines(_fileName, entries);
    }
  }
}
