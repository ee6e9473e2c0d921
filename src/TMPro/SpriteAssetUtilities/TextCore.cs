/*
 * Names the sprite sheet formats an import can choose, including none.
 */
using UnityEngine;

namespace TMPro.SpriteAssetUtilities
{
    public enum SpriteAssetImportFormats { None, TexturePacker };
}
