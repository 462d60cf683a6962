using Urho;

namespace GDF
{
    /// <summary>
    /// An image from Data/Images/, tinted by its colour. Without a file it is a plain rectangle.
    /// </summary>
    public class Image2d : gdf_Element2d
    {
        readonly BorderImage image;

        /// <summary>
        /// An image from Data/Images/; a null filename gives none.
        /// </summary>
        public Image2d(string name, string filename, uint depth) : base(name, depth)
        {
            image = gdf_AddPart(new BorderImage());
            SetImage(filename);
        }

        /// <summary>
        /// True while the left mouse button is down and the room's cursor lies inside the image.
        /// </summary>
        public bool MouseButtonLeft
        {
            get
            {
                float x = Game.Input.MouseX;
                float y = Game.Input.MouseY;
                return Game.Input.MouseButtonLeft && x >= X && x <= X + Size.X && y >= Y && y <= Y + Size.Y;
            }
        }

        /// <summary>
        /// Shows a file from Data/Images/; null shows no image.
        /// </summary>
        public void SetImage(string filename)
        {
            image.Texture = gdf_LoadImage(filename);
        }

        /// <summary>
        /// Tints the image; white shows it as it is.
        /// </summary>
        public void SetColor(Color color)
        {
            image.Color = color;
        }
    }
}
