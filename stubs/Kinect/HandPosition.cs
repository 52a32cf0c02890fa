// Stand-in for HandPosition of the Kinect for Windows toolkit's BasicInteractions sample:
// where the active hand is on the screen, in pixels.
namespace Microsoft.Samples.Kinect.BasicInteractions
{
    public class HandPosition
    {
        public int X { get; set; }
        public int Y { get; set; }
        public bool IsLeft { get; set; }
    }
}
