// Stand-in for the game's own classes that the plug-in patches, with the game's behaviour in
// plain form. The patched methods are kept out of line so that Harmony's patch reaches every caller.
using System.Runtime.CompilerServices;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Panik
{
    public static class Translation
    {
        /// <summary>The key's text in the current language, or the key itself when no source has one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get(string key)
        {
            foreach (LanguageSource source in LocalizationManager.Sources)
            {
                string text = source.GetTranslation(key, LocalizationManager.CurrentLanguage);
                if (!string.IsNullOrEmpty(text))
                    return text;
            }
            return key;
        }
    }
}

public class MatTextureSwitcher_Localizer : MonoBehaviour
{
    public Material sharedMat;
    public Texture textureEnglish;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Refresh() => sharedMat.mainTexture = textureEnglish;
}

public class MainMenuScript : MonoBehaviour
{
    public RawImage adDLC_RawImage;
    /// <summary>The DLC banners, the English one first.</summary>
    public Texture[] adDlcTextures;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OptionsUpdateText_Desktop() => adDLC_RawImage.texture = adDlcTextures[0];
}
