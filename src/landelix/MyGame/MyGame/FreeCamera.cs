/*
 * Free-flying camera: Move only adds up a translation in the camera's own axes. Update turns that
 * sum by the yaw and pitch into world space, adds it to Position, clears it and rebuilds View. Yaw
 * and pitch are set only by the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MyGame
{
    public class FreeCamera : Camera
    {
        public Vector3 Position { get; set; }

        private float yaw;
        private float pitch;
        private Vector3 translation;

        public FreeCamera(Vector3 Position, float Yaw, float Pitch, GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            this.Position = Position;
            this.yaw = Yaw;
            this.pitch = Pitch;
            translation = Vector3.Zero;
        }

        public void Move(Vector3 Translation)
        {
            this.translation += Translation;
        }

        public override void Update()
        {
            Matrix rotation = Matrix.CreateFromYawPitchRoll(yaw, pitch, 0);

            Position += Vector3.Transform(translation, rotation);
            translation = Vector3.Zero;

            // With yaw and pitch 0 this is (0,0,-1), so such a camera looks down -Z.
            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);
            View = Matrix.CreateLookAt(Position, Position + forward, up);
        }
    }
}
