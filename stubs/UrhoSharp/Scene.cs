// Stand-in for UrhoSharp: the scene graph (Context, Node, Scene, Component) with local and world
// transforms computed for real. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Urho
{
    /// <summary>
    /// The engine context; the application owns one and scenes and resources are made in it.
    /// </summary>
    public partial class Context
    {
        /// <summary>The application that created this context, if any.</summary>
        internal Application Application;
    }

    /// <summary>
    /// Whether a node or component is replicated over the network or local only; kept, not acted on.
    /// </summary>
    public enum CreateMode
    {
        /// <summary>Replicated to clients.</summary>
        Replicated,
        /// <summary>Local to this machine.</summary>
        Local
    }

    /// <summary>
    /// A scene node: a transform relative to its parent, children and components.
    /// </summary>
    public partial class Node
    {
        readonly List<Node> children = new List<Node>();
        readonly List<Component> components = new List<Component>();
        Vector3 position = Vector3.Zero;
        Quaternion rotation = Quaternion.Identity;
        Vector3 scale = Vector3.One;

        /// <summary>Creates a node that is not in a scene yet.</summary>
        internal Node()
        {
            Enabled = true;
        }

        /// <summary>Whether the node is enabled.</summary>
        public bool Enabled { get; set; }
        /// <summary>True after Remove, or after the removal of an ancestor.</summary>
        public bool IsDeleted { get; private set; }
        /// <summary>The parent node, null for a scene or a removed node.</summary>
        public Node Parent { get; private set; }
        /// <summary>The scene at the root of this node's tree, or null.</summary>
        public Scene Scene { get { return Parent == null ? this as Scene : Parent.Scene; } }
        /// <summary>The components in creation order.</summary>
        public IList<Component> Components { get { return components.AsReadOnly(); } }

        /// <summary>Position relative to the parent.</summary>
        public Vector3 Position { get { return position; } set { position = value; } }
        /// <summary>Rotation relative to the parent.</summary>
        public Quaternion Rotation { get { return rotation; } set { rotation = value; } }
        /// <summary>Local forward direction (local +Z rotated by Rotation).</summary>
        public Vector3 Direction { get { return rotation * Vector3.UnitZ; } }

        /// <summary>
        /// The node whose transform this node's is relative to. The scene is the world itself: its
        /// own transform does not move its children (Window turns the root node, yet places the
        /// camera and the instances in world coordinates).
        /// </summary>
        Node frame { get { return Parent is Scene ? null : Parent; } }

        /// <summary>Position in the world.</summary>
        public Vector3 WorldPosition
        {
            get { return frame == null ? position : frame.WorldRotation * (frame.WorldScale * position) + frame.WorldPosition; }
        }

        /// <summary>Rotation in the world.</summary>
        public Quaternion WorldRotation
        {
            get { return frame == null ? rotation : frame.WorldRotation * rotation; }
        }

        /// <summary>Scale in the world (the product of the scales up the tree).</summary>
        public Vector3 WorldScale
        {
            get { return frame == null ? scale : frame.WorldScale * scale; }
        }

        /// <summary>Turns the node so that its local +Z points along direction in parent space.</summary>
        public void SetDirection(Vector3 direction)
        {
            rotation = Quaternion.FromLookDirection(direction);
        }

        /// <summary>Turns the node so that its +Z points along direction in world space.</summary>
        public void SetWorldDirection(Vector3 direction)
        {
            Quaternion world = Quaternion.FromLookDirection(direction);
            rotation = frame == null ? world : frame.WorldRotation.Inverse() * world;
        }

        /// <summary>Sets the scale so that the world scale becomes the given value.</summary>
        public void SetWorldScale(Vector3 worldScale)
        {
            scale = frame == null ? worldScale : worldScale / frame.WorldScale;
        }

        /// <summary>Creates a child node.</summary>
        public Node CreateChild(string name = "", CreateMode mode = CreateMode.Replicated, uint id = 0, bool temporary = false)
        {
            Node child = new Node();
            child.Parent = this;
            children.Add(child);
            return child;
        }

        /// <summary>Creates a component of type T on this node.</summary>
        public T CreateComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.Node = this;
            components.Add(component);
            component.OnAttached();
            return component;
        }

        /// <summary>The first component of type T (or derived), or null.</summary>
        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Removes and deletes every component of this node.</summary>
        public void RemoveAllComponents()
        {
            foreach (Component c in components)
                c.MarkDeleted();
            components.Clear();
        }

        /// <summary>Detaches the node from its parent and deletes it with its subtree.</summary>
        public void Remove()
        {
            Parent?.children.Remove(this);
            Parent = null;
            delete();
        }

        void delete()
        {
            IsDeleted = true;
            RemoveAllComponents();
            foreach (Node child in children)
            {
                child.Parent = null;
                child.delete();
            }
            children.Clear();
        }
    }

    /// <summary>
    /// The root node of a scene.
    /// </summary>
    public partial class Scene : Node
    {
        /// <summary>Creates an empty scene in a context.</summary>
        public Scene(Context context)
        {
            Context = context;
        }

        /// <summary>The context the scene was made in.</summary>
        public Context Context { get; private set; }
    }

    /// <summary>
    /// Base of everything that is attached to a node.
    /// </summary>
    public partial class Component
    {
        /// <summary>The node the component is attached to, null once removed.</summary>
        public Node Node { get; internal set; }
        /// <summary>Whether the component is enabled.</summary>
        public bool Enabled { get; set; } = true;
        /// <summary>True once the component is removed from its node.</summary>
        public bool IsDeleted { get; private set; }
        /// <summary>The scene of the node, or null.</summary>
        public Scene Scene { get { return Node?.Scene; } }

        /// <summary>Called once when the component has been attached to its node.</summary>
        internal virtual void OnAttached() {}

        internal void MarkDeleted()
        {
            IsDeleted = true;
            Node = null;
        }
    }
}
