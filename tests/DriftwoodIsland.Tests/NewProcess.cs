using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// Runs a test's body in a fresh load of the game (its own copy of every static: the Collection, the managers,
    /// the frame loop), as each start of the game on a device is a process of its own.
    /// </summary>
    public static class NewProcess
    {
        /// <summary>
        /// The assemblies that each load gets its own copy of; every other one, such as the runtime
        /// and xunit, is shared, so Assert and the exceptions it throws are the same types on both
        /// sides.
        /// </summary>
        private static readonly string[] Own = { "DriftwoodIsland", "Stubs", "Player", "DriftwoodIsland.Tests", "protobuf-net", "DotNetZip" };

        private class GameLoad : AssemblyLoadContext
        {
            public GameLoad() : base("game") { }

            protected override Assembly Load(AssemblyName name)
            {
                // Returning null hands the name to the default context, so anything not in Own
                // resolves to the one shared copy.
                if (Array.IndexOf(Own, name.Name) < 0) return null;
                return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
            }
        }

        /// <summary>Calls the public static method <paramref name="body"/> of <typeparamref name="T"/> in a fresh load.</summary>
        public static void Run<T>(string body)
        {
            GameLoad load = new GameLoad();
            try
            {
                // The test assembly itself is loaded again here, so the body's references to the
                // game bind to this load's statics and not the default context's.
                Assembly tests = load.LoadFromAssemblyPath(typeof(T).Assembly.Location);
                MethodInfo method = tests.GetType(typeof(T).FullName, true).GetMethod(body, BindingFlags.Public | BindingFlags.Static);
                method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the body's own exception with its stack, so a failed assertion is
                // reported as itself rather than as the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
