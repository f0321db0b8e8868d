/*
 * Tests the plug-in's artwork localization. Each test builds materials with English textures and
 * starts the plug-in. It then drives the plug-in through a switcher's Refresh, a Pass or the
 * menu's text update. Finally it checks which texture each material or image shows, the pixels
 * read back, and how often the log reports the work.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Textures;

namespace CloverPitPolishMod.Tests
{
    public class ArtworkTests : Scene
    {
        /// <summary>
        /// AddComponent sends Awake before this method sets the material and English texture, so
        /// only later calls such as Refresh see them.
        /// </summary>
        private static MatTextureSwitcher_Localizer Switcher(string material, Texture english)
        {
            MatTextureSwitcher_Localizer switcher = new GameObject("Switcher").AddComponent<MatTextureSwitcher_Localizer>();
            switcher.sharedMat = new Material { name = material };
            switcher.textureEnglish = english;
            return switcher;
        }

        /// <summary>
        /// Only the red channel is tested, so the letter colour (34, 21, 13) counts as dark and the
        /// wood colour (189, 163, 121) does not.
        /// </summary>
        private static bool IsDark(Color32 pixel) => pixel.r < 150;

        [Fact]
        public void TheShopSignIsRepaintedToReadTalizmany()
        {
            // English lettering: dark in rows 12 to 19 from column 4 to 92, and in row 11 from column 60.
            Texture2D english = Paint("Texture_CharmLabel_EN", 96, 32,
                (x, y) => (y >= 12 && y <= 19 || y == 11 && x >= 60) && x >= 4 && x <= 92);
            MatTextureSwitcher_Localizer sign = Switcher("Mat Lucky Charms Label", english);
            StartPlugin();

            sign.Refresh();

            Texture shown = sign.sharedMat.mainTexture;
            Assert.Equal("Texture_CharmLabel_PL", shown.name);
            Color32[] pixels = ReadBack(shown);
            // Rows are counted from the top while the pixels run bottom row first, so row 12 of
            // this 32-row image is index (31 - 12) * 96 + column, which is 1834 for column 10.
            Color32 At(int column, int row) => pixels[(31 - row) * 96 + column];
            // Row 12 holds no new letter: its old lettering takes the background of row 11 in even
            // columns and of row 20 in odd ones, or a plain wood colour where that is dark too.
            Assert.DoesNotContain(Enumerable.Range(4, 89), column => IsDark(At(column, 12)));
            Assert.Equal(At(10, 11), At(10, 12));
            Assert.Equal(At(11, 20), At(11, 12));
            // Column 60 is even, and row 11 is dark from column 60 on, so that pixel falls back to
            // the fixed wood colour.
            Assert.Equal(new Color32(189, 163, 121, 255), At(60, 12));
            // The T's top bar in row 13 from column 9, and the Y's stem ending in column 88.
            Assert.All(Enumerable.Range(9, 7), column => Assert.Equal(new Color32(34, 21, 13, 255), At(column, 13)));
            // Column 8 lies just left of the bar's seven columns, 9 to 15.
            Assert.False(IsDark(At(8, 13)));
            Assert.True(IsDark(At(85, 19)) && !IsDark(At(89, 19)));
            // The repainted texture has dropped its readable copy, so reading it throws in the
            // stub.
            Assert.Throws<ArgumentException>(() => ((Texture2D)shown).GetPixels32());

            // A second Refresh must reuse the texture already built, and the sign is logged only
            // once.
            sign.Refresh();
            Assert.Same(shown, sign.sharedMat.mainTexture);
            Assert.Equal(1, Count(Log, "Localized Lucky Charms sign: TALIZMANY"));
        }

        [Fact]
        public void ALabelOfAnotherSizeIsLeftToTheGame()
        {
            // Only the width differs from the 96 by 32 sign, and that alone keeps the English
            // texture.
            Texture2D english = Paint("Texture_CharmLabel_EN", 64, 32, (x, y) => false);
            MatTextureSwitcher_Localizer sign = Switcher("Mat Lucky Charms Label", english);
            StartPlugin();

            sign.Refresh();

            Assert.Same(english, sign.sharedMat.mainTexture);
        }

        [Fact]
        public void GraffitiShowTheirPatchedArtwork()
        {
            MatTextureSwitcher_Localizer phone = Switcher("Mat Graffiti", Paint("Texture_DontTrustEveryone", 64, 32, (x, y) => true));
            Material question = new Material { name = "Mat T Real Question", mainTexture = Paint("texture_real1", 32, 32, (x, y) => true) };
            Material exclamation = new Material { name = "Mat T Real", mainTexture = Paint("texture_real2", 32, 32, (x, y) => true) };
            StartPlugin();

            phone.Refresh();
            // The two loose materials have no switcher, so only the passes reach them, and a
            // second pass still logs texture_real2 once.
            Pass();
            Pass();

            Assert.Equal("Texture_DontTrustEveryone_PL", phone.sharedMat.mainTexture.name);
            Assert.Equal("texture_real1_PL", question.mainTexture.name);
            Assert.Equal("texture_real2_PL", exclamation.mainTexture.name);
            // The placeholder patch paints every pixel white.
            Assert.All(ReadBack(exclamation.mainTexture), pixel => Assert.Equal(new Color32(255, 255, 255, 255), pixel));
            Assert.Equal(1, Count(Log, "Localized artwork: texture_real2"));
        }

        [Fact]
        public void TheMainMenuShowsThePatchedDlcBanner()
        {
            MainMenuScript menu = new GameObject("MainMenu").AddComponent<MainMenuScript>();
            menu.adDLC_RawImage = new GameObject("Banner").AddComponent<RawImage>();
            menu.adDlcTextures = new Texture[] { Paint("EN_Unholy_Fusion_DLC_Available_now", 64, 16, (x, y) => true) };
            StartPlugin();

            menu.OptionsUpdateText_Desktop();

            Assert.Equal("EN_Unholy_Fusion_DLC_Available_now_PL", menu.adDLC_RawImage.texture.name);
        }

        /// <summary>
        /// Each case pairs text the log must hold with the bytes put in place of
        /// GraffitiTelefon.bin, or null for the last case. Traced, the cases are: a 32 by 32 header
        /// against the 64 by 32 texture; a span at 5 inside the two pixels from 4; two pixels from
        /// 2047 past the 2048 there are; five bytes for one pixel where four are used; and four
        /// bytes for two pixels.
        /// </summary>
        public static TheoryData<string, byte[]> BadPatches => new TheoryData<string, byte[]>
        {
            { "dimensions", Patch(32, 32, (0, 1, 4)) },
            { "span", Patch(64, 32, (4, 2, 8), (5, 1, 4)) },
            { "span", Patch(64, 32, (2047, 2, 8)) },
            { "Unexpected data", Patch(64, 32, (0, 1, 5)) },
            { "end of the stream", Patch(64, 32, (0, 2, 4)) },
            { "GraffitiTelefon.bin", null },
        };

        /// <summary>A patch file: the header, then for each span its index, its count and that many bytes.</summary>
        private static byte[] Patch(int width, int height, params (int Index, int Count, int Bytes)[] spans)
        {
            // The header holds width, height and span count as three 4-byte ints in BitConverter
            // order, so Patch(64, 32, (0, 1, 4)) gives 12 + 8 + 4 = 24 bytes.
            List<byte> data = new[] { width, height, spans.Length }.SelectMany(BitConverter.GetBytes).ToList();
            foreach ((int index, int count, int bytes) in spans)
                data.AddRange(BitConverter.GetBytes(index).Concat(BitConverter.GetBytes(count)).Concat(new byte[bytes]));
            return data.ToArray();
        }

        [Theory]
        [MemberData(nameof(BadPatches))]
        public void APatchThatDoesNotFitLeavesTheOriginalAndIsNotRetried(string reason, byte[] patch)
        {
            ReplaceFile("GraffitiTelefon.bin", patch);
            Texture2D english = Paint("Texture_DontTrustEveryone", 64, 32, (x, y) => true);
            MatTextureSwitcher_Localizer phone = Switcher("Mat Graffiti", english);
            StartPlugin();

            phone.Refresh();
            // The second Refresh checks that the failure is remembered, since the warning still
            // appears only once.
            phone.Refresh();

            Assert.Same(english, phone.sharedMat.mainTexture);
            Assert.Equal(1, Count(Log, "[Warning: CloverPit Polish] Could not localize artwork Texture_DontTrustEveryone"));
            Assert.Contains(reason, Log);
        }
    }
}
