using Urho;

namespace GDF
{
    /// <summary>
    /// A plain white rectangle.
    /// </summary>
    public class Rectangle2d : gdf_Element2d
    {
        /// <summary>
        /// A rectangle drawn at the depth as priority.
        /// </summary>
        public Rectangle2d(string name, uint depth) : base(name, depth)
        {
            gdf_AddPart(new BorderImage());
        }
    }
}
