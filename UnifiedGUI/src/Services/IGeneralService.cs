/*
 * Registry of delegates keyed by name: publish, invoke with a typed result, or remove.
 */
using System;

namespace UnifiedGUI.Services
{
    public interface IGeneralService
    {
        void Publish(string name, Delegate action);
        T Invoke<T>(string name, params object[] args);
        void Remove(string name);
    }
}
