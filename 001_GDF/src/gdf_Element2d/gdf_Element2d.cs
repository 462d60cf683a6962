using System;
using System.Collections.Generic;
using Urho;

namespace GDF
{
    /// <summary>
    /// Base of the 2D interface elements. Position and Size are in UI units: Room.UIWidth across and
    /// Room.UIHeight down, with 0, 0 at the top left. gdf_Update turns them into pixels for the
    /// engine's elements from the window width, so a change shows at the next update.
    /// </summary>
    public abstract class gdf_Element2d
    {
        /// <summary>
        /// The top left corner in UI units.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The width and height in UI units.
        /// </summary>
        public Vector2 Size = new Vector2(1f, 1f);

        /// <summary>
        /// The engine elements that draw this element; gdf_Update places the first one by Position
        /// and Size.
        /// </summary>
        protected readonly List<UIElement> gdf_parts = new List<UIElement>();

        readonly string name;
        readonly int priority;
        bool visible = true;

        /// <summary>
        /// Names the engine elements and draws them at the depth as priority.
        /// </summary>
        protected gdf_Element2d(string name, uint depth)
        {
            this.name = name;
            priority = (int)depth;
        }

        /// <summary>
        /// The left edge in UI units.
        /// </summary>
        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }

        /// <summary>
        /// The top edge in UI units.
        /// </summary>
        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }

        /// <summary>
        /// True once Destroy has taken the element off the screen.
        /// </summary>
        public bool IsDeleted { get; private set; }

        /// <summary>
        /// Shows or hides the element at once.
        /// </summary>
        public virtual bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                foreach (UIElement part in gdf_parts)
                {
                    part.Visible = value;
                }
            }
        }

        /// <summary>
        /// Places the engine elements in pixels (Internal gdf use). Does nothing once deleted.
        /// </summary>
        public virtual void gdf_Update()
        {
            if (!IsDeleted)
            {
                gdf_Place(gdf_parts[0], Position, Size);
            }
        }

        /// <summary>
        /// Takes the element off the screen and sets IsDeleted. A second call does nothing more.
        /// </summary>
        public virtual void Destroy()
        {
            foreach (UIElement part in gdf_parts)
            {
                part.Remove();
            }
            IsDeleted = true;
        }

        /// <summary>
        /// Puts an engine element on the screen for this element, drawn priorityAbove over its depth.
        /// </summary>
        protected T gdf_AddPart<T>(T part, int priorityAbove = 0) where T : UIElement
        {
            part.Name = name;
            part.Priority = priority + priorityAbove;
            part.Visible = visible;
            Game.gdf_Window.UI.Root.AddChild(part);
            gdf_parts.Add(part);
            return part;
        }

        /// <summary>
        /// Pixels per UI unit: the window width over Room.UIWidth, the same across and down.
        /// </summary>
        protected static float gdf_PixelsPerUnit
        {
            get { return Game.gdf_Window.Graphics.Width / Game.CurrentRoom.UIWidth; }
        }

        /// <summary>
        /// Places an engine element at a position and size in UI units.
        /// </summary>
        protected static void gdf_Place(UIElement part, Vector2 position, Vector2 size)
        {
            float scale = gdf_PixelsPerUnit;
            part.Position = new IntVector2((int)Math.Round(position.X * scale), (int)Math.Round(position.Y * scale));
            part.Size = new IntVector2((int)Math.Round(size.X * scale), (int)Math.Round(size.Y * scale));
        }

        /// <summary>
        /// The texture of a file in Data/Images/, or null for a null filename or a missing file.
        /// </summary>
        protected static Texture2D gdf_LoadImage(string filename)
        {
            return filename == null ? null : Game.gdf_Window.ResourceCache.GetTexture2D("Images/" + filename);
        }
    }
}
