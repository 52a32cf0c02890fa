// Stand-in for KinectChooser of the Kinect for Windows toolkit's Avateering sample: a game component
// that picks the first connected sensor, enables its streams, applies the modes and starts it.
using System.Linq;
using Microsoft.Kinect;
using Microsoft.Xna.Framework;

namespace Microsoft.Samples.Kinect.Avateering
{
    public class KinectChooser : GameComponent
    {
        private readonly ColorImageFormat colorImageFormat;
        private readonly DepthImageFormat depthImageFormat;

        public KinectChooser(Game game, ColorImageFormat colorFormat, DepthImageFormat depthFormat)
            : base(game)
        {
            this.colorImageFormat = colorFormat;
            this.depthImageFormat = depthFormat;
        }

        public KinectSensor Sensor { get; private set; }
        public bool NearMode { get; set; }
        public bool SeatedMode { get; set; }

        public override void Initialize()
        {
            this.Sensor = KinectSensor.KinectSensors.FirstOrDefault(s => s.Status == KinectStatus.Connected);
            if (this.Sensor != null)
            {
                this.Sensor.ColorStream.Enable(this.colorImageFormat);
                this.Sensor.DepthStream.Enable(this.depthImageFormat);
                this.Sensor.SkeletonStream.Enable();
                // NearMode and SeatedMode reach the sensor only here, so setting them after
                // Initialize has no effect in this stub, unlike the sample, whose setters apply
                // them to the running sensor.
                this.Sensor.DepthStream.Range = this.NearMode ? DepthRange.Near : DepthRange.Default;
                this.Sensor.SkeletonStream.TrackingMode = this.SeatedMode ? SkeletonTrackingMode.Seated : SkeletonTrackingMode.Default;
                this.Sensor.Start();
            }

            base.Initialize();
        }
    }
}
