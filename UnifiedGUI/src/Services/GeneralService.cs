using System;
using System.Collections.Generic;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Delegates published by name, so one part of the program can call another without a
    /// reference to it.
    /// </summary>
    internal class GeneralService : IGeneralService
    {
        private static readonly GeneralService _instance = new GeneralService();
        private readonly Dictionary<string, Delegate> _actions = new Dictionary<string, Delegate>();

        private GeneralService() { }

        public static IGeneralService Instance { get { return _instance; } }

        /// <summary>
        /// A second delegate under the same name replaces the first.
        /// </summary>
        public void Publish(string name, Delegate action)
        {
            lock (_actions)
            {
                _actions[name] = action;
            }
        }

        /// <summary>
        /// Returns default(T) when nothing is published under the name.
        /// </summary>
        public T Invoke<T>(string name, params object[] args)
        {
            Delegate action;
            lock (_actions)
            {
                if (!_actions.TryGetValue(name, out action))
                {
                    return default(T);
                }
            }
            object result = action.DynamicInvoke(args);
            return result == null ? default(T) : (T)result;
        }

        public void Remove(string name)
        {
            lock (_actions)
            {
                _actions.Remove(name);
            }
        }
    }
}
