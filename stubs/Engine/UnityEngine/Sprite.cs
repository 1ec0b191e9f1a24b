// Engine stand-in: a sprite drawn from a texture.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            // Unlike Unity's sprite, this one keeps no rect, pivot or pixelsPerUnit.
            return new Sprite { texture = texture, border = border };
        }
    }
}
