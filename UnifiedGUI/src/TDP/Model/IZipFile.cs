/*
 * Extends IZip with file-path overloads for extracting, adding and updating entries.
 */
namespace UnifiedGUI.TDP.Model
{
  interface IZipFile : IZip
  {
    void ExtractFile(string name, string path);
    
    bool AddEntry(string name, string path);

    bool UpdateEntry(string name, string path);
  }
}
