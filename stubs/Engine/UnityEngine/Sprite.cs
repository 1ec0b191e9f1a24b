// Engine stand-in: a sprite drawn from a texture.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        internal Sprite(Texture2D texture)
        {
            this.texture = texture;
        }
    }
}
