/*
 * Checks the engine's world features by running rooms through the Harness: collider overlap tests,
 * rays from positions and from the cursor, instance looks reaching Urho models, materials and
 * lights, camera modes, the room light, and levels built from image maps. Most tests start the
 * empty World room, place instances with Put, advance frames with Harness.Step and compare
 * positions with the Near helpers. Two tests start the tower defence room and one the start
 * template room, to check the same features as those games use them. Files written by DataFile are
 * collected in the shared written list; map images from WriteMap are deleted by the test that
 * wrote them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Urho;
using Urho.Shapes;
using Xunit;
using Color = Urho.Color;
using TD = GDF_example_towerdefence;

namespace GDF.Tests
{
    /// <summary>Collisions and rays, instance looks, camera and room light, and levels from an image.</summary>
    public class WorldTests
    {
        /// <summary>
        /// A room whose Start and Step do nothing, so the instances a test reads are the ones it
        /// puts there, besides whatever the room sets up itself.
        /// </summary>
        public class World : Room
        {
            protected override void Start() { }
            protected override void Step() { }
        }

        /// <summary>
        /// Builds its level in Start from t3map.png, mapping red to Thing and green to Wall at
        /// scale 2, and keeps the results for the test to read.
        /// </summary>
        public class MapRoom : World
        {
            /// <summary>
            /// The instances made from the map, grouped by the colour key that matched them.
            /// </summary>
            public Dictionary<Color, List<Instance>> Created;
            /// <summary>
            /// Map size in world units; for the 4 by 3 image at scale 2 the test expects (8, 6).
            /// </summary>
            public IntVector2 MapSize;

            protected override void Start()
            {
                Created = CreateInstancesFromImage(new Dictionary<Color, Type> { { Color.Red, typeof(Thing) }, { Color.Green, typeof(Wall) } }, "t3map.png", out MapSize, 2);
            }
        }

        /// <summary>
        /// An instance with no behaviour of its own, so only the engine's motion and collision code
        /// acts on it; Wall derives from it so type filters can be checked with and without
        /// subtypes.
        /// </summary>
        public class Thing : Instance
        {
            public Thing(uint id) : base(id) { }
            protected override void Start() { }
            protected override void Step() { }
        }

        public class Wall : Thing
        {
            public Wall(uint id) : base(id) { }
        }

        /// <summary>
        /// Creates an instance of the type in the Harness room and gives it a box collider with
        /// edges of the given size or a sphere collider of that size; any other shape, such as
        /// NoShape, leaves the collider untouched. The collision assertions below hold with a size
        /// 1 box reaching 0.5 each side and a size 1 sphere having radius 0.5.
        /// </summary>
        static Instance Put(Type type, float x, float y, float z, Enums.Shapes shape = Enums.Shapes.Box, float size = 1)
        {
            Instance i = Harness.Room.InstanceCreate(x, y, z, type);
            if (shape == Enums.Shapes.Box) i.Collider.SetBox(Vector3.One * size);
            if (shape == Enums.Shapes.Sphere) i.Collider.SetSphere(size);
            return i;
        }

        /// <summary>
        /// Passes when the two points are within 0.01 of each other, enough for the float rounding
        /// of the traced values below.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 0.01f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Compares a 2D screen point by placing both points in the z = 0 plane.
        /// </summary>
        static void Near(float x, float y, Vector2 actual)
        {
            Near(new Vector3(x, y, 0), new Vector3(actual.X, actual.Y, 0));
        }

        /// <summary>
        /// Paths written by DataFile, deleted at the end of InstanceLookReachesTheUrhoObjects.
        /// </summary>
        static readonly List<string> written = new List<string>();

        /// <summary>
        /// Writes a file under Data in the base directory, where the engine's loaders look; a name
        /// such as "Models/t3.mdl" lands in a subfolder, which is created first.
        /// </summary>
        static void DataFile(string name, string text = "")
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            written.Add(path);
        }

        /// <summary>Rays as tower defence joins them: the cursor ray puts the placing cone on the ground tile under the cursor; over the road it hides.</summary>
        [Fact]
        public void TowerDefenceCursorRayPicksGroundTile()
        {
            var room = Harness.Start<TD.room_main>();
            Harness.Step();
            // Sets the room's non-public towerToPlace field by reflection to the laser tower type,
            // as if that tower were chosen.
            typeof(TD.room_main).GetField("towerToPlace", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(room, typeof(TD.instance_lasertower));
            Instance cone = room.GetInstanceByType(typeof(TD.instance_pointOfPlacement));
            // Projects a point on a ground tile to UI units and moves the cursor there, so the
            // cursor ray passes through that tile; the cone is expected on the tile at (-3, 1, 1).
            Vector2 onTile = room.GetWorldTo2Dposition(new Vector3(-3, 0.5f, 1));
            Harness.MoveCursor(onTile.X, onTile.Y);
            Harness.Step();
            Assert.Equal(new Vector3(-3, 1, 1), cone.Position);
            Vector2 onRoad = room.GetWorldTo2Dposition(new Vector3(-1, 0.5f, -5));
            Harness.MoveCursor(onRoad.X, onRoad.Y);
            Harness.Step();
            // Over the road the cone is moved to (1000, 1000, 1000), out of view.
            Assert.Equal(Vector3.One * 1000, cone.Position);
        }

        /// <summary>Collisions: box and sphere colliders against each other, against boxes and spheres of space, and points in instances.</summary>
        [Fact]
        public void CollidersMeetAsBoxesAndSpheres()
        {
            Room room = Harness.Start<World>();
            Instance a = Put(typeof(Thing), 0, 0, 0);
            Instance b = Put(typeof(Wall), 0.9f, 0, 0);
            Instance above = Put(typeof(Thing), 0, 1.1f, 0);
            Instance corner = Put(typeof(Thing), 0.9f, 0, -0.9f, Enums.Shapes.Sphere);
            Instance side = Put(typeof(Thing), -0.9f, 0, 0, Enums.Shapes.Sphere);
            Instance diagonal = Put(typeof(Thing), -1.6f, 0, 0.8f, Enums.Shapes.Sphere);
            Instance close = Put(typeof(Thing), -0.9f, 0, 0.95f, Enums.Shapes.Sphere);
            Instance none = Put(typeof(Thing), 0, 0, 0, Enums.Shapes.NoShape);

            // Spheres are round: boxes in their places would overlap in every pair below.
            Assert.False(room.DetectCollision(a, above));
            // The corner sphere's centre (0.9, 0, -0.9) is about 0.566 from a's box corner (0.5,
            // 0, -0.5), more than its radius 0.5, though boxes there would overlap.
            Assert.False(room.DetectCollision(a, corner));
            Assert.True(room.DetectCollision(side, a));
            Assert.True(room.DetectCollision(side, close));
            // Centres 0.7 apart in X and 0.8 in Z are about 1.063 apart, more than the two radii
            // of 0.5; boxes would overlap on both axes.
            Assert.False(room.DetectCollision(side, diagonal));
            // An instance with no shape meets nothing, even at a's own position.
            Assert.False(room.DetectCollision(none, a));
            // Thing includes the Wall b as a subtype; the ordering puts b last so the check does
            // not rely on the order the room returns.
            Assert.Equal(new[] { side, b }, a.DetectCollisions(typeof(Thing)).OrderBy(i => i.Id == b.Id));
            // The second type, Wall, is excluded, so b drops out.
            Assert.Equal(new[] { side }, a.DetectCollisions(typeof(Thing), typeof(Wall)));
            // With subtypes turned off only exact Things count, which also drops b.
            Assert.Equal(new[] { side }, a.DetectCollisions(typeof(Thing), null, false));

            // A box of space starting at (1.2, -1, -1) reaches b and the corner sphere but not a,
            // whose box ends at x = 0.5.
            Assert.Equal(new[] { b, corner }, room.InstancesAtPlace(new Vector3(1.2f, -1, -1), new Vector3(2, 1, 1), typeof(Thing)).OrderBy(i => i.Id == corner.Id));
            // The results fit 0.6 as the radius: a's face is 0.7 from this centre, so a is left
            // out, while the corner sphere's centre is about 0.949 away, within 0.6 + 0.5.
            Assert.Equal(new[] { corner }, room.InstancesAtPlace(new Vector3(0, 0, -1.2f), 0.6f, typeof(Thing)));
            // From (0, 0, -1) a's face at z = -0.5 is 0.5 away, inside the radius 0.6.
            Assert.True(room.InstanceAtPlace(new Vector3(0, 0, -1), 0.6f, a));
            Assert.False(room.InstanceAtPlace(Vector3.One * -1, Vector3.One, none));

            // (0.4, 0.4, 0.4) lies inside a's box, which spans -0.5 to 0.5 on each axis.
            Assert.True(Methods.PointInInstance(new Vector3(0.4f, 0.4f, 0.4f), a));
            // An offset of 0.3 in X and Z is about 0.424 from the centre, inside radius 0.5; the
            // next line's 0.4 and 0.4 give about 0.566, outside.
            Assert.True(Methods.PointInInstance(corner.Position + new Vector3(0.3f, 0, 0.3f), corner));
            Assert.False(Methods.PointInInstance(corner.Position + new Vector3(0.4f, 0, 0.4f), corner));
        }

        /// <summary>Rays: rays from a position and from the cursor, nearest hit first; world points to 2D.</summary>
        [Fact]
        public void RaysHitInOrderAndCursorMapsBothWays()
        {
            Room room = Harness.Start<World>();
            room.Camera.SetCameraMode_Free();
            // The free camera at (0, 0, -10) with zero rotation looks along +Z, through the
            // origin.
            room.Camera.Position = new Vector3(0, 0, -10);
            room.Camera.Rotation = Vector3.Zero;
            Instance box = Put(typeof(Thing), 0, 0, 0);
            // A size 2 sphere at z = 6, whose near surface is at z = 5.
            Instance ball = Put(typeof(Thing), 0, 0, 6, Enums.Shapes.Sphere, 2);
            Instance far = Put(typeof(Thing), 0, 0, 30);
            Instance right = Put(typeof(Wall), 3, 0, 0);
            Instance up = Put(typeof(Thing), 0, 2, 0);
            // A shapeless instance between camera and box, which no ray hits.
            Put(typeof(Thing), 0, 0, -5, Enums.Shapes.NoShape);
            Harness.Step();
            Vector3 start = new Vector3(0, 0, -10);

            // A ray along +Z from the camera position, limited to 35: far's face at z = 29.5 is
            // 39.5 from the start, so only box and ball are hit; right and up lie off the ray.
            var hits = room.DetectRaycastIntersections(start, Vector3.Zero, typeof(Thing), null, 35);
            // Hits are keyed by instance, nearest hit first, with the hit points as values.
            Assert.Equal(new[] { box, ball }, hits.Keys);
            Near(new Vector3(0, 0, -0.5f), hits[box]);
            Near(new Vector3(0, 0, 5), hits[ball]);
            Assert.Equal(new[] { box, ball, far }, room.DetectRaycastIntersections(start, Vector3.Zero, typeof(Thing)).Keys);
            // Cast from inside the box, the box itself is not returned; the ball is nearest, hit
            // at z = 5.
            Assert.Same(ball, box.DetectNearestRaycastIntersection(Vector3.Zero, typeof(Thing), out Vector3 fromInside));
            Near(new Vector3(0, 0, 5), fromInside);
            // Turned 180 degrees the ray goes towards -Z, where only the shapeless instance lies,
            // so nothing is hit.
            Assert.Null(room.DetectNearestRaycastIntersection(start, new Vector3(0, 180, 0), typeof(Thing)));

            // World to 2D in UI units (32 by 18), vertical field of view 45; the cursor ray goes back through the same point.
            float t = (float)Math.Tan(Math.PI / 8);
            // The box sits on the view axis, so it maps to the centre of the 32 by 18 UI area.
            Near(16, 9, room.GetWorldTo2Dposition(box.Position));
            Vector2 rightOnScreen = room.GetWorldTo2Dposition(right.Position);
            // At depth 10 the half width in view is 10 * tan(22.5) * 16 / 9, about 7.37; x = 3 is
            // 3 / 7.37 of the 16 half-units right of centre, about 22.5.
            Near(16 + 16 * 3 / (10 * t * 16 / 9f), 9, rightOnScreen);
            Vector2 upOnScreen = room.GetWorldTo2Dposition(up.Position);
            // The half height at depth 10 is about 4.14; y = 2 gives about 4.35 half-units up, and
            // UI y shrinks upwards, so about 4.65.
            Near(16, 9 - 9 * 2 / (10 * t), upOnScreen);
            // The cursor is still at the centre where the room put it; the out value is the hit on
            // the box's front face, not its centre.
            Assert.Same(box, room.DetectNearestRaycastIntersection_cursorToWorld(typeof(Thing), out Vector3 centre));
            Near(new Vector3(0, 0, -0.5f), centre);
            Harness.MoveCursor(rightOnScreen.X, rightOnScreen.Y);
            Assert.Same(right, room.DetectNearestRaycastIntersection_cursorToWorld(typeof(Thing)));
            Harness.MoveCursor(upOnScreen.X, upOnScreen.Y);
            // Through up's screen point the cursor ray passes at y = 1.9 by the box's front face,
            // above its top at 0.5, so only up is hit.
            Assert.Equal(new[] { up }, room.DetectRaycastIntersections_cursorToWorld(typeof(Thing)).Keys);

            // Nearest is by the hit: a wide slab hit first wins over the box, whose centre is nearer.
            Instance slab = Put(typeof(Thing), 9.5f, 0, -3);
            // The slab spans x from -0.5 to 19.5 and z from -3.5 to -2.5; its centre is about 11.8
            // from the start against the box's 10, yet the ray meets its face at z = -3.5 first.
            slab.Collider.SetBox(new Vector3(20, 1, 1));
            Assert.Same(slab, room.DetectNearestRaycastIntersection(start, Vector3.Zero, typeof(Thing), out Vector3 slabHit));
            Near(new Vector3(0, 0, -3.5f), slabHit);
        }

        /// <summary>Looks as the start template joins them: the block's box model wears crate.jpg over its green colour.</summary>
        [Fact]
        public void StartTemplateBlockWearsItsCrate()
        {
            Harness.Start<GDF_start.room_main>();
            Harness.Step();
            Instance block = Harness.Room.GetInstanceByType(typeof(GDF_start.instance_block));
            // Reads the Urho StaticModel on the block's mesh node, where the model, texture,
            // technique and colour are checked.
            StaticModel model = block.gdf_Node_Mesh.GetComponent<StaticModel>();
            Assert.Equal("Models/Box.mdl", model.Model.Name);
            Assert.Equal("Textures/crate.jpg", model.Material.DiffuseImage.Name);
            Assert.Equal("Techniques/Diff.xml", model.Material.GetTechnique(0).Name);
            // The green diffuse colour stays on the material under the texture.
            Assert.Equal(new Vector4(0, 1, 0, 1), model.Material.GetShaderParameter("MatDiffColor"));
            Assert.Equal(Enums.Shapes.Box, block.Collider.Shape);
        }

        /// <summary>Looks: shapes, mdl files, textures, colours, materials, techniques, material lists, collider preview and point light.</summary>
        [Fact]
        public void InstanceLookReachesTheUrhoObjects()
        {
            Harness.Start<World>();
            Instance x = Put(typeof(Thing), 1, 2, 3);
            gdf_Instance.gdf_InstanceModel look = x.Model;
            Func<Material> material = () => x.gdf_Node_Mesh.GetComponent<StaticModel>().Material;
            // Each built-in shape loads the mdl file named after it under Models.
            foreach (Enums.Shapes shape in new[] { Enums.Shapes.Box, Enums.Shapes.Sphere, Enums.Shapes.Cone, Enums.Shapes.Cylinder, Enums.Shapes.Torus })
            {
                look.SetShape(shape);
                Assert.Equal("Models/" + shape + ".mdl", x.gdf_Node_Mesh.GetComponent<StaticModel>().Model.Name);
            }

            // An empty file is written; only the resource name is checked.
            DataFile("Models/t3.mdl");
            Assert.Throws<FileNotFoundException>(() => look.SetMdl("t3missing.mdl"));
            look.SetMdl("t3.mdl", 2);
            Assert.Equal("Models/t3.mdl", x.gdf_Node_Mesh.GetComponent<StaticModel>().Model.Name);

            // Colour, a material kind without texture, then a texture that keeps the kind.
            look.SetColor(new Color(1, 0, 0, 0.5f));
            Assert.Equal("Techniques/NoTexture.xml", material().GetTechnique(0).Name);
            Assert.Equal(new Vector4(1, 0, 0, 0.5f), material().GetShaderParameter("MatDiffColor"));
            look.SetMaterial(Enums.Material.Alpha, Color.Red, Color.Gray, 2, 0);
            Assert.Equal("Techniques/NoTextureAlpha.xml", material().GetTechnique(0).Name);
            Assert.Equal(new Vector4(1, 1, 1, 1), material().GetShaderParameter("MatSpecColor"));
            Assert.Throws<FileNotFoundException>(() => look.SetTexture("t3missing.png"));
            // The texture keeps the Alpha kind set before, giving DiffAlpha, and its repeat of 2
            // by 3 becomes the material's UVRepeat.
            look.SetTexture("grid.png", 2, 3, 45);
            Assert.Equal("Textures/grid.png", material().DiffuseImage.Name);
            Assert.Equal(new Vector2(2, 3), material().UVRepeat);
            Assert.Equal("Techniques/DiffAlpha.xml", material().GetTechnique(0).Name);
            // Material index 1 returns the same Material object the StaticModel reports.
            Assert.Same(material(), look.GetUrhoMaterial(1));
            // Unlit with no colour given leaves red as the diffuse colour, with alpha 1 where the
            // earlier colour had 0.5.
            look.SetMaterial(Enums.Material.Unlit);
            Assert.Equal("Techniques/DiffUnlit.xml", material().GetTechnique(0).Name);
            Assert.Equal(new Vector4(1, 0, 0, 1), material().GetShaderParameter("MatDiffColor"));

            // Sets technique slot 2 of material 1; material 5 does not exist, so the next line
            // expects a throw with a message starting "Geen materiaal".
            look.SetUrhoTechnique(1, 2, Enums.Techniques.NoTextureAdd);
            Assert.Equal("Techniques/NoTextureAdd.xml", look.GetUrhoMaterial(1).GetTechnique(2).Name);
            Assert.StartsWith("Geen materiaal", Assert.ThrowsAny<Exception>(() => look.SetUrhoTechnique(5, 0, Enums.Techniques.Diff)).Message);

            DataFile("Materials/t3a.xml");
            DataFile("Materials/t3b.xml");
            // A material list is a text file under Models naming one material path per line; the
            // materials fill indices 0 and 1 in order.
            DataFile("Models/t3list.txt", "Materials/t3a.xml\nMaterials/t3b.xml\n");
            DataFile("Models/t3bad.txt", "Materials/t3missing.xml\n");
            look.SetMaterialList("t3list.txt");
            Assert.Equal(new[] { "Materials/t3a.xml", "Materials/t3b.xml" }, new[] { look.GetUrhoMaterial(0).Name, look.GetUrhoMaterial(1).Name });
            // A list naming a missing material throws with a message starting "Kan de
            // materialenlijst".
            Assert.StartsWith("Kan de materialenlijst", Assert.ThrowsAny<Exception>(() => look.SetMaterialList("t3bad.txt")).Message);

            // Collider preview: only while visible, one shape at a time, scaled to the collider.
            x.Collider.SetSphere(2);
            // A collider gets no preview component on its node until Visible is set.
            Assert.Empty(x.gdf_Node_Collider.Components);
            x.Collider.Visible = true;
            Assert.IsType<Sphere>(Assert.Single(x.gdf_Node_Collider.Components));
            // Changing the shape replaces the preview, leaving a single component.
            x.Collider.SetBox(new Vector3(1, 2, 3));
            Assert.IsType<Box>(Assert.Single(x.gdf_Node_Collider.Components));
            Harness.Step();
            // After a step the preview node is scaled to the box size and placed on the instance.
            Assert.Equal(new Vector3(1, 2, 3), x.gdf_Node_Collider.WorldScale);
            Assert.Equal(x.Position, x.gdf_Node_Collider.WorldPosition);
            // Deleting the collider removes the preview; hiding it does the same for a new sphere.
            x.Collider.Delete();
            Assert.Empty(x.gdf_Node_Collider.Components);
            x.Collider.SetSphere();
            x.Collider.Visible = false;
            Assert.Empty(x.gdf_Node_Collider.Components);

            // Point light following the instance.
            x.Light.SetEnabled();
            // Enabling twice still leaves one Light component, as Assert.Single checks below.
            x.Light.SetEnabled();
            x.Light.Color = Color.Red;
            x.Light.Brightness = 3;
            x.Light.Offset = new Vector3(0, 2, 0);
            x.Position = new Vector3(4, 0, 0);
            Harness.Step();
            Light light = Assert.IsType<Light>(Assert.Single(x.gdf_Node_Light.Components));
            Assert.Equal(Color.Red, light.Color);
            Assert.Equal(3, light.Brightness);
            // After a step the light node sits at the instance position plus the offset: (4, 0, 0)
            // + (0, 2, 0).
            Assert.Equal(new Vector3(4, 2, 0), x.gdf_Node_Light.WorldPosition);
            // Disabling removes the Light component.
            x.Light.SetDisabled();
            Assert.Empty(x.gdf_Node_Light.Components);
            // Removes the data files this test wrote.
            foreach (string file in written) File.Delete(file);
        }

        /// <summary>Camera and light as tower defence joins them: the free camera stays where Start put it; the room light takes its settings.</summary>
        [Fact]
        public void TowerDefenceCameraAndLightStay()
        {
            Harness.Start<TD.room_main>();
            Harness.Step(3);
            Window window = Harness.Window;
            // After three frames the camera is still where the tower defence Start set it, with
            // the narrow field of view 6.5.
            Assert.Equal(new Vector3(-57, 57, -54), window.gdf_PerspectiveCameraNode.Position);
            Near(new Vector3(36, 45, 0), Harness.Room.Camera.Rotation);
            Assert.Equal(6.5f, window.gdf_PerspectiveCamera.Fov);
            Near(Vector3.Normalize(new Vector3(-1.05f, -3.2f, 1.45f)), window.gdf_DirectionalLightNode.Direction);
            Assert.Equal(0.6f, window.gdf_DirectionalLight.Brightness);
            // 153 of 255 is 0.6 in each channel.
            Assert.Equal(Color.FromByteFormat(153, 153, 153, 153), window.gdf_DirectionalLightNode.GetComponent<Zone>().AmbientColor);
        }

        /// <summary>Camera: first person, third person, look-at (also at a replaced target), flows and key-controlled cameras (free: the tower defence test).</summary>
        [Fact]
        public void CameraModesPlaceAndAimTheCamera()
        {
            Room room = Harness.Start<World>();
            gdf_Room.gdf_RoomCamera camera = room.Camera;
            Instance target = Put(typeof(Thing), 2, 0, 3);
            target.FacingDirection = new Vector3(0, 90, 0);
            Vector3 aim = new Vector3(2, 1, 3);

            // First person sits at the target plus the height 1.5, pitched 10 and turned to the
            // target's facing of 90.
            camera.SetCameraMode_FirstPerson(target, 1.5f, 10);
            Harness.Step();
            Near(new Vector3(2, 1.5f, 3), camera.Position);
            Near(new Vector3(10, 90, 0), camera.Rotation);

            // Behind the target at distance 10, pitched 20 down onto target + yOffset.
            camera.SetCameraMode_ThirdPerson(target, 1, 10, 20);
            Harness.Step(2);
            // Pi / 9 is 20 degrees: facing 90 points along +X, so the camera sits 10 * cos 20,
            // about 9.40, back in X and 10 * sin 20, about 3.42, above target + 1.
            Near(new Vector3(2 - 10 * (float)Math.Cos(Math.PI / 9), 1 + 10 * (float)Math.Sin(Math.PI / 9), 3), camera.Position);
            // The aim point, target plus y offset 1, lands at the screen centre.
            Near(16, 9, room.GetWorldTo2Dposition(aim));

            camera.SetCameraMode_LookAt(target, new Vector3(0, 10, -10), 1);
            Harness.Step();
            // Look-at keeps the given position exactly and turns to the target.
            Assert.Equal(new Vector3(0, 10, -10), camera.Position);
            Near(16, 9, room.GetWorldTo2Dposition(aim));
            target.Destroy();
            Harness.Step(2);
            // With the target destroyed the camera is expected to aim at the first remaining
            // instance, raised by the y offset 1.
            aim = room.GetInstances()[0].Position + Vector3.UnitY;
            Near(16, 9, room.GetWorldTo2Dposition(aim));

            // A flow eases towards the new position and ends on it; a short one never passes it.
            camera.SetCameraMode_LookAt(room.GetInstances()[0], new Vector3(0, 10, 10), 1);
            // A 10-frame flow from z = -10: after one frame the camera has left -10 but not
            // reached 10; ten frames later it is there.
            camera.FlowToNewPosition(10);
            Harness.Step();
            Assert.InRange(camera.Z, -9.9f, 9.9f);
            Harness.Step(10);
            Near(new Vector3(0, 10, 10), camera.Position);
            camera.SetCameraMode_LookAt(room.GetInstances()[0], new Vector3(0, 10, 0), 1);
            // A 2-frame flow from z = 10 to 0 stays within that range after its first frame and
            // arrives on the second.
            camera.FlowToNewPosition(2);
            Harness.Step();
            Assert.InRange(camera.Z, 0, 10);
            Harness.Step();
            Near(new Vector3(0, 10, 0), camera.Position);

            // Controlled: T/G forward and back along the heading, F/H left and right, I/K up and down, J/L turn, Y/U tilt.
            camera.SetCameraMode_Controlled();
            camera.Position = new Vector3(0, 1, 0);
            camera.Rotation = new Vector3(0, 90, 0);
            HoldKeys(1, Key.T, Key.F, Key.I);
            Near(new Vector3(0.5f, 1.5f, 0.5f), camera.Position);
            // The opposite keys for one frame return to the start.
            HoldKeys(1, Key.G, Key.H, Key.K);
            Near(new Vector3(0, 1, 0), camera.Position);
            // Two frames of L and U add 1.5 a frame to yaw and pitch: (3, 93, 0).
            HoldKeys(2, Key.L, Key.U);
            Near(new Vector3(3, 93, 0), camera.Rotation);
            HoldKeys(2, Key.J, Key.Y);
            Near(new Vector3(0, 90, 0), camera.Rotation);
            // With no key held a step leaves the camera where it is.
            Harness.Step();
            Near(new Vector3(0, 1, 0), camera.Position);
        }

        /// <summary>
        /// Holds the keys for the given frames, then releases them so later steps see no keys.
        /// </summary>
        static void HoldKeys(int frames, params Key[] keys)
        {
            foreach (Key key in keys) Harness.Input.SetKeyDown(key, true);
            Harness.Step(frames);
            foreach (Key key in keys) Harness.Input.SetKeyDown(key, false);
        }

        /// <summary>Light: the room light's colour, clamped brightness and ambient, shadow intensity, and the zone following the room size.</summary>
        [Fact]
        public void RoomLightClampsAndReachesLightAndZone()
        {
            Room room = Harness.Start<World>();
            Light light = Harness.Window.gdf_DirectionalLight;
            Zone zone = Harness.Window.gdf_DirectionalLightNode.GetComponent<Zone>();
            room.Light.Color = Color.Red;
            // Brightness 12 is clamped to 10 and ambient 2 to full white, as the assertions below
            // show.
            room.Light.Brightness = 12;
            room.Light.Ambient = 2;
            // The zone's box is centred on the origin, so its maximum is half the room size: (10,
            // 5, 20).
            room.Size = new Vector3(20, 10, 40);
            Harness.Step();
            Assert.Equal(Color.Red, light.Color);
            Assert.Equal(10, light.Brightness);
            Assert.Equal(new Color(1, 1, 1, 1), zone.AmbientColor);
            Assert.Equal(new Vector3(10, 5, 20), zone.BoundingBox.Max);

            // Negative values clamp to 0; ambient 0 gives black with alpha 0.
            room.Light.Brightness = -1;
            room.Light.Ambient = -1;
            Harness.Step();
            Assert.Equal(0, light.Brightness);
            Assert.Equal(new Color(0, 0, 0, 0), zone.AmbientColor);
            // Brightness 0.75 is expected to set the shadow intensity to 0.5.
            room.Light.Brightness = 0.75f;
            Harness.Step();
            Assert.Equal(0.5f, light.ShadowIntensity);
        }

        /// <summary>
        /// Writes a 4x3 map: red at (0, 0) and (3, 0), green at (3, 2), blue (not in the maps) at
        /// (1, 1), red at half alpha at (2, 0); the rest is transparent.
        /// </summary>
        static string WriteMap()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Images", "maps", "t3map.png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap image = new Bitmap(4, 3))
            {
                image.SetPixel(0, 0, System.Drawing.Color.FromArgb(255, 255, 0, 0));
                image.SetPixel(3, 0, System.Drawing.Color.FromArgb(255, 255, 0, 0));
                image.SetPixel(3, 2, System.Drawing.Color.FromArgb(255, 0, 255, 0));
                image.SetPixel(1, 1, System.Drawing.Color.FromArgb(255, 0, 0, 255));
                // Red at alpha 128 differs from opaque red, so only a colour key with that alpha
                // matches it.
                image.SetPixel(2, 0, System.Drawing.Color.FromArgb(128, 255, 0, 0));
                image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Levels from an image as a game joins them: a room's Start builds its level from an image map.</summary>
        [Fact]
        public void RoomBuildsLevelFromImageMap()
        {
            // The map must exist before Harness.Start, as MapRoom's Start reads it.
            string map = WriteMap();
            MapRoom room = Harness.Start<MapRoom>();
            Harness.Step();
            // At scale 2 pixel (0, 0) becomes (-4, 0, 2) and pixel (3, 0) becomes (2, 0, 2):
            // columns step 2 along +X, rows 2 along -Z; the half-alpha red pixel and the blue one
            // make nothing.
            Assert.Equal(new[] { new Vector3(-4, 0, 2), new Vector3(2, 0, 2) }, room.Created[Color.Red].Select(i => i.Position));
            // Green pixel (3, 2) becomes a single Wall at (2, 0, -2).
            Assert.Equal(new Vector3(2, 0, -2), Assert.IsType<Wall>(Assert.Single(room.Created[Color.Green])).Position);
            Assert.Equal(new IntVector2(8, 6), room.MapSize);
            File.Delete(map);
        }

        /// <summary>Levels from an image: platformer maps stand in the X/Y plane; colours match with their alpha; a missing map throws before anything is made.</summary>
        [Fact]
        public void ImageMapRules()
        {
            Room room = Harness.Start<World>();
            string map = WriteMap();
            var types = new Dictionary<Color, Type> { { Color.Red, typeof(Thing) }, { new Color(1, 0, 0, 128 / 255f), typeof(Wall) } };
            // Scale 1 in platformer mode puts rows along Y: red pixels (0, 0) and (3, 0) become
            // (-2, 1, 0) and (1, 1, 0).
            var created = room.CreateInstancesFromImage(types, "t3map.png", 1, true);
            Assert.Equal(new[] { new Vector3(-2, 1, 0), new Vector3(1, 1, 0) }, created[Color.Red].Select(i => i.Position));
            // The half-alpha red pixel (2, 0) matches only the key with alpha 128 / 255, giving
            // (0, 1, 0).
            Assert.Equal(new Vector3(0, 1, 0), Assert.Single(created[new Color(1, 0, 0, 128 / 255f)]).Position);

            int count = room.InstanceCount();
            File.Delete(map);
            // With the map deleted the call throws FileNotFoundException and the instance count is
            // unchanged.
            Assert.Throws<FileNotFoundException>(() => room.CreateInstancesFromImage(types, "t3map.png"));
            Assert.Equal(count, room.InstanceCount());
        }
    }
}
