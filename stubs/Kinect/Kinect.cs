// Stand-in for the Kinect for Windows SDK 1.x (Microsoft.Kinect): there is no sensor here. One sensor
// is connected when the environment variable KINECT_SKELETONS names a skeleton file: one frame a
// line of `JointType x y z` groups (metres), led by the skeleton's slot (0-5) where it isn't the
// first; an empty line has no tracked skeleton; after the last line the last frame repeats.
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Kinect
{
    public enum KinectStatus { Undefined, Disconnected, Connected }
    public enum ColorImageFormat { Undefined, RgbResolution640x480Fps30 }
    public enum DepthImageFormat { Undefined, Resolution320x240Fps30 }
    public enum DepthRange { Default, Near }
    public enum SkeletonTrackingMode { Default, Seated }
    public enum SkeletonTrackingState { NotTracked, PositionOnly, Tracked }
    public enum JointTrackingState { NotTracked, Inferred, Tracked }
    public enum JointType
    {
        HipCenter, Spine, ShoulderCenter, Head, ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight, HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight
    }

    public struct SkeletonPoint
    {
        public float X, Y, Z;
    }

    public struct Joint
    {
        public SkeletonPoint Position;
        public JointTrackingState TrackingState;
    }

    public class JointCollection
    {
        private readonly Joint[] joints = new Joint[20];

        public Joint this[JointType jointType]
        {
            get { return joints[(int)jointType]; }
            set { joints[(int)jointType] = value; }
        }
    }

    public class Skeleton
    {
        public SkeletonTrackingState TrackingState { get; set; }
        public JointCollection Joints { get; } = new JointCollection();
    }

    public class SkeletonFrame : IDisposable
    {
        private readonly Skeleton[] skeletons;

        internal SkeletonFrame(Skeleton[] skeletons)
        {
            this.skeletons = skeletons;
        }

        public int SkeletonArrayLength { get { return skeletons.Length; } }

        public void CopySkeletonDataTo(Skeleton[] skeletonData)
        {
            skeletons.CopyTo(skeletonData, 0);
        }

        public void Dispose()
        {
        }
    }

    public class ColorImageStream
    {
        /// <summary>
        /// Enable only takes the format and no color frames ever come, unlike the SDK, which then
        /// delivers frames.
        /// </summary>
        public void Enable(ColorImageFormat format)
        {
        }
    }

    public class DepthImageStream
    {
        public DepthRange Range { get; set; }

        public void Enable(DepthImageFormat format)
        {
        }
    }

    public class SkeletonStream
    {
        private readonly string[] lines;
        private int next;

        internal SkeletonStream(string[] lines)
        {
            this.lines = lines;
        }

        public SkeletonTrackingMode TrackingMode { get; set; }

        public void Enable()
        {
        }

        public SkeletonFrame OpenNextFrame(int millisecondsWait)
        {
            if (lines.Length == 0)
                return null;
            // millisecondsWait is ignored and a frame is returned at once; the SDK waits up to
            // that long and gives null if no frame arrives.
            string[] parts = lines[Math.Min(next++, lines.Length - 1)].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Skeleton[] skeletons = new Skeleton[6];
            for (int i = 0; i < skeletons.Length; i++)
                skeletons[i] = new Skeleton();
            int slot = parts.Length % 4 == 1 ? int.Parse(parts[0]) : 0;
            for (int i = parts.Length % 4; i + 3 < parts.Length; i += 4)
            {
                skeletons[slot].TrackingState = SkeletonTrackingState.Tracked;
                skeletons[slot].Joints[Enum.Parse<JointType>(parts[i])] = new Joint
                {
                    TrackingState = JointTrackingState.Tracked,
                    Position = new SkeletonPoint
                    {
                        X = float.Parse(parts[i + 1], CultureInfo.InvariantCulture),
                        Y = float.Parse(parts[i + 2], CultureInfo.InvariantCulture),
                        Z = float.Parse(parts[i + 3], CultureInfo.InvariantCulture)
                    }
                };
            }
            return new SkeletonFrame(skeletons);
        }
    }

    public class KinectSensor
    {
        public static KinectSensor[] KinectSensors
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("KINECT_SKELETONS");
                // Each read builds a new sensor that rereads the file and replays it from its
                // first line, whereas the SDK's collection keeps the same sensor objects.
                return string.IsNullOrEmpty(path) ? new KinectSensor[0] : new[] { new KinectSensor(File.ReadAllLines(path)) };
            }
        }

        private KinectSensor(string[] lines)
        {
            SkeletonStream = new SkeletonStream(lines);
        }

        public KinectStatus Status { get { return KinectStatus.Connected; } }
        public bool IsRunning { get; private set; }
        public ColorImageStream ColorStream { get; } = new ColorImageStream();
        public DepthImageStream DepthStream { get; } = new DepthImageStream();
        public SkeletonStream SkeletonStream { get; private set; }

        public void Start()
        {
            IsRunning = true;
        }
    }
}
