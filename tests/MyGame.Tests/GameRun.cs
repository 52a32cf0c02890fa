using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MyGame.Tests
{
    // Runs Game1 as Program does; onFrame is called after each frame is drawn, until it returns false.
    class GameRun : DrawableGameComponent
    {
        private readonly Func<Game1, GameTime, bool> onFrame;

        private GameRun(Game1 game, Func<Game1, GameTime, bool> onFrame) : base(game)
        {
            this.onFrame = onFrame;
        }

        public override void Draw(GameTime gameTime)
        {
            // The 60-second cap ends a run whose onFrame never returns false.
            if (!onFrame((Game1)Game, gameTime) || gameTime.TotalGameTime.TotalSeconds > 60)
                Game.Exit();
        }

        public static void Run(Func<Game1, GameTime, bool> onFrame)
        {
            using (Game1 game = new Game1())
            {
                // Added before Run so it is initialised and drawn with the game's own components.
                game.Components.Add(new GameRun(game, onFrame));
                game.Run();
            }
            // MonoGame deletes a disposed game's GL context in the next game's run loop, after SDL
            // has closed its display, and Mesa crashes on it: the context went with the display.
            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        public static T Get<T>(Game1 game, string field)
        {
            // Reads a private Game1 field by name; if that field is renamed, GetField returns null
            // and this throws.
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public static Vector3 CameraPosition(Game1 game)
        {
            return Get<FreeCamera>(game, "camera").Position;
        }
    }
}
