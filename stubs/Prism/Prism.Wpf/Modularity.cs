// Stand-in for Prism's modules (Prism is not served by NuGet), written from this program's calls.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> ModuleTypes { get; }

        IModuleCatalog AddModule<T>() where T : IModule;
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _moduleTypes = new List<Type>();

        public IEnumerable<Type> ModuleTypes => _moduleTypes;

        public IModuleCatalog AddModule<T>() where T : IModule
        {
            // A repeated module is skipped silently; Prism's catalog throws
            // DuplicateModuleException instead.
            if (!_moduleTypes.Contains(typeof(T)))
            {
                _moduleTypes.Add(typeof(T));
            }
            return this;
        }
    }
}
