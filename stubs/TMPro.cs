// Stand-in for TextMeshPro (TMPro): font assets read real font files through SixLabors.Fonts and
// keep a table of the characters they hold; no glyph atlas is rendered.
using System;
using System.Collections.Generic;
using SixLabors.Fonts;
using SixLabors.Fonts.Unicode;
using UnityEngine;

namespace TMPro
{
    public enum AtlasPopulationMode { Static, Dynamic }
    public enum GlyphRenderMode { SDFAA }

    public struct FaceInfo
    {
        public string familyName;
        public float pointSize;
    }

    public class TMP_Character
    {
        public uint unicode;
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        private Font face;

        public FaceInfo faceInfo;
        public int atlasPadding;
        public GlyphRenderMode atlasRenderMode;
        public float normalSpacingOffset, boldSpacing, normalStyle, boldStyle;
        public byte italicStyle;
        public AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic;
        public List<TMP_FontAsset> fallbackFontAssetTable;
        public List<TMP_Character> characterTable = new List<TMP_Character>();
        public Dictionary<uint, TMP_Character> characterLookupTable = new Dictionary<uint, TMP_Character>();

        /// <summary>Loads the face from a font file; null when the file can't be loaded.</summary>
        public static TMP_FontAsset CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize, int atlasPadding,
            GlyphRenderMode renderMode, int atlasWidth, int atlasHeight)
        {
            FontFamily family;
            try
            {
                family = new FontCollection().Add(fontFilePath);
            }
            catch (Exception)
            {
                return null;
            }
            return new TMP_FontAsset
            {
                name = family.Name,
                face = family.CreateFont(samplingPointSize),
                faceInfo = new FaceInfo { familyName = family.Name, pointSize = samplingPointSize },
                atlasPadding = atlasPadding,
                atlasRenderMode = renderMode,
            };
        }

        /// <summary>Adds each character that the face has a glyph for; the others come back in missingCharacters.</summary>
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures = false)
        {
            missingCharacters = "";
            foreach (char letter in characters)
            {
                if (characterLookupTable.ContainsKey(letter))
                    continue;
                if (face.TryGetGlyphs(new CodePoint(letter), out IReadOnlyList<Glyph> glyphs)
                    && glyphs.Count > 0 && glyphs[0].GlyphMetrics.GlyphType != GlyphType.Fallback)
                {
                    TMP_Character character = new TMP_Character { unicode = letter };
                    characterTable.Add(character);
                    characterLookupTable[letter] = character;
                }
                else
                {
                    missingCharacters += letter;
                }
            }
            return missingCharacters.Length == 0;
        }
    }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font { get; set; }
        public bool havePropertiesChanged { get; set; }

        /// <summary>Marks the text to be rebuilt with its font's current glyphs.</summary>
        public void SetAllDirty() => havePropertiesChanged = true;
    }
}
