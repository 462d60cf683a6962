namespace GDF
{
    /// <summary>
    /// The enumerations of the engine. A class rather than a namespace, so that `Enums.X` resolves
    /// in every file that has `using GDF;`.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Quality levels; stored settings index them by position as the configuration screen lists
        /// them ("Super" to "Slecht"), so Best to Poor keep the values 0 to 4.
        /// </summary>
        public enum Quality { Best, Good, Medium, Low, Poor, High }

        /// <summary>
        /// Shapes of a model or collider.
        /// </summary>
        public enum Shapes { NoShape, Box, Sphere, Cone, Cylinder, HalfSphere, Torus, Mdl }

        /// <summary>
        /// Modes of the room camera.
        /// </summary>
        public enum CameraModes { Free, FirstPerson, ThirdPerson, LookAt, Controlled }

        /// <summary>
        /// Material kinds for gdf_InstanceModel.SetMaterial.
        /// </summary>
        public enum Material { Add, Multiply, Normal, Unlit, Alpha, RenderPass_postalpha, RenderPass_alpha, ParallaxMat_specular }

        /// <summary>
        /// Technique files of the engine (Techniques/name.xml).
        /// </summary>
        public enum Techniques { Diff, DiffAdd, DiffMultiply, DiffUnlit, DiffAlpha, NoTexture, NoTextureAdd, NoTextureMultiply, NoTextureUnlit, NoTextureAlpha }

        /// <summary>
        /// Draw priority of 2D elements; the value is the priority.
        /// </summary>
        public enum Depth { _7_Center = 7, _13_Closer = 13 }

        /// <summary>
        /// State of a route of the PathFinder.
        /// </summary>
        public enum PathFinderStatus { Busy, Completed, NoRouteFound }

        /// <summary>
        /// State of a host in the lobby, as sent to the lobby server.
        /// </summary>
        public enum LobbyServerStatus { NotConnected = 0, Open = 1, FullOrClosed = 2 }

        /// <summary>
        /// Whether a master sends its continual fields every message interval.
        /// </summary>
        public enum NetworkSynchronisationMode { SendContinually, DontSendContinually }

        /// <summary>
        /// When an update of a master goes out: at once or at the next message interval.
        /// </summary>
        public enum NetworkMessageTime { Direct, AfterInterval }

        /// <summary>
        /// Value types a network message can carry; the names are the .NET type names (Bool is
        /// also named Boolean, a bool's type name).
        /// </summary>
        public enum NetworkMessageValueType : byte { Bool, Byte, Int16, Single, String, UInt32, Int32, Boolean = Bool }

        /// <summary>
        /// Message kinds in the second byte of a message; they share one byte space with
        /// NetworkClientMessageType, and none is 42 (the terminator byte).
        /// </summary>
        public enum NetworkMessageType : byte { Continually = 9, Creation = 10, Destruction = 11, SynchronisedFieldValue = 12, Update = 13, NetworkId = 30, DirectMessageToServer = 31, LobbyFull = 32 }

        /// <summary>
        /// Client message kinds in the second byte of a message; InstanceCreation is the Creation
        /// sync message.
        /// </summary>
        public enum NetworkClientMessageType : byte { InstanceCreation = 10, RoomMessage = 20, ReceiveMessage = 21, UserDisconnected = 22, RequestInstances = 23, Counter = 24 }
    }
}
