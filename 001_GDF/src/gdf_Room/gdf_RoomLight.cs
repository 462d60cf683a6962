/*
 * Wraps an Urho light node and a Zone that the constructor creates on that node. The public Color,
 * Direction, Brightness and Ambient fields are only written to the light and zone by gdf_Update.
 * gdf_Update also clamps them and resizes the zone's box to the current room.
 */
using Urho;
using GDF;

namespace GDF.gdf_Room
{
    /// <summary>
    /// Visually and non-visually displays the lightning in the 3D environment.
    /// </summary>
    public class gdf_RoomLight
    {
        #region
        private Urho.Light light;
        private Urho.Node lightNode;
        private Urho.Zone zone;
        #endregion

        #region Functions
        /// <summary>
        /// Set the fog.
        /// </summary>
        public void SetFog(float near, float far, Urho.Color color)
        {
            this.zone.FogColor = color;
            this.zone.FogEnd = far;
            this.zone.FogStart = near;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/sets if lights are visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.light.Enabled;
            }
            set
            {
                this.light.Enabled = value;
            }
        }
        public Urho.Color Color = Urho.Color.White;
        public Urho.Vector3 Direction = new Urho.Vector3(1,-1,0);
        public float Brightness = 0.5f;
        public float Ambient = 0.5f;
        #endregion

        public gdf_RoomLight(Urho.Node lightNode, Urho.Light light, Urho.Vector3 roomScale)
        {
            this.lightNode = lightNode;
            this.light = light;
            this.light.CastShadows = Game.Settings.EnableShadows;
            // Starts at -0.5 from the default Brightness. The first gdf_Update replaces it with 1
            // - Brightness / 1.5.
            this.light.ShadowIntensity = -this.Brightness;

            this.zone = this.lightNode.CreateComponent<Urho.Zone>();
            // A box centred on the origin. A room scale of 100 x 10 x 100 gives corners at (-50,
            // -5, -50) and (50, 5, 50).
            this.zone.SetBoundingBox(new BoundingBox(Vector3.Zero - (roomScale / 2), Vector3.Zero + (roomScale / 2)));

            // Ambient 0.5 gives 255 * 0.5 = 127.5, which the byte cast truncates to 127 in every
            // channel.
            byte amb = (byte)(255 * this.Ambient);
            this.zone.AmbientColor = Color.FromByteFormat(amb, amb, amb, amb);
        }

        public void gdf_Update()
        {
            // Clamped before use so that the byte cast below stays within 0 to 255 and Brightness
            // stays within 0 to 10.
            if(this.Ambient < 0)
                this.Ambient = 0;

            if (this.Ambient > 1)
                this.Ambient = 1;

            if (this.Brightness < 0)
                this.Brightness = 0;

            if (this.Brightness > 10)
                this.Brightness = 10;


            this.light.Color = this.Color; 

            this.light.Brightness = this.Brightness;

            // Brightness 0.5 gives about 0.667 and Brightness 1.5 gives 0. Values above 1.5 make
            // the intensity negative.
            this.light.ShadowIntensity = 1 - this.Brightness / 1.5f; // light's shadows

            lightNode.SetDirection(this.Direction);

            byte amb = (byte)(255 * this.Ambient);
            this.zone.AmbientColor = Color.FromByteFormat(amb, amb, amb, amb);

            // Follows Game.CurrentRoom.Size on every call, not the roomScale passed to the
            // constructor.
            this.zone.SetBoundingBox(new BoundingBox(Vector3.Zero - (Game.CurrentRoom.Size / 2), Vector3.Zero + (Game.CurrentRoom.Size / 2)));
        }
    }
}
