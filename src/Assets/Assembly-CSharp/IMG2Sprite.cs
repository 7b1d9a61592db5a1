using UnityEngine;
using System.Linq;
using System.IO;

public class IMG2Sprite : MonoBehaviour
{
    private static IMG2Sprite _instance;

    /// <summary>
    /// Lazy lookup, cached once found. Stays null if no IMG2Sprite is in the scene.
    /// </summary>
    public static IMG2Sprite instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<IMG2Sprite>();
            }
            return _instance;
        }
    }

    public Sprite LoadNewSprite(string FilePath, float PixelsPerUnit = 100.0f, SpriteMeshType spriteType = SpriteMeshType.Tight)
    {

        // Load a PNG or JPG image from disk to a Texture2D, assign this texture to a new sprite and return its reference

        Texture2D SpriteTexture = LoadTexture(FilePath);
        if (SpriteTexture == null)
        {
            return null;
        }
        // Pivot (0,0) is the bottom-left corner.
        Sprite NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit, 0, spriteType);

        return NewSprite;
    }

    public Texture2D LoadTexture(string FilePath)
    {

        // Load a PNG or JPG file from disk to a Texture2D
        // Returns null if load fails

        if (File.Exists(FilePath))
        {
            var fileData = File.ReadAllBytes(FilePath);
            // The 2x2 size is a placeholder; LoadImage resizes it to the image. Null comes back if
            // the file is missing or the data does not decode.
            var tex2D = new Texture2D(2, 2);
            if (tex2D.LoadImage(fileData))           // Auto-resizes the texture dimensions
                return tex2D;
        }
        return null;
    }
}
