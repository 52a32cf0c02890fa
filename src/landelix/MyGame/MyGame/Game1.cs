/*
 * Drives a 3D scene of a room and four teapot "halls" that the camera can fly to, steered by
 * keyboard, by voice commands and by a tracked Kinect hand. Voice and hand input both set the
 * shared fields zal_zoom and zal_num, which Update reads every frame to pick which fly-in or
 * fly-out animation controls the camera position. SkeletonUpdated and ScaleXY turn the nearest
 * tracked hand into screen coordinates in ActiveHand, and CheckPosition turns those coordinates
 * into zoom requests. Draw renders the scene twice, once per effect, into half-size render
 * targets. Draw2DZ then spreads their rows into textures shown side by side, and the overlays are
 * drawn once per half.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Kinect;
using Microsoft.Samples.Kinect.Avateering;
using Microsoft.Samples.Kinect.BasicInteractions;
using Microsoft.Speech.Recognition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MyGame
{
    /// <summary>
    /// The constructor must run before Initialize, and Initialize before LoadContent, because
    /// LoadContent uses the GraphicsDevice and the later steps use the speech engine and render
    /// targets these create.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Created in LoadContent as a FreeCamera, and cast back to FreeCamera wherever Position,
        /// Move or Update are needed.
        /// </summary>
        private Camera camera;

        private MouseState lastMouseState;

        /// <summary>
        /// Index 0 is the room, and indexes 1 to 4 are teapots whose X and Z match the targets of
        /// the four hall animations.
        /// </summary>
        private List<CModel> models = new List<CModel>();

        /// <summary>
        /// Hall number 1 to 4; 0 until the first voice or hand selection, and while it is 0 no
        /// animation moves the camera.
        /// </summary>
        private int zal_num = 0;
        /// <summary>
        /// True while the camera should fly to or stay at hall zal_num, and false while it should
        /// fly back out.
        /// </summary>
        private bool zal_zoom = false;

        /// <summary>
        /// Each in/out pair is rebuilt every frame while unused, so an animation always starts from
        /// its beginning when it is selected.
        /// </summary>
        private ObjectAnimation anim_zal1_in;
        private ObjectAnimation anim_zal1_out;
        private ObjectAnimation anim_zal2_in;
        private ObjectAnimation anim_zal2_out;
        private ObjectAnimation anim_zal3_in;
        private ObjectAnimation anim_zal3_out;
        private ObjectAnimation anim_zal4_in;
        private ObjectAnimation anim_zal4_out;

        /// <summary>
        /// Start position of every fly-in and end position of every fly-out.
        /// </summary>
        private Vector3 def_cam_pos = new Vector3(1200, 9000, -1400);

        private SpeechRecognitionEngine _recognizer;
        private Texture2D hand_r;
        private Texture2D hand_l;
        private Texture2D home;
        private Texture2D rastr;

        private readonly KinectChooser chooser;
        /// <summary>
        /// Hand position in full-screen scaled coordinates (X 0..1915, Y 0..1079). SkeletonUpdated
        /// sets it to null when no hand qualifies and recreates it on the next tracked skeleton.
        /// </summary>
        private HandPosition ActiveHand = null;

        private bool skeletonDetected;
        /// <summary>
        /// Milliseconds the hand has stayed inside the hall selection zones; CheckPosition zeroes
        /// it only when the hand is outside every zone while not zoomed.
        /// </summary>
        private int timer;

        Effect effect_depth;
        Effect effect_simple;
        /// <summary>
        /// Half-resolution targets (width_dop x height_dop) for the colour pass and the
        /// depth-effect pass.
        /// </summary>
        RenderTarget2D colorTarget;
        RenderTarget2D depthTarget;
        /// <summary>
        /// CPU-filled textures, width_dop x height, that hold the render target rows spread onto
        /// every second row.
        /// </summary>
        Texture2D ColorTarget_2DZ;
        Texture2D DepthTarget_2DZ;

        FpsMonitor FPS;
        SpriteFont font;

        /// <summary>
        /// Full back buffer size, where width_dop and height_dop are exactly half of each
        /// dimension, so each side-by-side view covers one half of the screen width.
        /// </summary>
        int width = 1920;
        int height = 1080;
        int width_dop = 960;
        int height_dop = 540;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            graphics.IsFullScreen = true;

            // The chooser is registered both as a service, read back through the Chooser property,
            // and as a component, so the Game updates it automatically.
            this.chooser = new KinectChooser(this, ColorImageFormat.RgbResolution640x480Fps30, DepthImageFormat.Resolution320x240Fps30);
            this.Services.AddService(typeof(KinectChooser), this.chooser);
            chooser.NearMode = true;
            chooser.SeatedMode = false;
            this.Components.Add(this.chooser);

            skeletonDetected = false;
            ActiveHand = new HandPosition();

            this.FPS = new FpsMonitor();
        }

        /// <summary>
        /// Returns the first installed recognizer whose culture name matches "ru-Ru" ignoring case,
        /// or null so Initialize falls back to the default engine.
        /// </summary>
        static RecognizerInfo GetKinectRecognizer()
        {
            foreach (RecognizerInfo recognizer in SpeechRecognitionEngine.InstalledRecognizers())
            {
                if ("ru-Ru".Equals(recognizer.Culture.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return recognizer;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs for every phrase the grammar accepts. Each of the first four words sets zal_num to
        /// 1..4 only when not already zoomed, so a second number while zoomed is ignored. The last
        /// word only clears zal_zoom and keeps zal_num, so Update plays the matching fly-out.
        /// </summary>
        void _recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            foreach (RecognizedWordUnit word in e.Result.Words)
            {
                switch (word.Text)
                {
                    case "один":
                        if (!zal_zoom)
                        {
                            zal_zoom = true;
                            zal_num = 1;
                        }
                        break;
                    case "два":
                        if (!zal_zoom)
                        {
                            zal_zoom = true;
                            zal_num = 2;
                        }
                        break;
                    case "три":
                        if (!zal_zoom)
                        {
                            zal_zoom = true;
                            zal_num = 3;
                        }
                        break;
                    case "четыре":
                        if (!zal_zoom)
                        {
                            zal_zoom = true;
                            zal_num = 4;
                        }
                        break;
                    // Leaving zal_num unchanged here is what lets Update pick the fly-out for the
                    // hall that was entered.
                    case "назад":
                        if (zal_zoom)
                        {
                            zal_zoom = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the chooser back from Services; it is the same instance as the chooser field added
        /// in the constructor.
        /// </summary>
        public KinectChooser Chooser
        {
            get
            {
                return (KinectChooser)this.Services.GetService(typeof(KinectChooser));
            }
        }

        /// <summary>
        /// Returns null until LoadContent has registered the SpriteBatch service, so Draw paths
        /// must not run before that.
        /// </summary>
        public SpriteBatch SharedSpriteBatch
        {
            get
            {
                return (SpriteBatch)this.Services.GetService(typeof(SpriteBatch));
            }
        }

        /// <summary>
        /// Reused between frames; Update reallocates it only when the frame reports a different
        /// array length.
        /// </summary>
        static Skeleton[] SkeletonData
        {
            get; set;
        }

        protected override void Initialize()
        {
            // If no matching recognizer is installed, the default engine is used, and the grammar
            // below takes that engine's culture.
            RecognizerInfo ri = GetKinectRecognizer();

            if (null != ri)
            {
                _recognizer = new SpeechRecognitionEngine(ri.Id);
            }
            else
            {
                _recognizer = new SpeechRecognitionEngine();
            }

            _recognizer.SetInputToDefaultAudioDevice();

            var numbers = new Choices(new string[] {
                "один", "два", "три", "четыре", "назад"
            });
            var gb = new GrammarBuilder(numbers);
            // Gives the grammar the engine's own culture so that the word list is loaded against
            // the same recognizer culture.
            gb.Culture = _recognizer.RecognizerInfo.Culture;
            var g = new Grammar(gb);
            _recognizer.LoadGrammar(g);
            _recognizer.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(_recognizer_SpeechRecognized);

            // Multiple mode keeps recognizing after each result, so the handler can fire for every
            // spoken command without being restarted.
            _recognizer.RecognizeAsync(RecognizeMode.Multiple);

            // Created at half width and half height; Draw2DZ reads them back with arrays of
            // exactly width_dop * height_dop pixels.
            colorTarget = new RenderTarget2D(GraphicsDevice, width_dop, height_dop);
            depthTarget = new RenderTarget2D(GraphicsDevice, width_dop, height_dop);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Registering the batch here is what SharedSpriteBatch relies on in Draw and Draw2DZ.
            this.Services.AddService(typeof(SpriteBatch), this.spriteBatch);

            hand_l = Content.Load<Texture2D>("hand_l");
            hand_r = Content.Load<Texture2D>("hand_r");
            home = Content.Load<Texture2D>("home");
            rastr = Content.Load<Texture2D>("rastr4");

            models.Add(new CModel(
                Content.Load<Model>("room"),
                Vector3.Zero, Vector3.Zero, new Vector3(140), GraphicsDevice));
            models.Add(new CModel(
                Content.Load<Model>("teapot"),
                new Vector3(-200, 0, 300), Vector3.Zero, new Vector3(50), GraphicsDevice));
            models.Add(new CModel(
                Content.Load<Model>("teapot"),
                new Vector3(2400, 0, -2400), Vector3.Zero, new Vector3(50), GraphicsDevice));
            models.Add(new CModel(
                Content.Load<Model>("teapot"),
                new Vector3(0, 0, -3000), Vector3.Zero, new Vector3(50), GraphicsDevice));
            models.Add(new CModel(
                Content.Load<Model>("teapot"),
                new Vector3(2200, 0, 600), Vector3.Zero, new Vector3(50), GraphicsDevice));

            effect_depth = Content.Load<Effect>("ShadowDepthEffect");
            effect_simple = Content.Load<Effect>("SimpleEffect");

            // Starts at def_cam_pos with a pitch of -90 degrees, so the initial view looks
            // straight down on the room.
            camera = new FreeCamera(def_cam_pos, MathHelper.ToRadians(0),
                            MathHelper.ToRadians(-90), GraphicsDevice);

            font = Content.Load<SpriteFont>("Segoe16");

            // Both sets must exist before the first Update, which calls Update on whichever
            // animation zal_num selects.
            reset_in_animation();
            reset_out_animation();

            lastMouseState = Mouse.GetState();
        }

        /// <summary>
        /// Each fly-in is given def_cam_pos and a point 6000 units above the matching teapot as its
        /// first two vectors, plus a rotation of -2π about Y over 3 seconds.
        /// </summary>
        private void reset_in_animation()
        {
            //Animation
            anim_zal1_in = new ObjectAnimation(def_cam_pos, new Vector3(-200, 6000, 300),
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal2_in = new ObjectAnimation(def_cam_pos, new Vector3(2400, 6000, -2400),
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal3_in = new ObjectAnimation(def_cam_pos, new Vector3(0, 6000, -3000),
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal4_in = new ObjectAnimation(def_cam_pos, new Vector3(2200, 6000, 600),
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
        }

        /// <summary>
        /// Same four animations as reset_in_animation with the two positions swapped, ending at
        /// def_cam_pos.
        /// </summary>
        private void reset_out_animation()
        {
            //Animation
            anim_zal1_out = new ObjectAnimation(new Vector3(-200, 6000, 300), def_cam_pos,
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal2_out = new ObjectAnimation(new Vector3(2400, 6000, -2400), def_cam_pos,
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal3_out = new ObjectAnimation(new Vector3(0, 6000, -3000), def_cam_pos,
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
            anim_zal4_out = new ObjectAnimation(new Vector3(2200, 6000, 600), def_cam_pos,
                                               Vector3.Zero, new Vector3(0, (float)(-2 * Math.PI), 0), TimeSpan.FromSeconds(3), false);
        }

        /// <summary>
        /// Order matters: updateCamera applies keyboard movement first, then the selected animation
        /// overwrites Position. Once zal_num is non-zero, the animation decides where the camera is
        /// in that frame.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            updateCamera(gameTime);

            if (zal_zoom)
            {
                // Rebuilding the unused direction each frame means a later "back" always starts
                // its fly-out from the start of that animation.
                reset_out_animation();
                if (zal_num == 1)
                {
                    anim_zal1_in.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal1_in.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 2)
                {
                    anim_zal2_in.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal2_in.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 3)
                {
                    anim_zal3_in.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal3_in.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 4)
                {
                    anim_zal4_in.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal4_in.Position;
                    ((FreeCamera)camera).Update();
                }
            }
            else
            {
                reset_in_animation();
                // With zal_num 0 none of these branches run, so before any selection the camera
                // moves only by the keyboard.
                if (zal_num == 1)
                {
                    anim_zal1_out.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal1_out.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 2)
                {
                    anim_zal2_out.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal2_out.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 3)
                {
                    anim_zal3_out.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal3_out.Position;
                    ((FreeCamera)camera).Update();
                }
                if (zal_num == 4)
                {
                    anim_zal4_out.Update(gameTime.ElapsedGameTime);
                    ((FreeCamera)camera).Position = anim_zal4_out.Position;
                    ((FreeCamera)camera).Update();
                }
            }

            // The sensor is polled only when it exists, is running and reports Connected;
            // otherwise skeleton and hand state keep their last values.
            if (this.chooser != null && this.Chooser.Sensor != null && this.Chooser.Sensor.IsRunning && this.Chooser.Sensor.Status == KinectStatus.Connected)
            {
                // A timeout of 0 returns immediately, giving null when no new skeleton frame is
                // ready, and the frame is disposed after its data is copied.
                using (SkeletonFrame frame = this.Chooser.Sensor.SkeletonStream.OpenNextFrame(0))
                {
                    if (null != frame)
                    {
                        if (SkeletonData == null || SkeletonData.Length != frame.SkeletonArrayLength)
                        {
                            SkeletonData = new Skeleton[frame.SkeletonArrayLength];
                        }

                        frame.CopySkeletonDataTo(SkeletonData);

                        // Only the first fully tracked skeleton is used; skeletons with any other
                        // tracking state are ignored.
                        Skeleton activeSkeleton = SkeletonData.Where(s => s != null && s.TrackingState == SkeletonTrackingState.Tracked).FirstOrDefault();
                        if (null != activeSkeleton)
                        {
                            skeletonDetected = true;
                        }
                        else
                        {
                            skeletonDetected = false;
                        }

                        if (activeSkeleton != null)
                        {
                            this.SkeletonUpdated(activeSkeleton);
                            // SkeletonUpdated may have just set ActiveHand to null, which skips
                            // the zone check for this frame.
                            if (this.ActiveHand != null)
                                CheckPosition(gameTime);
                        }
                    }
                }
            }

            FPS.Update();
            base.Update(gameTime);
        }


        /// <summary>
        /// Converts hand dwell into zoom requests. Zones use scaled coordinates with strict bounds,
        /// for example X 400..800 and Y 200..500 selects hall 3, while X exactly 800 or Y exactly
        /// 500 falls into no zone and zeroes the timer. Moving straight from one zone to another
        /// keeps the accumulated time.
        /// </summary>
        private void CheckPosition(GameTime gameTime)
        {
            if (!zal_zoom)
            {
                if (ActiveHand.X > 400 && ActiveHand.X < 800 && ActiveHand.Y > 200 && ActiveHand.Y < 500)
                {
                    // At about 16 ms per frame, over 2000 ms needs roughly 126 consecutive frames
                    // inside the zones.
                    timer += gameTime.ElapsedGameTime.Milliseconds;
                    if (timer > 2000)
                    {
                        zal_zoom = true;
                        zal_num = 3;
                    }
                }
                else if (ActiveHand.X > 400 && ActiveHand.X < 800 && ActiveHand.Y > 500 && ActiveHand.Y < 800)
                {
                    timer += gameTime.ElapsedGameTime.Milliseconds;
                    if (timer > 2000)
                    {
                        zal_zoom = true;
                        zal_num = 1;
                    }
                }
                else if (ActiveHand.X > 800 && ActiveHand.X < 1200 && ActiveHand.Y > 200 && ActiveHand.Y < 500)
                {
                    timer += gameTime.ElapsedGameTime.Milliseconds;
                    if (timer > 2000)
                    {
                        zal_zoom = true;
                        zal_num = 2;
                    }
                }
                else if (ActiveHand.X > 800 && ActiveHand.X < 1200 && ActiveHand.Y > 500 && ActiveHand.Y < 800)
                {
                    timer += gameTime.ElapsedGameTime.Milliseconds;
                    if (timer > 2000)
                    {
                        zal_zoom = true;
                        zal_num = 4;
                    }
                }
                else
                {
                    // Leaving all four zones is the only place the dwell time restarts.
                    timer = 0;
                }
            }
            else
            {
                // While zoomed, touching the 50 by 50 home corner leaves at once, without waiting
                // for the timer.
                if (ActiveHand.X > 10 && ActiveHand.X < 60 && ActiveHand.Y > 10 && ActiveHand.Y < 60)
                {
                    timer += gameTime.ElapsedGameTime.Milliseconds;
                    zal_zoom = false;
                }
            }
        }

        /// <summary>
        /// Moves the camera by WASD, scaled by frame time: holding W for a 16.67 ms frame moves 4 *
        /// 16.67 ≈ 66.7 units along Vector3.Forward.
        /// </summary>
        private void updateCamera(GameTime gameTime)
        {
            MouseState currentMouseState = Mouse.GetState();
            KeyboardState keyboardState = Keyboard.GetState();
            float xDifference = lastMouseState.X - currentMouseState.X;
            float yDifference = lastMouseState.Y - currentMouseState.Y;

            Vector3 moveVector = Vector3.Zero;
            if (keyboardState.IsKeyDown(Keys.W)) moveVector += Vector3.Forward;
            if (keyboardState.IsKeyDown(Keys.S)) moveVector += Vector3.Backward;
            if (keyboardState.IsKeyDown(Keys.A)) moveVector += Vector3.Left;
            if (keyboardState.IsKeyDown(Keys.D)) moveVector += Vector3.Right;

            moveVector *= 4 * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            ((FreeCamera)camera).Move(moveVector);

            camera.Update();
            // Stored so the next frame's mouse difference is measured from this frame.
            lastMouseState = currentMouseState;
        }


        /// <summary>
        /// Picks the hand to follow. The left hand wins only if it is tracked, nearer to the sensor
        /// (smaller Z) than the right, and its scaled Y is above the bottom edge; otherwise the
        /// right hand is used under the same tracking and Y tests. If neither qualifies, ActiveHand
        /// becomes null.
        /// </summary>
        private void SkeletonUpdated(Skeleton skeleton)
        {
            if (this.ActiveHand == null)
            {
                this.ActiveHand = new HandPosition();
            }

            int scaledX_L = 0;
            int scaledY_L = 0;

            int scaledX_R = 0;
            int scaledY_R = 0;

            Joint hand_left = skeleton.Joints[JointType.HandLeft];
            Joint hand_right = skeleton.Joints[JointType.HandRight];

            var handLeft_Depth = hand_left.Position.Z;
            var handRight_Depth = hand_right.Position.Z;

            // Both hands are scaled relative to the shoulder centre, so the cursor follows the
            // arm's reach rather than where the body stands.
            ScaleXY(skeleton.Joints[JointType.ShoulderCenter], false, hand_left, out scaledX_L, out scaledY_L);
            ScaleXY(skeleton.Joints[JointType.ShoulderCenter], true, hand_right, out scaledX_R, out scaledY_R);


            if ((hand_left.TrackingState == JointTrackingState.Tracked) &&
                 (handLeft_Depth < handRight_Depth) &&
                 (scaledY_L < height))
            {
                this.ActiveHand.IsLeft = true;
                this.ActiveHand.X = scaledX_L;
                this.ActiveHand.Y = scaledY_L;
            }
            else
            if ((hand_right.TrackingState == JointTrackingState.Tracked) &&
                    (scaledY_R < height))
            {
                this.ActiveHand.IsLeft = false;
                this.ActiveHand.X = scaledX_R;
                this.ActiveHand.Y = scaledY_R;
            }
            else
            {
                // The -1 values are written to the object just before the reference is dropped.
                if (ActiveHand != null)
                {
                    this.ActiveHand.X = -1;
                    this.ActiveHand.Y = -1;
                }

                this.ActiveHand = null;
            }

        }


        /// <summary>
        /// Scale joint position data to a specific range.
        /// </summary>
        /// <param name="joint"></param>
        /// <returns>scaled y position.</returns>
        private double ScaleY(Joint joint)
        {
            // Maps joint height in metres to pixels around the screen middle: Y = 0 gives 540, Y =
            // 0.1 gives -2700 * 0.1 + 540 = 270, and Y = -0.2 gives 1080. So about ±0.2 m covers
            // the full height.
            double scaledY = height / 0.4 * -joint.Position.Y + height / 2;
            return scaledY;
        }


        /// <summary>
        /// Position coordinations adapt the joint data scale to be relative on KincetColorWidget position.
        /// </summary>
        /// <param name="shoulderCenter"></param>
        /// <param name="rightHand"></param>
        /// <param name="joint"></param>
        /// <param name="scaledX"> out parameter of scaled x position.</param>
        /// <param name="scaledY">out parameter of scaled y position.</param>
        private void ScaleXY(Joint shoulderCenter, bool rightHand, Joint joint, out int scaledX, out int scaledY)
        {
            // The horizontal offset from the shoulder is multiplied by twice the screen width, so
            // 0.25 m spans half the screen.
            double screenWidth = width;
            double x = 0;
            double y = this.ScaleY(joint);
            if (rightHand)
            {
                // Right hand 0.25 m right of the shoulder gives 0.25 * 3840 = 960, and a hand left
                // of the shoulder goes negative and is clamped to 0.
                x = (joint.Position.X - shoulderCenter.Position.X) * screenWidth * 2;
            }
            else
            {
                // Left hand is measured from the right edge inward: 0.25 m left of the shoulder
                // gives 1920 - 960 = 960.
                x = screenWidth - ((shoulderCenter.Position.X - joint.Position.X) * (screenWidth * 2));
            }

            // X is clamped to 0..1915, but Y is clamped only at 0, so SkeletonUpdated rejects Y
            // values at or below the bottom edge.
            if (x < 0)
            {
                x = 0;
            }
            else if (x > screenWidth - 5)
            {
                x = screenWidth - 5;
            }

            if (y < 0)
            {
                y = 0;
            }

            scaledX = (int)x;
            scaledY = (int)y;
        }

        /// <summary>
        /// Renders the same culled model list twice, once with effect_simple into colorTarget and
        /// once with effect_depth into depthTarget. It then composes both onto the back buffer and
        /// draws every overlay once per screen half, offset by width_dop.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.BlendState = BlendState.Opaque;
            // The colour pass is drawn with opaque blending onto a cleared black target, so
            // nothing from the previous frame remains.
            GraphicsDevice.SetRenderTarget(colorTarget);
            GraphicsDevice.Clear(Color.Black);

            CModel model;
            for (int i = 0; i < models.Count; i++)
            {
                model = models[i];
                if (camera.BoundingVolumeIsInView(model.BoundingSphere))
                {
                    model.SetModelEffect(effect_simple, true);
                    model.Draw(camera.View, camera.Projection, ((FreeCamera)camera).Position);
                }
            }

            // The target must be unset before it is read back with GetData in Draw2DZ.
            GraphicsDevice.SetRenderTarget(null);

            GraphicsDevice.BlendState = BlendState.Opaque;
            // Models whose bounding sphere is outside the view are skipped in both passes, so the
            // two images contain the same models.
            GraphicsDevice.SetRenderTarget(depthTarget);
            GraphicsDevice.Clear(Color.Black);

            for (int i = 0; i < models.Count; i++)
            {
                model = models[i];
                if (camera.BoundingVolumeIsInView(model.BoundingSphere))
                {
                    model.SetModelEffect(effect_depth, false);
                    model.Draw(camera.View, camera.Projection, ((FreeCamera)camera).Position);
                }
            }

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);

            // Draw2DZ opens and ends its own sprite batch, so it must complete before the overlay
            // batch below begins.
            Draw2DZ();

            SharedSpriteBatch.Begin();

            // The home icon marks the corner that CheckPosition uses to leave the zoom, drawn in
            // both halves.
            if (zal_zoom)
            {
                SharedSpriteBatch.Draw(home, new Rectangle(10, 10, 30, 60), null, Color.White);
                SharedSpriteBatch.Draw(home, new Rectangle(10 + width_dop, 10, 30, 60), null, Color.White);
            }

            // The else pairs with the IsLeft check, so the right-hand sprite is drawn whenever a
            // skeleton is seen, ActiveHand is set and it is not the left hand.
            if (this.skeletonDetected)
                if (ActiveHand != null)
                 if (this.ActiveHand.IsLeft)
                    { 
                        // Scaled X (0..1915) is halved to fit one 960-wide half and shifted left
                        // by 15 after halving; Y is used unhalved because each half keeps the full
                        // screen height.
                        SharedSpriteBatch.Draw(this.hand_l, new Rectangle((ActiveHand.X - 30) / 2, ActiveHand.Y - 30, 30, 60), Color.White);
                        SharedSpriteBatch.Draw(this.hand_l, new Rectangle((ActiveHand.X - 30) / 2 + width_dop, ActiveHand.Y - 30, 30, 60), Color.White);
                    }
                else
                    { 
                        SharedSpriteBatch.Draw(this.hand_r, new Rectangle((ActiveHand.X - 30) / 2, ActiveHand.Y - 30, 30, 60), Color.White);
                        SharedSpriteBatch.Draw(this.hand_r, new Rectangle((ActiveHand.X - 30) / 2 + width_dop, ActiveHand.Y - 30, 30, 60), Color.White);
                    }

            // Drawn once, stretched to a 960 by 1 strip at the top left.
            SharedSpriteBatch.Draw(rastr, new Rectangle(0, 0, width_dop, 1), Color.White);

            SharedSpriteBatch.End();

            // The FPS text gets its own batch and is drawn at the same offset in each half.
            SharedSpriteBatch.Begin();
            this.FPS.Draw(SharedSpriteBatch, font, new Vector2(100, 20), Color.White);
            this.FPS.Draw(SharedSpriteBatch, font, new Vector2(100 + width_dop, 20), Color.White);
            SharedSpriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Builds the side-by-side images for the left and right halves of the screen. Each 960x540
        /// target is read to the CPU and copied row by row into an array twice as large. Each array
        /// is uploaded to a texture of width_dop x height, and the two textures are stretched over
        /// the left and right halves of the viewport.
        /// </summary>
        private void Draw2DZ()
        {
            // The textures are created once and reused, while the pixel arrays below are allocated
            // every frame.
            if (object.ReferenceEquals(this.ColorTarget_2DZ, null))
            {
                this.ColorTarget_2DZ = new Texture2D(GraphicsDevice, width_dop,
                                                     height, false, SurfaceFormat.Color);
            }
            if (object.ReferenceEquals(this.DepthTarget_2DZ, null))
            {
                this.DepthTarget_2DZ = new Texture2D(GraphicsDevice, width_dop,
                                                     height, false, SurfaceFormat.Color);
            }

            uint[] pixelColor = new uint[width_dop * height_dop];
            uint[] pixelDepth = new uint[width_dop * height_dop];

            // These arrays hold width_dop * height_dop * 2 pixels, which is exactly the width_dop
            // x height size of the destination textures.
            uint[] pixelColor2 = new uint[width_dop * height_dop * 2];
            uint[] pixelDepth2 = new uint[width_dop * height_dop * 2];

            colorTarget.GetData<uint>(pixelColor);
            depthTarget.GetData<uint>(pixelDepth);

            for (int i = 0; i < height_dop; i++)
                for (int j = 0; j < width_dop; j++)
                {
                    // Source row i lands on destination row 2i, because the destination stride is
                    // two source rows. For example, i = 1, j = 0 writes index 1920, which is row
                    // 2, column 0 of the 960-wide texture. The odd rows stay 0.
                    pixelColor2[i * width_dop * 2 + j] = pixelColor[i * width_dop + j];
                    pixelDepth2[i * width_dop * 2 + j] = pixelDepth[i * width_dop + j];
                }

            ColorTarget_2DZ.SetData<uint>(pixelColor2);
            DepthTarget_2DZ.SetData<uint>(pixelDepth2);

            SharedSpriteBatch.Begin();
            // Each texture is stretched to half the viewport width and the full viewport height:
            // colour on the left and the depth pass on the right.
            SharedSpriteBatch.Draw(ColorTarget_2DZ, new Rectangle(graphics.GraphicsDevice.Viewport.X,
                                                                  graphics.GraphicsDevice.Viewport.Y,
                                                                  graphics.GraphicsDevice.Viewport.Width / 2,
                                                                  graphics.GraphicsDevice.Viewport.Height), Color.White);
            SharedSpriteBatch.Draw(DepthTarget_2DZ, new Rectangle(graphics.GraphicsDevice.Viewport.X + graphics.GraphicsDevice.Viewport.Width / 2,
                                                                  graphics.GraphicsDevice.Viewport.Y,
                                                                  graphics.GraphicsDevice.Viewport.Width / 2,
                                                                  graphics.GraphicsDevice.Viewport.Height), Color.White);
            SharedSpriteBatch.End();
        }

    }
}
