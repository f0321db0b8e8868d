/*
 * Tests plug-in start-up: loading the Polish table, installing the Harmony patches and answering
 * startup keys in Polish. Other keys, and startup keys the table lacks, go to the game's English
 * source built in the constructor. Bad table lines are skipped, while one unreadable value stops
 * loading altogether.
 */
using HarmonyLib;
using I2.Loc;
using Panik;
using Xunit;

namespace CloverPitPolishMod.Tests
{
    public class StartTests : Scene
    {
        public StartTests()
        {
            // The game's own English answers, which the plug-in hands the other keys to.
            LanguageSource source = new LanguageSource();
            source.AddLanguage("English", "en");
            source.mTerms.Add(new TermData { Term = "MENU_PLAY", Languages = new[] { "Play" } });
            source.mTerms.Add(new TermData { Term = "INTRO_MISSING", Languages = new[] { "Missing intro" } });
            source.mTerms.Add(new TermData { Term = "UI_PROMPT_YES", Languages = new[] { "Yes" } });
            source.UpdateDictionary(true);
            LocalizationManager.Sources.Add(source);
        }

        [Fact]
        public void StartLoadsTheTableAndAnswersStartupTextsInPolish()
        {
            StartPlugin();

            Assert.Contains("Loaded Polish entries: 9", Log);
            // The patches are found by this Harmony id.
            Assert.True(Harmony.HasAnyPatches("pl.cloverpit.translation"));
            Assert.Equal("Tak", Translation.Get("UI_PROMPT_YES"));
            Assert.Equal("Kontynuuj", Translation.Get("UI_PROMPT_CONTINUE"));
            Assert.Equal("Uwaga!", Translation.Get("POP_UP_TITLE_WARNING"));
            Assert.Equal("Termin mija za trzy dni.\nPowodzenia.", Translation.Get("INTRO_DEADLINE"));
            // A key outside the startup set, and a startup key the table lacks, go to the game.
            Assert.Equal("Play", Translation.Get("MENU_PLAY"));
            Assert.Equal("Missing intro", Translation.Get("INTRO_MISSING"));
        }

        [Fact]
        public void LinesWithoutATabOrWithAnEmptyKeyAreSkipped()
        {
            // Only the third line counts: the first has no tab, the second has an empty key, and
            // the last is empty.
            ReplaceTable("no tab here\n\tVGFr\nUI_PROMPT_NO\tTmll\n\n");

            StartPlugin();

            Assert.Contains("Loaded Polish entries: 1", Log);
            Assert.Equal("Nie", Translation.Get("UI_PROMPT_NO"));
        }

        [Fact]
        public void AMalformedValueLogsTheErrorAndInstallsNoPatch()
        {
            // The first line is valid, yet the bad value on the second line drops the whole table.
            ReplaceTable("UI_PROMPT_NO\tTmll\nUI_PROMPT_YES\tnot base64!\n");

            StartPlugin();

            Assert.Contains("[Error: CloverPit Polish] Can't read Polish translations: System.FormatException", Log);
            Assert.DoesNotContain("Loaded Polish entries", Log);
            Assert.False(Harmony.HasAnyPatches("pl.cloverpit.translation"));
            // With no patch installed, the game's own English answer is returned.
            Assert.Equal("Yes", Translation.Get("UI_PROMPT_YES"));
        }
    }
}
