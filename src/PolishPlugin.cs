/*
 * Translates the game into Polish from inside BepInEx and swaps some English artwork for Polish
 * versions. Awake loads a key-to-text table and installs Harmony hooks for startup strings, sign
 * textures and the DLC banner. From then on, Update runs every four seconds to do three things:
 * give the game's TextMesh Pro fonts the Polish letters they lack, replace graffiti textures, and
 * push the table into the I2 localization sources through reflection. Artwork comes from pixel
 * patch files applied to a copy of the original texture, and each result is cached per original
 * texture. Both the static hook methods and the periodic work reach the plugin's state through the
 * static instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CloverPitPolishMod
{
    [BepInPlugin("pl.cloverpit.translation", "CloverPit Polish", "1.0.0")]
    public class PolishPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The 18 Polish diacritic letters, upper and lower case, that each handled font must be
        /// able to draw.
        /// </summary>
        private const string PolishCharacters = "ĄĆĘŁŃÓŚŹŻąćęłńóśźż";
        /// <summary>
        /// Glyph bitmaps for the shop sign, one array per glyph in drawing order, each with seven
        /// rows where '1' marks an ink pixel. Glyph widths vary from 5 to 9 columns.
        /// </summary>
        private static readonly string[][] ShopLetters =
        {
            new[] { "1111111", "1011101", "0011100", "0011100", "0011100", "0011100", "0111110" },
            new[] { "0011000", "0011100", "0101100", "0100110", "0111110", "1000110", "1101111" },
            new[] { "1111100", "0111000", "0111000", "0111000", "0111001", "0111001", "1111111" },
            new[] { "11111", "01110", "01110", "01110", "01110", "01110", "11111" },
            new[] { "1111111", "1001110", "0011100", "0011000", "0110001", "1110001", "1111111" },
            new[] { "111000111", "011101110", "011101110", "010111110", "010101110", "010001110", "111011111" },
            new[] { "0011000", "0011100", "0101100", "0100110", "0111110", "1000110", "1101111" },
            new[] { "11100111", "01100010", "01110010", "01011010", "01001110", "01000110", "11100010" },
            new[] { "1110111", "0110010", "0011010", "0001100", "0001100", "0001100", "0011110" }
        };

        /// <summary>
        /// Term key to Polish text, compared ordinally. It is filled once in Awake, and if a key
        /// appears twice, the later line wins.
        /// </summary>
        private Dictionary<string, string> translations = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Unscaled time before which Update does nothing; this keeps the heavy scans to one pass
        /// every four seconds.
        /// </summary>
        private float nextRun;
        /// <summary>
        /// Set after the first successful I2 pass. After that, the summary is not logged again and
        /// failures in Update are no longer reported.
        /// </summary>
        private bool loggedSuccess;
        /// <summary>
        /// Static hook methods have no plugin object, so they reach the table, caches and logger
        /// through this. It stays null if loading fails, and the hooks then let the game run
        /// unchanged.
        /// </summary>
        private static PolishPlugin instance;
        /// <summary>
        /// The generated shop sign, paired with the texture it was built from, so it is rebuilt
        /// only when the material's English texture changes.
        /// </summary>
        private Texture2D shopSign;
        private Texture shopSignSource;
        /// <summary>
        /// Caches the replacement for each original texture. A null value records a failed attempt,
        /// so a broken patch file is tried once rather than on every refresh.
        /// </summary>
        private readonly Dictionary<Texture, Texture2D> patchedArtwork = new Dictionary<Texture, Texture2D>();
        /// <summary>
        /// Fonts already tried, whether or not the attempt succeeded, so each font asset is
        /// processed at most once.
        /// </summary>
        private readonly HashSet<TMP_FontAsset> extendedFonts = new HashSet<TMP_FontAsset>();
        /// <summary>
        /// The I2 LocalizationManager type, found once by searching the loaded assemblies and then
        /// reused.
        /// </summary>
        private Type managerType;
        private string pluginDirectory;

        private void Awake()
        {
            // Data files (table, artwork patches, fonts folder) are looked up next to the plugin's
            // own assembly.
            pluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string tableFile = Path.Combine(pluginDirectory, "tlumaczenia_pl.txt");
            try
            {
                // Each line is a key, a tab, then the value as Base64 of UTF-8 text. Lines with no
                // tab, or with the tab first (an empty key), are skipped.
                foreach (string line in File.ReadAllLines(tableFile, Encoding.UTF8))
                {
                    int split = line.IndexOf('\t');
                    if (split <= 0)
                    {
                        continue;
                    }
                    string key = line.Substring(0, split);
                    // A bad Base64 value throws here and ends the whole load. Entries read before
                    // it stay in the table, but instance is not set and no hooks are installed.
                    string value = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(split + 1)));
                    translations[key] = value;
                }
                Logger.LogInfo("Loaded Polish entries: " + translations.Count);
                // Set before patching because the hook methods check instance and return early
                // while it is null.
                instance = this;
                InstallPatch("Panik.Translation", "Get", new[] { typeof(string) }, "TranslateStartup");
                InstallPatch("MatTextureSwitcher_Localizer", "Refresh", Type.EmptyTypes, "SelectSignTexture");
                // Only this hook is a postfix: it replaces the banner after the game's own options
                // text code has run.
                InstallPatch("MainMenuScript", "OptionsUpdateText_Desktop", Type.EmptyTypes, "LocalizeDlcBanner", true);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't read Polish translations: " + ex);
            }
        }

        /// <summary>
        /// Finds the target by type name and exact parameter list, then attaches the named static
        /// method of this class as a prefix or postfix. Any failure, such as a type that is absent
        /// from the game, is logged as a warning and the plugin carries on without that hook.
        /// </summary>
        private void InstallPatch(string typeName, string methodName, Type[] parameters, string patchMethod, bool postfix = false)
        {
            try
            {
                Type target = AccessTools.TypeByName(typeName);
                MethodInfo targetMethod = target == null
                    ? null
                    : AccessTools.Method(target, methodName, parameters);
                if (targetMethod == null)
                {
                    throw new MissingMethodException(typeName, methodName);
                }
                HarmonyMethod patch = new HarmonyMethod(typeof(PolishPlugin), patchMethod);
                new Harmony("pl.cloverpit.translation").Patch(
                    targetMethod,
                    prefix: postfix ? null : patch,
                    postfix: postfix ? patch : null);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not patch " + typeName + "." + methodName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony prefix on the translation getter: __0 is the requested key and __result the
        /// returned text. Returning false skips the game's method and returns the Polish text.
        /// Returning true lets it run normally. Only intro keys and four prompt/title keys are
        /// served here; every other key is left to the I2 pass in Update.
        /// </summary>
        private static bool TranslateStartup(string __0, ref string __result)
        {
            if (string.IsNullOrEmpty(__0) || instance == null)
            {
                return true;
            }
            bool supported = __0.StartsWith("INTRO_", StringComparison.Ordinal)
                || __0 == "UI_PROMPT_CONTINUE"
                || __0 == "UI_PROMPT_YES"
                || __0 == "UI_PROMPT_NO"
                || __0 == "POP_UP_TITLE_WARNING";
            string value;
            if (!supported || !instance.translations.TryGetValue(__0, out value))
            {
                return true;
            }
            __result = value;
            return false;
        }

        /// <summary>
        /// Harmony prefix on the sign localizer's Refresh, receiving the component's sharedMat and
        /// textureEnglish fields. It handles two cases. A texture with the graffiti name gets
        /// patched artwork. The 96×32 texture on the Lucky Charms label material gets a generated
        /// sign. Anything else, or any error, returns true so the game applies its own texture.
        /// </summary>
        private static bool SelectSignTexture(Material ___sharedMat, Texture ___textureEnglish)
        {
            if (instance == null || ___sharedMat == null || ___textureEnglish == null)
            {
                return true;
            }
            if (___textureEnglish.name == "Texture_DontTrustEveryone")
            {
                ___sharedMat.mainTexture = instance.GetPatchedArtwork(___textureEnglish, "GraffitiTelefon");
                // Returns false even if the patch failed, because GetPatchedArtwork then hands
                // back the original texture.
                return false;
            }
            if (___sharedMat.name != "Mat Lucky Charms Label"
                || ___textureEnglish.width != 96
                || ___textureEnglish.height != 32)
            {
                return true;
            }
            try
            {
                if (instance.shopSign == null || instance.shopSignSource != ___textureEnglish)
                {
                    Texture2D replacement = CreateShopSign(___textureEnglish);
                    if (instance.shopSign != null)
                    {
                        // The previous sign was built for a different source, so it is destroyed
                        // to avoid leaking it once it is replaced.
                        Destroy(instance.shopSign);
                    }
                    instance.shopSign = replacement;
                    instance.shopSignSource = ___textureEnglish;
                    instance.Logger.LogInfo("Localized Lucky Charms sign: TALIZMANY");
                }
                ___sharedMat.mainTexture = instance.shopSign;
                return false;
            }
            catch (Exception ex)
            {
                instance.Logger.LogWarning("Could not localize the Lucky Charms sign: " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Builds the Polish sign on a copy of the 96×32 label. It first erases the old lettering
        /// in rows 12–19 (counted from the top), then draws the ShopLetters glyphs in dark brown.
        /// The caller owns the returned texture. On failure the partly built texture is destroyed
        /// and the exception is passed on.
        /// </summary>
        private static Texture2D CreateShopSign(Texture source)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture target = RenderTexture.GetTemporary(96, 32, 0, RenderTextureFormat.ARGB32);
            Texture2D result = new Texture2D(96, 32, TextureFormat.RGBA32, true);
            try
            {
                // Copying through a temporary render target lets the pixels be read back even if
                // the source texture is not CPU-readable.
                Graphics.Blit(source, target);
                RenderTexture.active = target;
                result.ReadPixels(new Rect(0f, 0f, 96f, 32f), 0, 0, false);
                Color32[] pixels = result.GetPixels32();
                for (int row = 12; row <= 19; row++)
                {
                    // The pixel array starts at the bottom row, so a row counted from the top maps
                    // to 31 - row. For example, row 12 is stored at offset 19 × 96 = 1824.
                    int destinationRow = (31 - row) * 96;
                    for (int column = 4; column <= 92; column++)
                    {
                        Color32 pixel = pixels[destinationRow + column];
                        // Only opaque dark pixels are treated as lettering. Transparent pixels, or
                        // pixels with red at 150 or above, count as background and are kept.
                        if (pixel.a < 128 || pixel.r >= 150)
                        {
                            continue;
                        }
                        // Each erased pixel is replaced by the same column's pixel from the row
                        // just above or just below the band, alternating by column. If that sample
                        // is itself dark or transparent, a fixed tan colour is used instead.
                        int background = column % 2 == 0 ? 11 : 20;
                        Color32 backgroundPixel = pixels[(31 - background) * 96 + column];
                        if (backgroundPixel.a < 128 || backgroundPixel.r < 150)
                        {
                            backgroundPixel = new Color32(189, 163, 121, 255);
                        }
                        pixels[destinationRow + column] = backgroundPixel;
                    }
                }
                // The glyphs are drawn one after another with a two-column gap. With glyph widths
                // summing to 64 plus eight gaps of 2, the text covers columns 9 to 88 of the 96,
                // in rows 13–19.
                int startColumn = 9;
                foreach (string[] letter in ShopLetters)
                {
                    for (int row = 0; row < letter.Length; row++)
                    {
                        int destinationRow = (31 - (13 + row)) * 96;
                        for (int column = 0; column < letter[row].Length; column++)
                        {
                            if (letter[row][column] == '1')
                            {
                                pixels[destinationRow + startColumn + column] = new Color32(34, 21, 13, 255);
                            }
                        }
                    }
                    startColumn += letter[0].Length + 2;
                }
                result.SetPixels32(pixels);
                result.filterMode = source.filterMode;
                result.wrapMode = source.wrapMode;
                result.anisoLevel = source.anisoLevel;
                result.name = "Texture_CharmLabel_PL";
                // Rebuilds mipmaps and drops the CPU-side pixel copy, which makes the texture
                // non-readable from here on.
                result.Apply(true, true);
                return result;
            }
            catch
            {
                Destroy(result);
                throw;
            }
            finally
            {
                // Always restores the caller's active render target and releases the temporary
                // one, even when an exception is thrown.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        /// <summary>
        /// Scans every loaded material, assets included, for the two graffiti materials and swaps
        /// in patched artwork. A material is changed only while its texture still has the English
        /// name. The replacement is named with an "_PL" suffix, so later passes from Update leave
        /// it alone.
        /// </summary>
        private void LocalizeRealGraffiti()
        {
            foreach (Material material in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (!material)
                {
                    continue;
                }
                string patch, textureName;
                switch (material.name)
                {
                    case "Mat T Real Question":
                        patch = "GraffitiJawaPytanie";
                        textureName = "texture_real1";
                        break;
                    case "Mat T Real":
                        patch = "GraffitiJawaWykrzykniki";
                        textureName = "texture_real2";
                        break;
                    default:
                        continue;
                }
                Texture original = material.mainTexture;
                if (original && original.name == textureName)
                {
                    material.mainTexture = GetPatchedArtwork(original, patch);
                }
            }
        }

        /// <summary>
        /// Harmony postfix on the menu's options text update. It receives the banner RawImage and
        /// the list of DLC textures. It acts only on the first texture with the English banner
        /// name, and assigns the replacement only when patching produced a new texture rather than
        /// returning the original.
        /// </summary>
        private static void LocalizeDlcBanner(RawImage ___adDLC_RawImage, Texture[] ___adDlcTextures)
        {
            if (instance == null || ___adDLC_RawImage == null || ___adDlcTextures == null)
            {
                return;
            }
            foreach (Texture banner in ___adDlcTextures)
            {
                if (!banner || banner.name != "EN_Unholy_Fusion_DLC_Available_now")
                {
                    continue;
                }
                Texture replacement = instance.GetPatchedArtwork(banner, "BanerUnholyFusion");
                if (replacement != banner)
                {
                    ___adDLC_RawImage.texture = replacement;
                }
                break;
            }
        }

        /// <summary>
        /// Returns the cached or newly built replacement for a texture, or the original itself if
        /// the patch file is missing or invalid. The outcome, success or failure, is cached under
        /// the original texture, so the file is read at most once per original.
        /// </summary>
        private Texture GetPatchedArtwork(Texture original, string patch)
        {
            Texture2D replacement;
            if (patchedArtwork.TryGetValue(original, out replacement))
            {
                return replacement ? replacement : original;
            }
            try
            {
                string file = Path.Combine(pluginDirectory, patch + ".bin");
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    replacement = ApplyTexturePatch(original, reader);
                }
                Logger.LogInfo("Localized artwork: " + original.name);
            }
            catch (Exception ex)
            {
                replacement = null;
                Logger.LogWarning("Could not localize artwork " + original.name + ": " + ex.Message);
            }
            patchedArtwork.Add(original, replacement);
            return replacement ? replacement : original;
        }

        /// <summary>
        /// Patch format: width, height and span count as Int32, then for each span a start index
        /// and a count, followed by count RGBA byte quadruples. Indices are into the bottom-first
        /// pixel array. Spans must ascend without overlap: after index 10 with count 3, the next
        /// index must be at least 13. Any size mismatch, bad span or leftover bytes throws, and the
        /// caller falls back to the original.
        /// </summary>
        private static Texture2D ApplyTexturePatch(Texture source, BinaryReader patch)
        {
            int width = patch.ReadInt32();
            int height = patch.ReadInt32();
            int spanCount = patch.ReadInt32();
            // The size must match the texture exactly, and there must be at least one span but no
            // more spans than pixels.
            if (width != source.width || height != source.height || spanCount < 1 || spanCount > width * height)
            {
                throw new InvalidDataException("Texture dimensions or patch length do not match");
            }
            RenderTexture previous = RenderTexture.active;
            RenderTexture target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, true);
            try
            {
                Graphics.Blit(source, target);
                RenderTexture.active = target;
                result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0, false);
                Color32[] pixels = result.GetPixels32();
                int end = 0;
                for (int span = 0; span < spanCount; span++)
                {
                    int index = patch.ReadInt32();
                    int count = patch.ReadInt32();
                    // Written as index > Length - count so the end-of-array bound is checked
                    // without computing index + count, which could overflow for huge values.
                    if (index < end || count < 1 || index > pixels.Length - count)
                    {
                        throw new InvalidDataException("Invalid texture patch span");
                    }
                    end = index + count;
                    for (int current = index; current < end; current++)
                    {
                        pixels[current] = new Color32(
                            patch.ReadByte(), patch.ReadByte(), patch.ReadByte(), patch.ReadByte());
                    }
                }
                // The stream must end exactly after the last span; extra bytes mean the file does
                // not match this texture.
                if (patch.BaseStream.Position != patch.BaseStream.Length)
                {
                    throw new InvalidDataException("Unexpected data after texture patch");
                }
                result.SetPixels32(pixels);
                result.name = source.name + "_PL";
                result.filterMode = source.filterMode;
                result.wrapModeU = source.wrapModeU;
                result.wrapModeV = source.wrapModeV;
                result.anisoLevel = source.anisoLevel;
                result.mipMapBias = source.mipMapBias;
                result.Apply(true, true);
                return result;
            }
            catch
            {
                Destroy(result);
                throw;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        /// <summary>
        /// Reflection read of a property, or failing that a field, of any visibility. Passing a
        /// Type reads a static member; any other object reads an instance member. Returns null when
        /// neither exists.
        /// </summary>
        private static object GetMember(object obj, string name)
        {
            Type type = obj as Type;
            object instance = type == null ? obj : null;
            if (type == null)
            {
                type = obj.GetType();
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                (instance == null ? BindingFlags.Static : BindingFlags.Instance);
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(instance, null);
            }
            FieldInfo field = type.GetField(name, flags);
            return field == null ? null : field.GetValue(instance);
        }

        /// <summary>
        /// Reflection write with the same static/instance rule as GetMember. A read-only property
        /// is skipped in favour of a field of that name. If nothing matches, the call silently does
        /// nothing.
        /// </summary>
        private static void SetMember(object obj, string name, object value)
        {
            Type type = obj as Type;
            object instance = type == null ? obj : null;
            if (type == null)
            {
                type = obj.GetType();
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                (instance == null ? BindingFlags.Static : BindingFlags.Instance);
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, value, null);
                return;
            }
            FieldInfo field = type.GetField(name, flags);
            if (field != null)
            {
                field.SetValue(instance, value);
            }
        }

        /// <summary>
        /// Invokes the first method with this name and argument count that accepts the arguments. A
        /// method rejected with ArgumentException is skipped and the next candidate is tried.
        /// Exceptions thrown from inside the called method propagate. Returns null if no overload
        /// fits, which callers cannot tell apart from a null result.
        /// </summary>
        private static object Call(object obj, string name, params object[] args)
        {
            Type type = obj as Type;
            object instance = type == null ? obj : null;
            if (type == null)
            {
                type = obj.GetType();
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                (instance == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo method in type.GetMethods(flags))
            {
                if (method.Name != name)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                try
                {
                    return method.Invoke(instance, args);
                }
                catch (ArgumentException)
                {
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the table into I2's in-memory term data for a "Polish" language, then switches
        /// the game to it. Everything goes through reflection, so if I2 is not loaded yet, this
        /// just returns and is retried on the next Update.
        /// </summary>
        private void ApplyTranslations()
        {
            if (managerType == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    managerType = assembly.GetType("I2.Loc.LocalizationManager", false);
                    if (managerType != null)
                    {
                        break;
                    }
                }
            }
            if (managerType == null)
            {
                return;
            }
            IEnumerable sources = GetMember(managerType, "Sources") as IEnumerable;
            if (sources == null)
            {
                return;
            }
            int written = 0;
            int sourceCount = 0;
            foreach (object source in sources)
            {
                if (source == null)
                {
                    continue;
                }
                sourceCount++;
                int lang = -1;
                // The index comes back as an int when the method exists. A missing method or a
                // negative result leaves lang at -1, which triggers adding the language and asking
                // again.
                object index = Call(source, "GetLanguageIndex", new object[] { "Polish", false, false });
                if (index is int) lang = (int)index;
                if (lang < 0)
                {
                    Call(source, "AddLanguage", new object[] { "Polish", "pl" });
                    index = Call(source, "GetLanguageIndex", new object[] { "Polish", false, false });
                    if (index is int) lang = (int)index;
                }
                if (lang < 0)
                {
                    continue;
                }
                IEnumerable terms = GetMember(source, "mTerms") as IEnumerable;
                if (terms == null)
                {
                    continue;
                }
                foreach (object term in terms)
                {
                    if (term == null)
                    {
                        continue;
                    }
                    string name = GetMember(term, "Term") as string;
                    string value;
                    if (string.IsNullOrEmpty(name) || !translations.TryGetValue(name, out value))
                    {
                        continue;
                    }
                    // Each term keeps one string per language, indexed by language number. If a
                    // newly added language lies beyond the array, a longer copy is made and stored
                    // back on the term.
                    string[] languages = GetMember(term, "Languages") as string[];
                    if (languages == null)
                    {
                        continue;
                    }
                    if (languages.Length <= lang)
                    {
                        string[] expanded = new string[lang + 1];
                        Array.Copy(languages, expanded, languages.Length);
                        languages = expanded;
                        SetMember(term, "Languages", languages);
                    }
                    // Counts only real changes, so later passes with nothing new do not trigger a
                    // relocalize. The count accumulates over all sources: once any source has
                    // changed, each later source's dictionary is also rebuilt.
                    if (languages[lang] != value)
                    {
                        languages[lang] = value;
                        written++;
                    }
                }
                if (written > 0)
                {
                    Call(source, "UpdateDictionary", new object[] { true });
                }
            }
            if (sourceCount == 0)
            {
                return;
            }
            // Switching the language relocalizes everything. If Polish is already current,
            // everything is relocalized only when text actually changed in this pass.
            object current = GetMember(managerType, "CurrentLanguage");
            if (current as string != "Polish")
            {
                SetMember(managerType, "CurrentLanguage", "Polish");
                Call(managerType, "LocalizeAll", new object[] { true });
            }
            else if (written > 0)
            {
                Call(managerType, "LocalizeAll", new object[] { true });
            }
            if (!loggedSuccess)
            {
                Logger.LogInfo("I2 found, sources: " + sourceCount +
                    ", updated translations: " + written +
                    ", language: " + GetMember(managerType, "CurrentLanguage"));
                loggedSuccess = true;
            }
        }

        /// <summary>
        /// Gives the game's main, slot and dyslexic TMP fonts the Polish letters they lack, using
        /// fallback font files chosen by the font's family name. Fonts with any other name or
        /// family are skipped, so each is tried again on a later pass. Active texts using a font
        /// that gained glyphs are marked dirty so they are redrawn with them.
        /// </summary>
        private void ExtendLoadedFonts()
        {
            HashSet<TMP_FontAsset> changed = new HashSet<TMP_FontAsset>();
            foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (!font || extendedFonts.Contains(font))
                {
                    continue;
                }
                string fallback;
                switch (font.name)
                {
                    case "FontMain":
                    case "FontSlot":
                    case "FontMenuDyslexic":
                        break;
                    default:
                        continue;
                }
                switch (font.faceInfo.familyName)
                {
                    case "Bebas Neue":
                        fallback = "BebasNeue-Regular.ttf";
                        break;
                    case "OpenDyslexic":
                        fallback = "OpenDyslexic-Regular.otf";
                        break;
                    default:
                        continue;
                }
                // Recorded before the attempt, so a font that throws is not retried every four
                // seconds.
                extendedFonts.Add(font);
                try
                {
                    if (AttachPolishGlyphs(font, fallback))
                    {
                        changed.Add(font);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogWarning("Polish glyphs for " + font.name + ": " + exception);
                }
            }
            if (changed.Count == 0)
            {
                return;
            }
            foreach (TMP_Text text in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                if (text && text.isActiveAndEnabled && changed.Contains(text.font))
                {
                    text.havePropertiesChanged = true;
                    text.SetAllDirty();
                }
            }
        }

        /// <summary>
        /// Returns false with no changes when the font already has every Polish letter. Otherwise
        /// it builds a font asset from the bundled file with the original's point size, padding and
        /// render mode, adds only the missing letters, and puts it first in the fallback list. Load
        /// or glyph failures throw to the caller.
        /// </summary>
        private bool AttachPolishGlyphs(TMP_FontAsset original, string fileName)
        {
            StringBuilder missing = new StringBuilder();
            foreach (char letter in PolishCharacters)
            {
                if (!original.characterTable.Exists(character => character.unicode == letter))
                {
                    missing.Append(letter);
                }
            }
            if (missing.Length == 0)
            {
                return false;
            }
            string path = Path.Combine(Path.Combine(pluginDirectory, "fonts"), fileName);
            TMP_FontAsset source = TMP_FontAsset.CreateFontAsset(
                path,
                0, (int)original.faceInfo.pointSize, original.atlasPadding,
                original.atlasRenderMode, 1024, 1024);
            if (!source)
            {
                throw new InvalidOperationException("Cannot load " + fileName);
            }
            string failed;
            if (!source.TryAddCharacters(missing.ToString(), out failed, false))
            {
                Destroy(source);
                throw new InvalidOperationException("Missing characters in " + fileName + ": " + failed);
            }
            source.normalSpacingOffset = original.normalSpacingOffset;
            source.boldSpacing = original.boldSpacing;
            source.normalStyle = original.normalStyle;
            source.boldStyle = original.boldStyle;
            source.italicStyle = original.italicStyle;
            source.name = original.name + " Polish";
            // Static population fixes the atlas to the glyphs just added, so no further characters
            // are rasterized into it later.
            source.atlasPopulationMode = AtlasPopulationMode.Static;
            if (original.fallbackFontAssetTable == null)
            {
                original.fallbackFontAssetTable = new List<TMP_FontAsset>();
            }
            original.fallbackFontAssetTable.Insert(0, source);
            foreach (char letter in missing.ToString())
            {
                // Clears any lookup entry for each missing letter so it is resolved through the
                // fallback list just inserted; Remove does nothing for letters that have no entry.
                original.characterLookupTable.Remove(letter);
            }
            Logger.LogInfo(original.name + " added " + missing + " from " + source.faceInfo.familyName);
            return true;
        }

        private void Update()
        {
            // With an empty table, including after a failed load, no periodic work runs at all.
            if (translations.Count == 0 || Time.unscaledTime < nextRun)
            {
                return;
            }
            nextRun = Time.unscaledTime + 4f;
            ExtendLoadedFonts();
            LocalizeRealGraffiti();
            // Errors from the I2 pass are expected while the game is still starting. They are
            // caught so the font and graffiti work keeps running, and the pass is retried on the
            // next run.
            try { ApplyTranslations(); }
            catch (Exception ex)
            {
                if (!loggedSuccess) Logger.LogWarning("I2 initialization pending: " + ex.Message);
            }
        }
    }
}
