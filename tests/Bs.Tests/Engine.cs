using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bs.Tests
{
    /// <summary>Starts each test on an empty engine with its own persistent data folder.</summary>
    public abstract class Engine : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "bs-tests-" + Guid.NewGuid().ToString("N"));

        protected Engine()
        {
            Directory.CreateDirectory(DataPath);
            EngineHost.PersistentDataPath = DataPath;
            EngineHost.Log = line => { };
            EngineHost.Reset();
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        /// <summary>A component on a new live object, awake as Unity would have it.</summary>
        protected static T Make<T>(string name = null) where T : Component
        {
            return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
        }
    }
}
