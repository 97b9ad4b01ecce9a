using System;
using System.Reflection;
using Xunit;

// The plugin's patches, logger and migrated flag are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EarlyWarp.Tests
{
    /// <summary>Loads the plugin as the host does (Awake) and unloads it on Dispose (OnDestroy).</summary>
    internal sealed class LoadedPlugin : IDisposable
    {
        private readonly EarlyWarpPlugin _plugin = new EarlyWarpPlugin();

        public LoadedPlugin() => Call("Awake");

        public void Dispose() => Call("OnDestroy");

        private void Call(string method)
        {
            typeof(EarlyWarpPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_plugin, null);
        }
    }
}
