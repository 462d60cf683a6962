using Urho;

namespace GDF
{
    /// <summary>
    /// A white box for text input.
    /// </summary>
    public class TextInput2d : gdf_Element2d
    {
        /// <summary>
        /// A text input box drawn at the depth as priority.
        /// </summary>
        public TextInput2d(string name, uint depth) : base(name, depth)
        {
            gdf_AddPart(new BorderImage());
        }
    }
}
