/*
 * Counts Update calls, and once at least a second has passed it stores calls per elapsed second in
 * Value and starts a new count; Value stays 0 until then.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MyGame
{
    public class FpsMonitor
    {
        public float Value { get; private set; }

        private Stopwatch sw = Stopwatch.StartNew();
        private int frames;

        public void Update()
        {
            frames++;
            if (sw.Elapsed.TotalSeconds >= 1)
            {
                // E.g. 61 calls over 1.02 s gives about 59.8, which Draw prints as 60.
                Value = (float)(frames / sw.Elapsed.TotalSeconds);
                frames = 0;
                sw.Restart();
            }
        }

        public void Draw(SpriteBatch SpriteBatch, SpriteFont Font, Vector2 Location, Color Color)
        {
            SpriteBatch.DrawString(Font, "FPS: " + Value.ToString("0"), Location, Color);
        }
    }
}
