/*
 * Tests the plug-in's work on I2 Localization sources. After a Pass, every source gains a Polish
 * column, or reuses the one it has, filled from the plug-in's table. The current language becomes
 * Polish, and OnLocalize fires only when the language had to be switched.
 */
using I2.Loc;
using Panik;
using Xunit;

namespace CloverPitPolishMod.Tests
{
    public class I2Tests : Scene
    {
        /// <summary>
        /// Counts OnLocalize events. The handler is added in the constructor and removed in
        /// Dispose, since the event is static and would otherwise keep counting in later tests.
        /// </summary>
        private int relocalized;

        public I2Tests() => LocalizationManager.OnLocalize += CountRelocalize;

        private void CountRelocalize() => relocalized++;

        private static LanguageSource AddSource(string[] languages, params TermData[] terms)
        {
            LanguageSource source = new LanguageSource();
            foreach (string language in languages)
                source.AddLanguage(language, language.Substring(0, 2).ToLowerInvariant());
            source.mTerms.AddRange(terms);
            // The dictionary is rebuilt so that terms added straight into mTerms can be looked up.
            source.UpdateDictionary(true);
            LocalizationManager.Sources.Add(source);
            return source;
        }

        [Fact]
        public void PassesPutTheTableTermsIntoPolish()
        {
            string[] credits = { "Credits" };
            LanguageSource first = AddSource(new[] { "English" },
                new TermData { Term = "MENU_PLAY", Languages = new[] { "Play" } },
                new TermData { Term = "MENU_CREDITS", Languages = credits });
            LanguageSource second = AddSource(new[] { "English" }, new TermData { Term = "MENU_QUIT", Languages = new[] { "Quit" } });
            StartPlugin();

            Pass();

            Assert.Equal("Polish", LocalizationManager.CurrentLanguage);
            Assert.Equal("Graj", Translation.Get("MENU_PLAY"));
            Assert.Equal("Wyjście", Translation.Get("MENU_QUIT"));
            Assert.Equal(new[] { "Play", "Graj" }, first.mTerms[0].Languages);
            // Polish is appended after English, at index 1.
            Assert.Equal(1, second.GetLanguageIndex("Polish", false, false));
            // A term the table lacks stays as it was.
            Assert.Same(credits, first.mTerms[1].Languages);
            // The array itself is not written to.
            Assert.Equal(new[] { "Credits" }, credits);
            Assert.Equal(1, relocalized);
            Assert.Contains("I2 found, sources: 2, updated translations: 2, language: Polish", Log);
        }

        [Fact]
        public void ASourceThatHoldsPolishIsWrittenAtItsIndex()
        {
            LanguageSource source = AddSource(new[] { "Polish", "English" }, new TermData { Term = "MENU_PLAY", Languages = new[] { "Stare", "Play" } });
            StartPlugin();

            Pass();

            // No second Polish column is added.
            Assert.Equal(2, source.mLanguages.Count);
            Assert.Equal(new[] { "Graj", "Play" }, source.mTerms[0].Languages);
        }

        [Fact]
        public void LaterPassesRelocalizeOnlyWhenTheLanguageWasSwitchedBack()
        {
            AddSource(new[] { "English" }, new TermData { Term = "MENU_PLAY", Languages = new[] { "Play" } });
            StartPlugin();
            Pass();

            // A pass with Polish already current fires no OnLocalize.
            Pass();
            Assert.Equal(1, relocalized);

            // Switching back to English makes the next pass select Polish again and relocalize,
            // while the I2 summary is still logged only once.
            LocalizationManager.CurrentLanguage = "English";
            Pass();
            Assert.Equal("Polish", LocalizationManager.CurrentLanguage);
            Assert.Equal(2, relocalized);
            Assert.Equal(1, Count(Log, "I2 found"));
        }

        public override void Dispose()
        {
            LocalizationManager.OnLocalize -= CountRelocalize;
            base.Dispose();
        }
    }
}
