/*
 * Base for cameras: fixes a 45-degree perspective projection from the viewport's aspect ratio,
 * leaving View for a subclass's Update to rebuild.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MyGame
{
    public abstract class Camera
    {
        public Matrix View { get; protected set; }
        public Matrix Projection { get; protected set; }

        public Camera(GraphicsDevice graphicsDevice)
        {
            // Near plane 10 and far plane 20000 world units; anything closer or farther is
            // clipped.
            this.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                graphicsDevice.Viewport.AspectRatio, 10, 20000);
        }

        public virtual void Update()
        {
        }

        public bool BoundingVolumeIsInView(BoundingSphere sphere)
        {
            // The frustum is rebuilt on each call, so it reflects the View from the latest Update.
            return new BoundingFrustum(View * Projection).Intersects(sphere);
        }
    }
}
