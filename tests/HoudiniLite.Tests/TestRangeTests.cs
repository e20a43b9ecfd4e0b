/*
 * Drives the skate-park components through the test host. Each test builds a canvas or an empty
 * scene, then queues button presses and field values or sets key and mouse state, steps frames,
 * and checks the resulting mesh vertices, transforms or last drawn label. Input and scene state
 * belong to the shared host, so tests always step frames after queuing input and before asserting.
 * Non-public fields are read and written by reflection through the shared Get and Set helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HoudiniLite;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;
using static HoudiniLite.Tests.SceneComponentTests;

namespace HoudiniLite.Tests
{
    public class TestRangeTests
    {
        /// <summary>
        /// Steps the host a given number of frames; zero or a negative count plays none.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Host.PlayFrame();
        }

        /// <summary>
        /// Reads the non-public static s_LastLabel field on GUI by reflection on every call. The
        /// cast passes a null value through, so tests can assert that no label is there.
        /// </summary>
        private static string LastLabel() => (string)typeof(GUI).GetField("s_LastLabel", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Press and release go into separate frames at the same position, so a component that
        /// polls the mouse sees the button down in one frame and up in the next.
        /// </summary>
        private static void Click(Vector3 position)
        {
            Host.SetMouse(0, true, position);
            Host.PlayFrame();
            Host.SetMouse(0, false, position);
            Host.PlayFrame();
        }

        [Fact]
        public void BuildSkateParkAddsBlocksToItsDataLineAndDeleteTakesTheLastOff()
        {
            // A canvas holding only a data line node is the geometry that BuildSkatePark appends
            // blocks to.
            var canvas = Graph.NewCanvas();
            canvas.Add<NodeDataLine>();
            var prefab = Prefab(canvas, "Data Line");
            prefab.AddComponent<BuildSkatePark>();
            var go = Load(prefab);
            Host.PlayFrame();
            // Radius 5, a straight and an inside turn give 11 vertices. The straight reaches
            // (1,0,0) and the turn ends at (6,0,5), which is one unit plus the radius along x and
            // the radius along z.
            Host.Queue("Radius", 5f);
            Host.Queue("Straight");
            Host.Queue("Inside Turn");
            Frames(2);
            var v = MeshOf(go).vertices;
            Assert.Equal(11, v.Length);
            Near(new Vector3(1, 0, 0), v[1]);
            Near(new Vector3(6, 0, 5), v[10]);

            // With Angle 180 the outside turn adds 18 vertices (11 + 18 = 29) and ends at x 16,
            // which is twice the radius of 5 past x 6.
            Host.Queue("Angle", 180f);
            Host.Queue("Outside Turn");
            Frames(2);
            Assert.Equal(29, MeshOf(go).vertexCount);
            Near(new Vector3(16, 0, 5), MeshOf(go).vertices[28]);

            // Delete gets its own frame before the next straight. The count falls from 29 to 12,
            // so the whole 18-vertex turn went (11 left) and the straight added one point one unit
            // along z from (6,0,5).
            Host.Queue("Delete");
            Host.PlayFrame();
            Host.Queue("Straight");
            Frames(2);
            v = MeshOf(go).vertices;
            Assert.Equal(12, v.Length);
            Near(new Vector3(6, 0, 5), v[10]);
            Near(new Vector3(6, 0, 6), v[11]);
        }

        [Fact]
        public void LineDrawPlayerAddsTrailPointsPastTheDistanceOrAtSharpTurns()
        {
            var canvas = Graph.NewCanvas();
            canvas.Add<NodeDataLine>();
            var player = new GameObject("Player").AddComponent<LineDrawPlayer>();
            var go = Load(Prefab(canvas, "Data Line"));
            // Speed 42 gives the 1.4 step along z while W is held for two frames, since 42 × 2/60
            // = 1.4 if each frame lasts 1/60 s.
            Set(Set(player, "m_ProcObject", go.GetComponent<ProceduralObject>()), "m_Speed", 42f);
            Host.SetKey(KeyCode.W, true);
            Frames(2);
            Host.SetKey(KeyCode.W, false);
            Host.SetKey(KeyCode.D, true);
            Frames(2);
            Host.SetKey(KeyCode.D, false);
            Host.SetKey(KeyCode.S, true);
            Host.SetKey(KeyCode.A, true);
            Host.PlayFrame();
            // Five points are expected and the last two are equal. The final point is also where
            // the player ends up, which is checked below.
            var expected = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1.4f), new Vector3(0.7f, 0, 1.4f), new Vector3(0.7f, 0, 0.7f), new Vector3(0.7f, 0, 0.7f) };
            var v = MeshOf(go).vertices;
            Assert.Equal(5, v.Length);
            for (int i = 0; i < 5; i++)
                Near(expected[i], v[i]);
            Near(expected[4], player.transform.position);

            // Standing still adds no point
            Host.SetKey(KeyCode.S, false);
            Host.SetKey(KeyCode.A, false);
            Frames(2);
            Assert.Equal(5, MeshOf(go).vertices.Length);
        }

        /// <summary>
        /// Builds the shared ramp fixture. A box prefab named Ramp exposes the box's Sizey as a
        /// remote parameter with the value "1". A camera at (3,5,-5) is pitched 45° down, and a
        /// builder uses the prefab both as its only ramp and as its base. Pressing "Ramp" then
        /// creates one ramp, and the loaded builder object is returned.
        /// </summary>
        private static GameObject RampScene(Procedural3DCanvas canvas)
        {
            canvas.Add<NodePrimitiveBox>();
            var ramp = Prefab(canvas, "Box");
            ramp.name = "Ramp";
            Set(ramp.AddComponent<SkateRampEditor>(), "m_Properties", new[] { Remote("Box", "Sizey", "1") });
            // Later clicks at fixed screen points hit or miss the ramp only because of this camera
            // pose.
            var cam = new GameObject("Camera").AddComponent<Camera>().transform;
            cam.position = new Vector3(3, 5, -5);
            cam.rotation = Quaternion.Euler(45, 0, 0);
            var builder = Host.Prefab("Builder");
            Set(Set(builder.AddComponent<SkateRampBuilder>(), "m_RampPrefabs", new[] { ramp }), "m_BasePrefab", ramp);
            var go = Load(builder);
            Host.Queue("Ramp");
            Frames(2);
            return go;
        }

        /// <summary>
        /// Returns every live ramp editor in no fixed order, so callers pick a ramp with Single or
        /// sort the result.
        /// </summary>
        private static SkateRampEditor[] Ramps() => UnityEngine.Object.FindObjectsOfType<SkateRampEditor>();

        [Fact]
        public void SkateRampBuilderBuildsSelectsByClickAndEditsRamps()
        {
            var builder = RampScene(Graph.NewCanvas()).GetComponent<SkateRampBuilder>();
            var ramp = Assert.Single(Ramps());
            Assert.Equal("Ramp", ramp.name);
            Near(new Vector3(3, 0, 0), ramp.transform.position);
            // The collider shares the render mesh instance, so a click ray is tested against the
            // same geometry that is drawn.
            Assert.Same(MeshOf(ramp.gameObject), ramp.GetComponent<MeshCollider>().sharedMesh);

            // Screen point (1200,400) misses the ramp and (640,340) hits it for the camera from
            // RampScene.
            Click(new Vector3(1200, 400));
            // A UnityEngine.Object converts to false when it is null or destroyed, so this asserts
            // that no ramp is selected.
            Assert.False(Get<SkateRampEditor>(builder, "m_SelectedRamp"));
            Click(new Vector3(640, 340));
            Assert.Same(ramp, Get<SkateRampEditor>(builder, "m_SelectedRamp"));

            // Move Dist 2 with two "^", two "<" and "X" takes the ramp from (3,0,0) to (1,2,2),
            // turns its forward to +X and mirrors x scale to -1. Sizey 3 raises the mesh's
            // half-height to 1.5.
            Host.Queue("Move Dist", 2f);
            foreach (var label in new[] { "^", "^", "<", "<", "X" })
                Host.Queue(label);
            Host.Queue("Sizey", 3f);
            Frames(2);
            Near(new Vector3(1, 2, 2), ramp.transform.position);
            Near(Vector3.right, ramp.transform.forward);
            Assert.Equal(new Vector3(-1, 1, 1), ramp.transform.localScale);
            Assert.Equal(new Vector3(0.5f, 1.5f, 0.5f), Max(MeshOf(ramp.gameObject)));
            // A value that is an expression is edited as text
            Get<RemoteParameter[]>(ramp, "m_Properties")[0].Value = "1 + 2";
            // Once the stored value is an expression, the field is sent as text. The mesh still
            // evaluates to half-height 1.5, and the text is stored as typed rather than as 3.
            Host.Queue("Sizey", "2 * 1.5");
            Frames(2);
            Assert.Equal(new Vector3(0.5f, 1.5f, 0.5f), Max(MeshOf(ramp.gameObject)));
            Assert.Equal("2 * 1.5", Get<RemoteParameter[]>(ramp, "m_Properties")[0].Value);

            // Duplicate copies the selected ramp's name, position and evaluated mesh into a second
            // ramp.
            Host.Queue("Duplicate");
            Frames(2);
            var copy = Assert.Single(Ramps(), r => r != ramp);
            Assert.Equal("Ramp", copy.name);
            Near(new Vector3(1, 2, 2), copy.transform.position);
            Assert.Equal(new Vector3(0.5f, 1.5f, 0.5f), Max(MeshOf(copy.gameObject)));

            // Delete after Duplicate removes the copy, so the one ramp left is the original.
            Host.Queue("Delete");
            Host.PlayFrame();
            Assert.Same(ramp, Assert.Single(Ramps()));
        }

        [Fact]
        public void SavedRampsLoadBackWithTheirPositionsAndParameters()
        {
            // Points dataPath at a fresh temp folder so that Save writes there. The finally block
            // deletes that folder and restores the old path even when an assertion fails.
            string dataPath = Application.dataPath;
            Application.dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                RampScene(Graph.NewCanvas());
                // The duplicated ramp is moved and resized to Sizey 2. These are the values
                // expected back after Load: position (2,1,0), forward +X and half-height 1.
                Host.Queue("Duplicate");
                Frames(2);
                foreach (var label in new[] { "^", "<", "<" })
                    Host.Queue(label);
                Host.Queue("Sizey", 2f);
                Frames(2);
                // Save records both ramps; Delete then removes one, so the Single check confirms
                // that the load below has something to restore.
                Host.Queue("Save");
                Host.PlayFrame();
                Host.Queue("Delete");
                Host.PlayFrame();
                Assert.Single(Ramps());

                Host.Queue("Load");
                Frames(2);
                // Sorting by y separates the untouched ramp at y 0 from the edited one at y 1.
                var ramps = Ramps().OrderBy(r => r.transform.position.y).ToArray();
                Assert.Equal(2, ramps.Length);
                Assert.All(ramps, r => Assert.Equal("Ramp", r.name));
                Near(new Vector3(3, 0, 0), ramps[0].transform.position);
                Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), Max(MeshOf(ramps[0].gameObject)));
                Near(new Vector3(2, 1, 0), ramps[1].transform.position);
                Near(Vector3.right, ramps[1].transform.forward);
                Assert.Equal(new Vector3(0.5f, 1f, 0.5f), Max(MeshOf(ramps[1].gameObject)));
                // The loaded value "2" must be present both in the editor's properties and in the
                // procedural object's remote parameters.
                Assert.Equal("2", Get<RemoteParameter[]>(ramps[1], "m_Properties")[0].Value);
                Assert.Equal("2", Get<RemoteParameter[]>(ramps[1].GetComponent<ProceduralObject>(), "m_RemoteParams")[0].Value);
            }
            finally
            {
                Directory.Delete(Application.dataPath, true);
                Application.dataPath = dataPath;
            }
        }

        [Fact]
        public void SkateRampCameraMovesBySpeedScrollChangesSpeedAndRightDragTurnsIt()
        {
            Host.NewScene();
            var cam = new GameObject("Camera").AddComponent<SkateRampCamera>().transform;
            Application.isPlaying = true;
            // W/D/E and S/A/Q are opposite key sets. One frame with the first set moves 5/60 on
            // every axis, which equals a speed of 5 over a 1/60 s frame.
            KeyCode[] forward = { KeyCode.W, KeyCode.D, KeyCode.E }, back = { KeyCode.S, KeyCode.A, KeyCode.Q };
            Array.ForEach(forward, k => Host.SetKey(k, true));
            Host.PlayFrame();
            Near(Vector3.one * 5 / 60, cam.position);
            Array.ForEach(forward, k => Host.SetKey(k, false));
            Array.ForEach(back, k => Host.SetKey(k, true));
            // With the back keys and a +50 scroll the camera lands exactly at the origin, so this
            // frame's move undoes the earlier one despite the scroll.
            Host.SetScroll(new Vector2(0, 50));
            Host.PlayFrame();
            Near(Vector3.zero, cam.position);
            Array.ForEach(back, k => Host.SetKey(k, false));
            Host.SetKey(KeyCode.W, true);
            // A -100 scroll with W held over two frames ends at z 12/60, so those two frames
            // together move 12/60.
            Host.SetScroll(new Vector2(0, -100));
            Host.PlayFrame();
            Host.SetScroll(Vector2.zero);
            Host.PlayFrame();
            Near(new Vector3(0, 0, 12 / 60f), cam.position);

            Host.SetKey(KeyCode.W, false);
            // Holding the right button at (100,50) turns the camera to pitch 10° and yaw 20° while
            // its position stays unchanged.
            Host.SetMouse(1, true, new Vector3(100, 50));
            Host.PlayFrame();
            Near(Quaternion.Euler(10, 20, 0) * Vector3.forward, cam.forward);
            Near(new Vector3(0, 0, 12 / 60f), cam.position);
        }

        [Fact]
        public void FPSDisplayShowsTheSmoothedFrameTimeAndFps()
        {
            Host.NewScene();
            new GameObject("FPS").AddComponent<FPSDisplay>();
            Application.isPlaying = true;
            Host.PlayFrame();
            // Each label prints one value two ways: 1000/600 ≈ 1.7 ms, and 1000/316 ≈ 3.2 ms in
            // the second frame. The second frame's reading differs from the first because of
            // smoothing.
            Assert.Equal("1.7 ms (600 fps)", LastLabel());
            Host.PlayFrame();
            Assert.Equal("3.2 ms (316 fps)", LastLabel());
        }

        [Fact]
        public void LoadTimeTestingShowsTheLoadTimeWhileTheShowTimeLasts()
        {
            Host.NewScene();
            // A show time of 0.025 s keeps the label for two frames; after the third frame the
            // last label is null.
            Set(new GameObject("Load").AddComponent<LoadTimeTesting>(), "m_ShowTime", 0.025f);
            Application.isPlaying = true;
            Frames(2);
            Assert.Equal("Load Time: 0.016666668", LastLabel());
            Host.PlayFrame();
            Assert.Null(LastLabel());
        }
    }
}
