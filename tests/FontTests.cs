/*
 * Tests how the plug-in gives the game's TextMeshPro fonts a fallback of Polish glyphs. Fonts are
 * built from files in the plug-in's fonts folder with chosen characters, and then a Pass runs. The
 * tests check the fallback's name, family, characters and place, and which texts are marked for
 * redraw. They also check that complete, unknown or failing fonts get nothing.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace CloverPitPolishMod.Tests
{
    public class FontTests : Scene
    {
        private const string Polish = "ĄĆĘŁŃÓŚŹŻąćęłńóśźż";

        private static TMP_FontAsset Font(string name, string file, string characters)
        {
            TMP_FontAsset font = TMP_FontAsset.CreateFontAsset(Path.Combine(PluginDirectory, "fonts", file), 0, 90, 9, GlyphRenderMode.SDFAA, 1024, 1024);
            font.name = name;
            font.TryAddCharacters(characters, out _, false);
            return font;
        }

        private static TMP_Text Text(TMP_FontAsset font, bool enabled)
        {
            TMP_Text text = new GameObject("Text").AddComponent<TMP_Text>();
            text.font = font;
            text.enabled = enabled;
            return text;
        }

        [Fact]
        public void PolishGlyphsBecomeTheFirstFallbackOfTheGameFonts()
        {
            TMP_FontAsset main = Font("FontMain", "BebasNeue-Regular.ttf", "ABCĄĘ");
            TMP_FontAsset other = Font("Other", "BebasNeue-Regular.ttf", "ABC");
            main.fallbackFontAssetTable = new List<TMP_FontAsset> { other };
            TMP_FontAsset dyslexic = Font("FontMenuDyslexic", "OpenDyslexic-Regular.otf", "ABC");
            TMP_Text shown = Text(main, true), hidden = Text(main, false);
            StartPlugin();

            Pass();

            TMP_FontAsset fallback = main.fallbackFontAssetTable[0];
            Assert.Equal("FontMain Polish", fallback.name);
            Assert.Equal("Bebas Neue", fallback.faceInfo.familyName);
            // Main already has Ą and Ę, so the fallback holds the other 16 of the 18 letters.
            Assert.Equal("ĆŁŃÓŚŹŻąćęłńóśźż", string.Concat(fallback.characterTable.Select(c => (char)c.unicode)));
            Assert.Equal(AtlasPopulationMode.Static, fallback.atlasPopulationMode);
            // The new fallback goes first, and the existing one moves to index 1.
            Assert.Same(other, main.fallbackFontAssetTable[1]);
            Assert.Equal("FontMenuDyslexic Polish", dyslexic.fallbackFontAssetTable[0].name);
            Assert.Equal(Polish.Length, dyslexic.fallbackFontAssetTable[0].characterTable.Count);
            Assert.True(shown.havePropertiesChanged);
            // Only the enabled text is marked as changed.
            Assert.False(hidden.havePropertiesChanged);
            Assert.Contains("FontMain added ĆŁŃÓŚŹŻąćęłńóśźż from Bebas Neue", Log);
        }

        [Fact]
        public void FontsThatNeedNothingOrAreNotTheGamesAreLeftAlone()
        {
            // Three fonts are left alone here: one holding every Polish letter, one named
            // FontTitle, and a FontMain whose family is Arial.
            TMP_FontAsset complete = Font("FontSlot", "BebasNeue-Regular.ttf", "ABC" + Polish);
            TMP_FontAsset otherName = Font("FontTitle", "BebasNeue-Regular.ttf", "ABC");
            TMP_FontAsset otherFamily = new TMP_FontAsset { name = "FontMain", faceInfo = new FaceInfo { familyName = "Arial", pointSize = 90 } };
            StartPlugin();

            Pass();

            Assert.All(new[] { complete, otherName, otherFamily }, font => Assert.Null(font.fallbackFontAssetTable));
            Assert.DoesNotContain("Polish glyphs for", Log);
        }

        [Fact]
        public void AMissingFontFileLogsAWarningAndTheFontIsNotRetried()
        {
            ReplaceFile(Path.Combine("fonts", "OpenDyslexic-Regular.otf"), null);
            TMP_FontAsset dyslexic = Font("FontMenuDyslexic", "BebasNeue-Regular.ttf", "ABC");
            // The family name points the plug-in at the OpenDyslexic file, which was just removed.
            dyslexic.faceInfo.familyName = "OpenDyslexic";
            StartPlugin();
            Pass();
            // The file is restored before the second pass to show that the failure is not retried
            // even once the file is back.
            RestoreFiles();

            Pass();

            Assert.Null(dyslexic.fallbackFontAssetTable);
            Assert.Equal(1, Count(Log, "[Warning: CloverPit Polish] Polish glyphs for FontMenuDyslexic: System.InvalidOperationException: Cannot load OpenDyslexic-Regular.otf"));
        }
    }
}
