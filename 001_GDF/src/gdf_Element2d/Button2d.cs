namespace GDF
{
    /// <summary>
    /// An image with a Text2d on it, centred across the image at its top (move it with the text's
    /// Offset) and drawn over it.
    /// </summary>
    public class Button2d : Image2d
    {
        readonly Text2d text;

        /// <summary>
        /// A button from an image in Data/Images/ with an empty text on it.
        /// </summary>
        public Button2d(string name, string filename, uint depth) : base(name, filename, depth)
        {
            text = new Text2d(name, "", depth + 1);
            text.SetHorizontalAlignmentCenter();
        }

        /// <summary>
        /// Shows or hides the button and its text at once.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                text.Visible = value;
            }
        }

        /// <summary>
        /// The text on the button.
        /// </summary>
        public Text2d GetText2d()
        {
            return text;
        }

        /// <summary>
        /// True while the left mouse button is down and the room's cursor lies inside the button.
        /// </summary>
        public bool IsClicked()
        {
            return MouseButtonLeft;
        }

        /// <summary>
        /// Places the button and its text in pixels (Internal gdf use).
        /// </summary>
        public override void gdf_Update()
        {
            base.gdf_Update();
            text.X = X + Size.X / 2f;
            text.Y = Y;
            text.gdf_Update();
        }

        /// <summary>
        /// Takes the button and its text off the screen.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            text.Destroy();
        }
    }
}
