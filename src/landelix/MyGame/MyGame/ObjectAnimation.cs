/*
 * Moves a position and rotation linearly between start and end values: Update adds to a running
 * total of time and turns it into a fraction of the duration. Looping keeps only the fraction's
 * remainder, jumping back to the start each cycle; otherwise the fraction is clamped to 0..1, so
 * the end is held.
 */
using System;
using Microsoft.Xna.Framework;

namespace MyGame
{
    public class ObjectAnimation
    {
        Vector3 startPosition, endPosition, startRotation, endRotation;
        TimeSpan duration;
        bool loop;
        TimeSpan elapsedTime = TimeSpan.Zero;

        public Vector3 Position { get; private set; }
        public Vector3 Rotation { get; private set; }

        public ObjectAnimation(Vector3 StartPosition, Vector3 EndPosition,
            Vector3 StartRotation, Vector3 EndRotation, TimeSpan Duration, bool Loop)
        {
            this.Position = startPosition = StartPosition;
            this.endPosition = EndPosition;
            this.Rotation = startRotation = StartRotation;
            this.endRotation = EndRotation;
            this.duration = Duration;
            this.loop = Loop;
        }

        public void Update(TimeSpan Elapsed)
        {
            this.elapsedTime += Elapsed;

            float amt = (float)elapsedTime.TotalSeconds / (float)duration.TotalSeconds;
            if (loop)
                amt -= (float)Math.Floor(amt);
            else
                amt = MathHelper.Clamp(amt, 0, 1);

            Position = Vector3.Lerp(startPosition, endPosition, amt);
            Rotation = Vector3.Lerp(startRotation, endRotation, amt);
        }
    }
}
