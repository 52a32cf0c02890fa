/*
 * Tests the camera, the frame-rate monitor, animation and bounding volumes. The keyboard, FPS and
 * bounds tests run a real Game1 through GameRun, while the animation test runs on its own. The
 * keyboard test presses W and A with the xdotool command, so it needs an X display and xdotool.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MyGame.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Sends a key-down or key-up for both W and A to the focused window, and waits for xdotool
        /// to exit so the keys have changed before the next frame.
        /// </summary>
        static void Keys(string upOrDown)
        {
            Process.Start("xdotool", upOrDown + " w a").WaitForExit();
        }

        [Fact]
        public void HoldingWAndAMovesTheCameraDownAndLeft()
        {
            Vector3 start = Vector3.Zero, end = Vector3.Zero;
            int frames = 0;
            GameRun.Run((game, time) =>
            {
                frames++;
                // The start position is read at frame 5, and the keys are then held for ten
                // frames; returning false at frame 15 ends the run after the key-up.
                if (frames == 5)
                {
                    start = GameRun.CameraPosition(game);
                    Keys("keydown");
                }
                if (frames == 15)
                {
                    Keys("keyup");
                    end = GameRun.CameraPosition(game);
                }
                return frames < 15;
            });

            // Both X and Y must drop by more than 100 units over those ten frames, and Z must
            // match to one decimal place.
            Assert.True(end.Y < start.Y - 100, "W moves it forward: down");
            Assert.True(end.X < start.X - 100, "A moves it left");
            Assert.Equal(start.Z, end.Z, 1);
        }

        [Fact]
        public void FpsMonitorReportsTheFrameRate()
        {
            float fps = 0;
            GameRun.Run((game, time) =>
            {
                fps = GameRun.Get<FpsMonitor>(game, "FPS").Value;
                // Runs past 1.5 s so that FpsMonitor has closed its first one-second window and
                // Value is no longer 0.
                return time.TotalGameTime.TotalSeconds < 1.5;
            });

            Assert.True(fps > 0);
        }

        [Fact]
        public void AnimationHoldsItsEndUnlessLooping()
        {
            ObjectAnimation held = new ObjectAnimation(Vector3.Zero, new Vector3(30, 0, 0), Vector3.Zero, Vector3.Zero, TimeSpan.FromSeconds(3), false);
            ObjectAnimation looping = new ObjectAnimation(Vector3.Zero, new Vector3(30, 0, 0), Vector3.Zero, Vector3.Zero, TimeSpan.FromSeconds(3), true);
            // held: 1 s of 3 is a third, so X = 10; looping: 4 s gives 1.333, whose remainder
            // 0.333 also gives X = 10.
            held.Update(TimeSpan.FromSeconds(1));
            looping.Update(TimeSpan.FromSeconds(4));
            Assert.Equal(10, held.Position.X, 3);
            Assert.Equal(10, looping.Position.X, 3);
            // 4 s in total out of 3 clamps to 1, so the held animation stays at its end value.
            held.Update(TimeSpan.FromSeconds(3));
            Assert.Equal(new Vector3(30, 0, 0), held.Position);
        }

        [Fact]
        public void FrustumAndModelBoundsAreInWorldSpace()
        {
            bool ahead = false, behind = true;
            BoundingSphere mesh = new BoundingSphere(), world = new BoundingSphere();
            GameRun.Run((game, time) =>
            {
                // A new camera at the origin looks down -Z, so a sphere at z = -100 lies between
                // the near and far planes and one at z = +100 lies behind the camera.
                FreeCamera camera = new FreeCamera(Vector3.Zero, 0, 0, game.GraphicsDevice);
                camera.Update();
                ahead = camera.BoundingVolumeIsInView(new BoundingSphere(new Vector3(0, 0, -100), 1));
                behind = camera.BoundingVolumeIsInView(new BoundingSphere(new Vector3(0, 0, 100), 1));

                Model teapot = game.Content.Load<Model>("teapot");
                mesh = teapot.Meshes[0].BoundingSphere;
                world = new CModel(teapot, new Vector3(100, 0, 0), Vector3.Zero, new Vector3(50), game.GraphicsDevice).BoundingSphere;
                // One frame is enough, because returning false ends the run after the first draw.
                return false;
            });

            Assert.True(ahead);
            Assert.False(behind);
            // Expects the merged sphere to equal the first mesh's, which holds for a single mesh
            // whose bone leaves its sphere unchanged; scale 50 then moves it by (100,0,0).
            Assert.Equal(mesh.Center * 50 + new Vector3(100, 0, 0), world.Center);
            Assert.Equal(mesh.Radius * 50, world.Radius, 2);
        }
    }
}
