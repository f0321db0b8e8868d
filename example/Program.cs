// The start: does the host's part, as the game and BepInEx would. It sets up a small scene of the
// game's objects, loads the plug-in as BepInEx does, plays frames across the plug-in's 4-second
// passes, calls the game's patched methods and prints what the game then shows.
using CloverPitPolishMod;
using I2.Loc;
using Panik;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Textures;

string pluginDirectory = Path.GetDirectoryName(typeof(PolishPlugin).Assembly.Location);

// The game's English texts in I2, and a menu that prints itself whenever I2 relocalizes.
LanguageSource source = new LanguageSource();
source.AddLanguage("English", "en");
string[] menu = { "MENU_PLAY", "MENU_OPTIONS", "MENU_QUIT", "MENU_CREDITS" };
string[] english = { "Play", "Options", "Quit", "Credits" };
for (int i = 0; i < menu.Length; i++)
    source.mTerms.Add(new TermData { Term = menu[i], Languages = new[] { english[i] } });
source.UpdateDictionary(true);
LocalizationManager.Sources.Add(source);
LocalizationManager.OnLocalize += ShowMenu;

// The game's fonts, with ASCII letters only, and a text using each.
const string Ascii = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
TMP_FontAsset[] fonts = { LoadFont("FontMain", "BebasNeue-Regular.ttf"), LoadFont("FontMenuDyslexic", "OpenDyslexic-Regular.otf") };

// The artwork: a light label with dark lettering on the Lucky Charms sign, the graffiti and the DLC banner.
Material label = new Material { name = "Mat Lucky Charms Label" };
MatTextureSwitcher_Localizer sign = new GameObject("Sign").AddComponent<MatTextureSwitcher_Localizer>();
sign.sharedMat = label;
sign.textureEnglish = Paint("Texture_CharmLabel_EN", 96, 32, (x, y) => y >= 13 && y <= 18 && x >= 10 && x <= 85 && x % 4 != 0);
Material phone = new Material { name = "Mat Graffiti Phone" };
MatTextureSwitcher_Localizer graffiti = new GameObject("Graffiti").AddComponent<MatTextureSwitcher_Localizer>();
graffiti.sharedMat = phone;
graffiti.textureEnglish = Paint("Texture_DontTrustEveryone", 64, 32, (x, y) => x == y);
Material question = new Material { name = "Mat T Real Question", mainTexture = Paint("texture_real1", 32, 32, (x, y) => x == 16) };
Material exclamation = new Material { name = "Mat T Real", mainTexture = Paint("texture_real2", 32, 32, (x, y) => y == 16) };
MainMenuScript mainMenu = new GameObject("MainMenu").AddComponent<MainMenuScript>();
mainMenu.adDLC_RawImage = new GameObject("DlcBanner").AddComponent<RawImage>();
mainMenu.adDlcTextures = new Texture[] { Paint("EN_Unholy_Fusion_DLC_Available_now", 64, 16, (x, y) => x < 8) };

// BepInEx loads the plug-in: a new GameObject with the plug-in added, whose Awake runs at once.
new GameObject("BepInEx_Manager").AddComponent<PolishPlugin>();

Console.WriteLine("Startup texts:");
foreach (string key in new[] { "INTRO_WELCOME", "INTRO_DEADLINE", "UI_PROMPT_CONTINUE", "UI_PROMPT_YES", "UI_PROMPT_NO", "POP_UP_TITLE_WARNING", "MENU_PLAY" })
    Console.WriteLine("  " + key + " = " + Translation.Get(key).Replace("\n", " / "));
ShowMenu();

// Ten seconds at 30 frames a second: the plug-in's passes run at the start, after 4 s and after 8 s.
FrameRunner.Run(300, 1f / 30f);

ShowMenu();
sign.Refresh();
graffiti.Refresh();
mainMenu.OptionsUpdateText_Desktop();
Console.WriteLine("Lucky Charms sign shows " + label.mainTexture.name + ":");
Color32[] shown = ReadBack(label.mainTexture);
for (int row = 11; row <= 20; row++)
    Console.WriteLine("  " + string.Concat(Enumerable.Range(0, 96).Select(x => shown[(31 - row) * 96 + x].r < 150 ? '#' : '.')));
Console.WriteLine("Graffiti shows " + phone.mainTexture.name + ", " + question.mainTexture.name + ", " + exclamation.mainTexture.name);
Console.WriteLine("DLC banner shows " + mainMenu.adDLC_RawImage.texture.name);
foreach (TMP_FontAsset font in fonts)
{
    TMP_FontAsset fallback = font.fallbackFontAssetTable?.FirstOrDefault();
    Console.WriteLine(font.name + " falls back on " + (fallback == null ? "nothing" : fallback.name + " (" + fallback.faceInfo.familyName
        + ") for " + string.Concat(fallback.characterTable.Select(character => (char)character.unicode))));
}

void ShowMenu() =>
    Console.WriteLine("Menu (" + LocalizationManager.CurrentLanguage + "): " + string.Join(", ", menu.Select(Translation.Get)));

TMP_FontAsset LoadFont(string name, string file)
{
    TMP_FontAsset font = TMP_FontAsset.CreateFontAsset(Path.Combine(pluginDirectory, "fonts", file), 0, 90, 9, GlyphRenderMode.SDFAA, 1024, 1024);
    font.name = name;
    font.TryAddCharacters(Ascii, out _, false);
    new GameObject(name + " Text").AddComponent<TMP_Text>().font = font;
    return font;
}
