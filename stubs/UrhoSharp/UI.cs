// Stand-in for UrhoSharp's user interface: the UI subsystem with its root element and the element
// kinds GDF's 2D interface puts on it. Elements hold their data (pixel position and size, colour,
// text and font size, texture, visibility, draw priority, parent and children); nothing is drawn.
using System.Collections.Generic;

namespace Urho
{
    public partial class Application
    {
        UI ui;

        /// <summary>
        /// The user interface subsystem.
        /// </summary>
        public UI UI { get { return ui ?? (ui = new UI()); } }
    }

    public partial class ResourceCache
    {
        /// <summary>
        /// The texture of that name under the resource folders, e.g. "Images/a.png", or null.
        /// </summary>
        public Texture2D GetTexture2D(string name) { return get<Texture2D>(name); }
    }

    /// <summary>
    /// A texture loaded from an image file (the stand-in keeps only its name).
    /// </summary>
    public partial class Texture2D : Resource
    {
    }

    /// <summary>
    /// The UI subsystem: everything on screen hangs under Root.
    /// </summary>
    public partial class UI
    {
        /// <summary>
        /// The root element of the screen.
        /// </summary>
        public UIElement Root { get; } = new UIElement();
    }

    /// <summary>
    /// A rectangle on screen, placed in pixels from the top left of its parent.
    /// </summary>
    public partial class UIElement
    {
        readonly List<UIElement> children = new List<UIElement>();

        /// <summary>The name, for finding the element.</summary>
        public string Name { get; set; } = "";
        /// <summary>The top left corner in pixels from the parent's top left.</summary>
        public IntVector2 Position { get; set; }
        /// <summary>The width and height in pixels.</summary>
        public IntVector2 Size { get; set; }
        /// <summary>The colour, white by default.</summary>
        public Color Color { get; set; } = Color.White;
        /// <summary>Whether the element is shown.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Draw order: a higher priority is drawn over a lower one.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>The element this one hangs under, or null.</summary>
        public UIElement Parent { get; private set; }
        /// <summary>The elements under this one, in the order they were added.</summary>
        public IReadOnlyList<UIElement> Children { get { return children; } }

        /// <summary>
        /// Adds the element as the last child, taking it from its former parent.
        /// </summary>
        public void AddChild(UIElement element)
        {
            element.Remove();
            children.Add(element);
            element.Parent = this;
        }

        /// <summary>
        /// Takes the element from its parent; nothing happens when it has none.
        /// </summary>
        public void Remove()
        {
            Parent?.children.Remove(this);
            Parent = null;
        }
    }

    /// <summary>
    /// A rectangle filled with a texture tinted by Color, or with Color alone when Texture is null.
    /// </summary>
    public partial class BorderImage : UIElement
    {
        /// <summary>The texture shown, or null.</summary>
        public Texture2D Texture { get; set; }
    }

    /// <summary>
    /// A text that sizes itself to its content.
    /// </summary>
    public partial class Text : UIElement
    {
        string value = "";
        float fontSize = 12f;

        /// <summary>The text shown; null counts as empty.</summary>
        public string Value { get { return value; } set { this.value = value ?? ""; measure(); } }
        /// <summary>The font size in pixels.</summary>
        public float FontSize { get { return fontSize; } set { fontSize = value; measure(); } }

        void measure()
        {
            // A monospaced font is assumed: each glyph is 0.6 of the font size wide and each line
            // as high as the font size.
            string[] lines = value.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = System.Math.Max(longest, line.Length);
            }
            Size = new IntVector2((int)System.Math.Ceiling(longest * fontSize * 0.6f), (int)System.Math.Ceiling(lines.Length * fontSize));
        }
    }
}
