using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace MyGame.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShowsColourOnTheLeftAndDepthOnTheRight()
        {
            // One Color per pixel of a 1920 by 1080 frame, stored row by row.
            Color[] pixels = new Color[1920 * 1080];
            int frames = 0;
            GameRun.Run((game, time) =>
            {
                // Frames one to four return true without reading pixels, so the capture happens on
                // the fifth.
                if (++frames < 5)
                    return true;
                game.GraphicsDevice.GetBackBufferData(pixels);
                return false;
            });

            // i % 1920 gives the column and i / 1920 the row, so rows 0 to 40 are excluded and
            // column 960 starts the right half.
            Color[] left = pixels.Where((c, i) => i % 1920 < 960 && i / 1920 > 40).ToArray();
            Color[] right = pixels.Where((c, i) => i % 1920 >= 960 && i / 1920 > 40).ToArray();
            Assert.Contains(left, c => c.R != c.B);
            Assert.Contains(right, c => c.R > 0);
            // Depth must be grey, with equal channels, unlike the coloured left half.
            Assert.All(right, c => Assert.True(c.R == c.G && c.G == c.B));
            Assert.NotEqual(left, right);
        }
    }
}
