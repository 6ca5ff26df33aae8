using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body in a fresh copy of the engine and the game: the engine is global state, so each
/// booting test loads the game's assemblies (and this one) anew in its own load context, with a fresh
/// persistentDataPath. xunit and the framework stay shared, so assertions work as usual.
/// </summary>
public static class Sandbox
{
    static readonly string[] Isolated = { "UnityEngine", "Plugins", "Assembly-CSharp", "Host", "Tests" };

    class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name)
        {
            if (Array.IndexOf(Isolated, name.Name) < 0)
            {
                return null;
            }
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }
    }

    /// <summary>
    /// Calls the public static method of that type inside a fresh context; returns the data folder.
    /// </summary>
    public static string Run(Type type, string method, string dataPath = null)
    {
        dataPath ??= Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);

        Context context = new Context();
        try
        {
            Assembly tests = context.LoadFromAssemblyName(new AssemblyName("Tests"));
            tests.GetType(type.FullName).GetMethod(method).Invoke(null, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
        return dataPath;
    }
}
