using Urho;

namespace GDF
{
    /// <summary>
    /// A background image with a slider image on it: a square as high as the bar, at its left end.
    /// </summary>
    public class Slider2d : gdf_Element2d
    {
        readonly BorderImage slider;

        /// <summary>
        /// A slider from a background and a slider image in Data/Images/.
        /// </summary>
        public Slider2d(string name, string filenameBackground, string filenameSlider, uint depth) : base(name, depth)
        {
            gdf_AddPart(new BorderImage()).Texture = gdf_LoadImage(filenameBackground);
            slider = gdf_AddPart(new BorderImage(), 1);
            slider.Texture = gdf_LoadImage(filenameSlider);
        }

        /// <summary>
        /// Places the background and the slider in pixels (Internal gdf use).
        /// </summary>
        public override void gdf_Update()
        {
            base.gdf_Update();
            if (!IsDeleted)
            {
                gdf_Place(slider, Position, new Vector2(Size.Y, Size.Y));
            }
        }
    }
}
