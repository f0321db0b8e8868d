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

        /// <summary>
        /// A shipped texture, not readable: dark where ink(column, row from the top) holds, elsewhere
        /// light with a green that tells the rows apart.
        /// </summary>
        protected static Texture2D Paint(string name, int width, int height, Func<int, int, bool> ink)
        {
            Texture2D texture = new Texture2D(width, height) { name = name };
            texture.SetPixels32(Enumerable.Range(0, width * height).Select(i => ink(i % width, height - 1 - i / width)
                ? new Color32(40, 30, 20, 255) : new Color32(200, (byte)(100 + height - 1 - i / width), 130, 255)).ToArray());
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>Reads a texture back as the engine allows, through Blit and ReadPixels.</summary>
        protected static Color32[] ReadBack(Texture texture)
        {
            RenderTexture target = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(texture, target);
            RenderTexture.active = target;
            Texture2D copy = new Texture2D(texture.width, texture.height);
            copy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0, false);
            RenderTexture.active = null;
            return copy.GetPixels32();
        }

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
