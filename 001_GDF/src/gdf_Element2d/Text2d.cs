using System;
using Urho;

namespace GDF
{
    /// <summary>
    /// A line of text whose top left corner, or top centre after SetHorizontalAlignmentCenter, lies
    /// at Position plus Offset.
    /// </summary>
    public class Text2d : gdf_Element2d
    {
        readonly Text text;
        float fontSize = 20f;
        bool center = false;

        /// <summary>
        /// A shift in UI units added to Position.
        /// </summary>
        public Vector2 Offset;

        /// <summary>
        /// A text drawn at the depth as priority.
        /// </summary>
        public Text2d(string name, string text, uint depth) : base(name, depth)
        {
            this.text = gdf_AddPart(new Text());
            SetText(text);
        }

        /// <summary>
        /// Sets the text shown.
        /// </summary>
        public void SetText(string text)
        {
            this.text.Value = text;
        }

        /// <summary>
        /// Sets the colour of the text.
        /// </summary>
        public void SetColor(Color color)
        {
            text.Color = color;
        }

        /// <summary>
        /// Sets the font size in pixels for a window 1280 wide; it grows and shrinks with the window.
        /// </summary>
        public void SetFont(float size)
        {
            fontSize = size;
        }

        /// <summary>
        /// Centres the text on X instead of starting it there.
        /// </summary>
        public void SetHorizontalAlignmentCenter()
        {
            center = true;
        }

        /// <summary>
        /// Sizes and places the text in pixels (Internal gdf use).
        /// </summary>
        public override void gdf_Update()
        {
            if (IsDeleted)
            {
                return;
            }
            text.FontSize = fontSize * Game.gdf_Window.Graphics.Width / 1280f;
            float scale = gdf_PixelsPerUnit;
            float x = (X + Offset.X) * scale - (center ? text.Size.X / 2f : 0f);
            text.Position = new IntVector2((int)Math.Round(x), (int)Math.Round((Y + Offset.Y) * scale));
        }
    }
}
