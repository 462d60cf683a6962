/*
 * Manages an optional Light component on the owner's light node. SetEnabled creates it and
 * SetDisabled removes it. While a light exists, gdf_Update copies the public settings onto it each
 * frame and places it at the owner's position plus Offset.
 */
using System;
using Urho;

namespace GDF.gdf_Instance
{
    public class gdf_InstanceLight
    {
        Instance owner;

        Light light;

        public bool CastsShadows = true;
        public Color Color = Color.Yellow;
        public float Brightness = 1f;
        public float Range = 10;
        public Vector3 Offset = Vector3.Zero;

        public gdf_InstanceLight(Instance owner)
        {
            this.owner = owner;
        }

        public void SetEnabled()
        {
            // Existing components are removed first, so repeated enabling leaves just one light.
            owner.gdf_Node_Light.RemoveAllComponents();
            light = owner.gdf_Node_Light.CreateComponent<Light>();
        }
        public void SetDisabled()
        {
            owner.gdf_Node_Light.RemoveAllComponents();
            light = null;
        }

        public void gdf_Update()
        {
            if(light != null)
            {
                light.CastShadows = CastsShadows;
                light.Color = Color;
                light.Brightness = Brightness;
                light.Range = Range;

                // Shadow intensity is fixed and cannot be set through a field.
                light.ShadowIntensity = 0.5f;

                owner.gdf_Node_Light.Position = owner.Position + Offset;

                // The global setting overrides the light's on state on every update.
                light.Enabled = Game.Settings.EnableLights;
            }
        }
    }
}
