/*
 * Plays Game1 end to end by voice and by hand. The voice test feeds recognizer phrases through a
 * blocking standard input, and the hand test writes a skeleton file for the Kinect sensor to
 * replay. Both then watch the camera's position frame by frame until it reaches a hall and comes
 * back exactly to Start.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace MyGame.Tests
{
    public class InputTests
    {
        /// <summary>
        /// The camera's home position: both runs end on the first frame the camera is exactly back
        /// on it.
        /// </summary>
        static readonly Vector3 Start = new Vector3(1200, 9000, -1400);

        // Standard input that the test types into, a line at a time.
        class TypedLines : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            public override string ReadLine()
            {
                // Take blocks the recognizer's reading thread until the test adds a line and never
                // returns null, so the recognizer's loop does not end on its own.
                return Lines.Take();
            }
        }

        [Fact]
        public void VoiceFliesIntoHallTwoAndBack()
        {
            // the system's language is not the Russian recognizer's
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            // The recognizer reads Console.In for each line, so phrases added to input reach it.
            TypedLines input = new TypedLines();
            Console.SetIn(input);
            Vector3 afterUnknown = Vector3.Zero, atHall = Vector3.Zero, afterOne = Vector3.Zero, back = Vector3.Zero;
            double said = 0, arrived = 0;
            int frames = 0;
            GameRun.Run((game, time) =>
            {
                double now = time.TotalGameTime.TotalSeconds;
                Vector3 position = GameRun.CameraPosition(game);
                // Frame 3 sends a phrase the game is meant to ignore, so at frame 20 the camera
                // must still be at Start.
                if (++frames == 3)
                    input.Lines.Add("пять");
                else if (frames == 20)
                {
                    afterUnknown = position;
                    // The flight to (2400, 6000, -2400) is timed from here, and arrival must come
                    // 2.9 to 3.5 s later.
                    input.Lines.Add("два");
                    said = now;
                }
                else if (arrived == 0 && position == new Vector3(2400, 6000, -2400))
                {
                    // Only the first frame exactly at the hall sets arrived; the camera must still
                    // be there half a second after the phrase sent now.
                    arrived = now;
                    input.Lines.Add("один");
                }
                else if (arrived > 0 && atHall == Vector3.Zero && now > arrived + 0.5)
                {
                    atHall = position;
                    // If the camera never returns exactly to Start, the run ends at GameRun's
                    // 60-second limit with back still zero, and the last assertion fails.
                    input.Lines.Add("назад");
                }
                else if (atHall != Vector3.Zero && position == Start)
                {
                    back = position;
                    return false;
                }
                return true;
            });

            Assert.Equal(Start, afterUnknown);
            Assert.InRange(arrived - said, 2.9, 3.5);
            Assert.Equal(new Vector3(2400, 6000, -2400), atHall);
            Assert.Equal(Start, back);
        }

        [Fact]
        public void HandHeldOverHallThreeFliesThereAndHomeFliesBack()
        {
            // Frames: 150 with only the shoulder tracked, then 330 with the right hand held still,
            // then a last hand position that repeats for the rest of the run, because the sensor
            // keeps replaying the final line.
            string path = Path.GetTempFileName();
            // the user is tracked in the third of the sensor's skeleton slots
            File.WriteAllLines(path, Enumerable.Repeat("2 ShoulderCenter 0 0.3 2", 150)
                .Concat(Enumerable.Repeat("2 ShoulderCenter 0 0.3 2 HandRight 0.15 0.07 1.6", 330))
                .Append("2 ShoulderCenter 0 0.3 2 HandRight 0.01 0.19 1.6"));
            // KinectSensor.KinectSensors reads this variable to find the file.
            Environment.SetEnvironmentVariable("KINECT_SKELETONS", path);
            bool zoomedWithoutHand = false;
            // Assumes a 1920x1080 back buffer, so pixel (x, y) sits at y*1920 + x.
            Color[] pixels = new Color[1920 * 1080];
            Vector3 atHall = Vector3.Zero, back = Vector3.Zero;
            try
            {
                GameRun.Run((game, time) =>
                {
                    Vector3 position = GameRun.CameraPosition(game);
                    // A single true in zal_zoom during the first 2.4 s of game time fails the
                    // test, because |= keeps it.
                    if (time.TotalGameTime.TotalSeconds < 2.4)
                        zoomedWithoutHand |= GameRun.Get<bool>(game, "zal_zoom");
                    else if (atHall == Vector3.Zero && position == new Vector3(0, 6000, -3000))
                    {
                        atHall = position;
                        // Taken on the first frame at the hall, so the cursor drawn there can be
                        // checked after the run.
                        game.GraphicsDevice.GetBackBufferData(pixels);
                    }
                    else if (atHall != Vector3.Zero && position == Start)
                    {
                        back = position;
                        return false;
                    }
                    return true;
                });
            }
            finally
            {
                // Cleared even if the run throws, so later tests find no sensor.
                Environment.SetEnvironmentVariable("KINECT_SKELETONS", null);
            }

            Assert.False(zoomedWithoutHand);
            Assert.Equal(new Vector3(0, 6000, -3000), atHall);
            Assert.Equal(Start, back);
            // the right hand's cursor at (576, 351) on both halves
            Assert.Equal(Color.Orange, pixels[330 * 1920 + 280]);
            Assert.Equal(Color.Orange, pixels[330 * 1920 + 960 + 280]);
        }
    }
}
