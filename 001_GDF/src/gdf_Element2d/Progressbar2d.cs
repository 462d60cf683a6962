using Urho;

namespace GDF
{
    /// <summary>
    /// The grey trough of a progress bar.
    /// </summary>
    public class Progressbar2d : gdf_Element2d
    {
        /// <summary>
        /// A progress bar drawn at the depth as priority.
        /// </summary>
        public Progressbar2d(string name, uint depth) : base(name, depth)
        {
            gdf_AddPart(new BorderImage()).Color = Color.Gray;
        }
    }
}
