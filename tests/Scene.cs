using System.Text;
using CloverPitPolishMod;
using HarmonyLib;
using I2.Loc;
using UnityEngine;
using Xunit;

// The engine, I2 and Harmony are process-wide, as in the game, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloverPitPolishMod.Tests
{
    /// <summary>A fresh scene for each test: no live objects, no patches, I2 in English, the log captured.</summary>
    public abstract class Scene : IDisposable
    {
        protected static readonly string PluginDirectory = Path.GetDirectoryName(typeof(PolishPlugin).Assembly.Location);
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly List<(string Path, byte[] Content)> replaced = new List<(string, byte[])>();

        protected Scene()
        {
            foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll<UnityEngine.Object>())
                UnityEngine.Object.Destroy(obj);
            new Harmony("pl.cloverpit.translation").UnpatchAll("pl.cloverpit.translation");
            LocalizationManager.Sources.Clear();
            LocalizationManager.CurrentLanguage = "English";
            Console.SetOut(log);
        }

        protected string Log => log.ToString();

        /// <summary>Loads the plug-in as BepInEx does.</summary>
        protected static void StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<PolishPlugin>();

        /// <summary>Plays frames for 4 seconds and a little more: one pass of the plug-in.</summary>
        protected static void Pass() => FrameRunner.Run(5, 0.9f);

        protected static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>Replaces a data file beside the plug-in (null deletes it) until the test ends.</summary>
        protected void ReplaceFile(string name, byte[] content)
        {
            string path = Path.Combine(PluginDirectory, name);
            replaced.Add((path, File.ReadAllBytes(path)));
            if (content == null) File.Delete(path);
            else File.WriteAllBytes(path, content);
        }

        protected void ReplaceTable(string text) => ReplaceFile("tlumaczenia_pl.txt", Encoding.UTF8.GetBytes(text));

        protected void RestoreFiles()
        {
            foreach ((string path, byte[] content) in replaced)
                File.WriteAllBytes(path, content);
            replaced.Clear();
        }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            RestoreFiles();
        }
    }
}
