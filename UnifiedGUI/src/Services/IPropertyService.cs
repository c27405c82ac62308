/*
 * Typed settings keyed by string id, read with or without a default and persisted by Save.
 */
namespace UnifiedGUI.Services
{
    public interface IPropertyService
    {
        void Set<T>(string id, T value);

        void Remove(string id);

        T Get<T>(string id, T default_value);

        T Get<T>(string id);

        bool IsDefined(string id);

        void Save();
    }
}
