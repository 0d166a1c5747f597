/*
 * Hosts the game in a maximized form. It sets up an EGL display, context and window surface on the
 * form's handle, shows a one-frame loading screen, and loads the fonts, the in-game menu, the map,
 * four turrets and the ship's start position. It then runs its own render loop until the menu's
 * Quit clears the running flag. Key events arrive through Application.DoEvents inside that loop
 * and either steer the ship through Ship.Instance or, while the menu is open, go to the GUI. Each
 * frame advances the shared timing in GameObjectManager, draws the map with depth testing, ticks
 * and draws objects and bullets, then draws pixel-space overlays and the menu on top.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using RedFiveLabs.Mobile.OpenGL;
using RedFiveLabs.Mobile.OpenGL.Content;
using RedFiveLabs.Mobile.OpenGL.GUI;

using Panel = RedFiveLabs.Mobile.OpenGL.GUI.Panel;
using Button = RedFiveLabs.Mobile.OpenGL.GUI.Button;

namespace SpaceShip3D
{
    public class GameForm : Form
    {
        /// <summary>
        /// Keeps Run's frame loop going; only the Quit button clears it, and the loop then ends
        /// after it finishes the current frame.
        /// </summary>
        private bool running;
        /// <summary>
        /// When true, key presses go to the GUI instead of the ship, '*' does not fire, and the
        /// menu is drawn and ticked each frame; F1 or F2 toggles it and both menu buttons clear it.
        /// </summary>
        private bool guiOpen;
        Panel mainPanel;

        /// <summary>
        /// Bold font loaded in Run; it becomes the GUI's default font and also draws the fps
        /// counter.
        /// </summary>
        public GLFont font;
        /// <summary>
        /// Frame rate estimated from the duration of the last frame alone, shown in the top-right
        /// overlay.
        /// </summary>
        private int fps;

        /// <summary>
        /// Read from EGL after setup and printed on the loading screen; the vendor also selects the
        /// map's texture resource and hint.
        /// </summary>
        private string openGLVendor;
        private string openGLVersion;

        /// <summary>
        /// EGL handles kept as ints; a zero from GetDisplay, CreateContext or CreateWindowSurface
        /// means that step failed.
        /// </summary>
        private int display;
        private int surface;
        private int context;

        public GameForm()
        {
        }

        /// <summary>
        /// Shows the form before Run so the window and its handle exist when EGL builds a surface
        /// on it; Run then blocks in its own loop instead of Application.Run.
        /// </summary>
        static void Main()
        {
            GameForm window = new GameForm();
            window.WindowState = FormWindowState.Maximized;
            window.Menu = null;

            window.Show();
            window.Run();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Releases reach the ship even while the menu is open, so a key let go there does not
            // leave the ship turning or accelerating.
            if (e.KeyData == Keys.Right || e.KeyData == Keys.Left || e.KeyData == Keys.D || e.KeyData == Keys.G)
            {
                // Releasing either turning key stops turning, even if the opposite key is still
                // held down.
                Ship.Instance.rotateDx = 0f;
            }
            if (e.KeyData == Keys.Up || e.KeyData == Keys.Down || e.KeyData == Keys.R || e.KeyData == Keys.C )
            {
                Ship.Instance.accelerateDx = 0f;
            }
        }
        /// <summary>
        /// Compares KeyData, which includes modifier flags, so a steering key pressed together with
        /// Shift, Ctrl or Alt matches none of the cases. D and G act like Left and Right, and R and
        /// C act like Up and Down.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F1 and F2 only toggle the menu and return, so they never reach the GUI or the ship.
            if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F2)
            {
                guiOpen = !guiOpen;
                return;
            }

            if (guiOpen)
            {
                // The GUI receives KeyData as an int with any modifier bits included, and nothing
                // below runs.
                GUI.Instance.KeyPressed((int)e.KeyData);
                return;
            }

            if (e.KeyData == Keys.Right || e.KeyData == Keys.G)
            {
                Ship.Instance.rotateDx = -1f;
            }
            if (e.KeyData == Keys.Left || e.KeyData == Keys.D)
            {
                Ship.Instance.rotateDx = 1f;
            }
            if (e.KeyData == Keys.Up || e.KeyData == Keys.R)
            {
                Ship.Instance.accelerateDx = 1f;
            }
            if (e.KeyData == Keys.Down || e.KeyData == Keys.C)
            {
                Ship.Instance.accelerateDx = -1f;
            }
        }

        /// <summary>
        /// Fires once per KeyPress event, so holding '*' fires at the keyboard's repeat rate;
        /// nothing fires while the menu is open.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (guiOpen) return;

            if (e.KeyChar == '*')
            {
                Ship.Instance.Fire();
            }
        }

        /// <summary>
        /// Setup order matters: GL calls need the context made current by SetupOpenGL, the loading
        /// screen prints the vendor and version read just before it, and SetupGUI takes the font
        /// loaded just before it. Returns at once if setup fails, otherwise when the loop stops.
        /// </summary>
        public void Run()
        {
            if (!SetupOpenGL())
            {
                return;
            }

            openGLVendor = EGL.QueryString(display, EGL.EGL_VENDOR);
            openGLVersion = EGL.QueryString(display, EGL.EGL_VERSION);
            ShowLoadingScreen();

            Explosion.Setup();
            // Fonts are embedded resources in the assembly; the stream is closed as soon as the
            // font has been built from it.
            System.IO.Stream rawFont = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.ultrabold.glf");
            font = GLFont.GLFontCreate(rawFont);
            rawFont.Close();

            SetupGUI();

            Map3D map = new Map3D(openGLVendor);
            // Each Turret adds itself to GameObjectManager in its constructor, so the instances
            // need no variable.
            new Turret(200, 80);
            new Turret(470, 200);
            new Turret(200, 470);
            new Turret(450, 500);
            // The ship starts at 320,320, in the same map coordinates as the turret positions.
            Ship.Instance.x = 320;
            Ship.Instance.y = 320;

            // prepare GL for drawing
            GL.ClearColor(0, 0, 0, 1);
            GL.ClearDepthf(800);
            GL.ViewPort(0, 0, Width, Height);

            // Seeds the first frame's time difference, so frame one measures the time since this
            // point.
            int lastTick = Environment.TickCount;
            running = true;
            while (running)
            {
                // Texturing is enabled again at the start of every frame before the map draws,
                // whatever state the previous frame's drawing left.
                GL.Enable(GL.GL_TEXTURE_2D);

                int tc = Environment.TickCount;
                // TimeDiff is the milliseconds since the last frame and TimeFraction the same in
                // seconds, e.g. 33 ms gives 0.033; both reach objects through GameObjectManager's
                // static fields.
                GameObjectManager.TimeDiff = tc - lastTick;
                GameObjectManager.TimeFraction = GameObjectManager.TimeDiff / 1000.0f;
                GameObjectManager.CurrentTick = tc;
                lastTick = tc;

                GL.Clear(GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT);
                // 45 degree field of view with the window's aspect ratio and a far plane of 800,
                // enough to keep the map 350 units in front of the camera in view.
                GLU.Perspective(45, (float)Width / Height, 0.1f, 800f);

                // The world is shifted so the ship sits 350 units in front of the camera and then
                // rotated by the negated ship angle minus 180 degrees, so the ship stays at screen
                // centre with a fixed heading while the map turns around it.
                GL.Rotatef(-Ship.Instance.zRotation - 180.0f, 0, 0f, 1f);
                GL.Translatef(-Ship.Instance.x, -Ship.Instance.y, -350f);
                // Depth testing is on only while the map draws; objects, bullets, overlays and the
                // menu are drawn with it off, so each simply covers what was drawn before it in
                // call order.
                GL.Enable(GL.GL_DEPTH_TEST); 
                map.Draw();

                // Ticks run after the map draw and before object drawing, so objects are drawn in
                // this frame's updated state.
                GameObjectManager.TickAll();
                BulletManager.Instance.Tick();

                GL.Disable(GL.GL_DEPTH_TEST);

                GameObjectManager.DrawAll();
                BulletManager.Instance.Draw();

                DrawOverlays();

                if( guiOpen )
                {
                    GUI.Instance.Draw();
                    GUI.Instance.Tick();
                }

                // Handles pending window messages, which is when the key handlers and menu
                // callbacks run, between this frame's drawing and the swap.
                Application.DoEvents();
                EGL.SwapBuffers(display, surface);
                // Frame time runs from the tick read at the top of the frame to after the swap;
                // e.g. 25 ms gives 40 fps. At 0 ms, which TickCount's millisecond resolution
                // allows, fps keeps its last value instead of dividing by zero.
                int frameTime = Environment.TickCount - tc;
                if (frameTime > 0)
                {
                    fps = (int)(1000.0 / frameTime);
                }
            }
        }

        /// <summary>
        /// Draws one frame with a separate small font: controls near the top-left and GL vendor and
        /// version near the bottom-left, then swaps it to the screen. The orthographic projection
        /// maps GL units to pixels with the origin at the bottom-left, which is why the top lines
        /// use Height minus an offset.
        /// </summary>
        private void ShowLoadingScreen()
        {
            System.IO.Stream rawFont = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.terminal.glf");
            GLFont fnt = GLFont.GLFontCreate(rawFont);
            rawFont.Close();

            GL.Enable(GL.GL_TEXTURE_2D);

            GL.MatrixMode(GL.GL_PROJECTION);
            GL.LoadIdentity();
            GL.Orthof(0, Width, 0, Height, -20, 20);
            GL.MatrixMode(GL.GL_MODELVIEW);

            // Blending by source alpha lets the font's alpha shape the glyphs; it is turned off
            // again before the swap.
            GL.Enable(GL.GL_BLEND);
            GL.BlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE_MINUS_SRC_ALPHA);

            GL.ClearColor(0, 0, 0, 1);
            GL.Clear(GL.GL_COLOR_BUFFER_BIT);

            GL.Color4f(1f, 1f, 1f, 1f);

            fnt.DrawString(10, Height - 10, 8, "Loading ...");
            fnt.DrawString(10, Height - 24, 8, "*          - Fire");
            fnt.DrawString(10, Height - 38, 8, "Up         - Accelerate");
            fnt.DrawString(10, Height - 52, 8, "Left/Right - Turn");

            fnt.DrawString(10, 42, 8, "GL Information:");
            fnt.DrawString(10, 28, 8, this.openGLVendor);
            fnt.DrawString(10, 14, 8, this.openGLVersion);

            GL.Disable( GL.GL_BLEND );
            EGL.SwapBuffers(display, surface);
        }

        /// <summary>
        /// Builds the menu: a 70% opaque blue panel holding Return and Quit buttons, registered
        /// with the GUI singleton. The GUI takes the screen size and the default font from this
        /// form, so the font must already be loaded.
        /// </summary>
        void SetupGUI()
        {
            GUI.Instance.ScreenHeight = this.Height;
            GUI.Instance.ScreenWidth = this.Width;
            GUI.Instance.DefaultFont = this.font;

            mainPanel = new Panel();
            mainPanel.X = 20;
            mainPanel.Y = 150;
            mainPanel.Width = 200;
            mainPanel.Height = 50;
            mainPanel.BackgroundColor = new float[] { 0, 0, 1, .7f };

            Button returnItem = new Button(mainPanel);
            returnItem.X = 20;
            returnItem.Y = 45;
            returnItem.FontScale = 8;
            returnItem.Text = "Return";
            returnItem.Tab = 0;
            returnItem.clickedEvent += new EventHandler(returnItem_selectedEvent);
            mainPanel.Children.Add(returnItem);

            Button quitMenuItem = new Button(mainPanel);
            quitMenuItem.X = 20;
            quitMenuItem.Y = 25;
            quitMenuItem.FontScale = 8;
            quitMenuItem.Text = "Quit";
            quitMenuItem.Tab = 1;
            quitMenuItem.clickedEvent += new EventHandler(quitMenuItemPressed);
            mainPanel.Children.Add(quitMenuItem);

            GUI.Instance.Add(mainPanel);
            GUI.Instance.FocusedWidget = returnItem;
        }

        void returnItem_selectedEvent(object sender, EventArgs e)
        {
            guiOpen = false;
        }

        /// <summary>
        /// Closes the menu and clears running; Run finishes the current frame and returns, which
        /// ends Main.
        /// </summary>
        void quitMenuItemPressed(object sender, EventArgs e)
        {
            guiOpen = false;
            running = false;
        }

        /// <summary>
        /// Switches to a pixel-space orthographic projection with a bottom-left origin, lets the
        /// ship draw its own overlay, then draws the fps counter in red near the top-right corner.
        /// </summary>
        void DrawOverlays()
        {
            GL.MatrixMode(GL.GL_PROJECTION);
            GL.LoadIdentity();
            GL.Orthof(0, Width, 0, Height, -20, 20);
            GL.MatrixMode(GL.GL_MODELVIEW);

            Ship.Instance.DrawOverlays(Width, Height);

            GL.Enable(GL.GL_TEXTURE_2D);
            // Resets the modelview matrix so the fps text is placed in plain pixel coordinates,
            // whatever camera transform it held before.
            GL.LoadIdentity();

            GL.Enable(GL.GL_BLEND);
            GL.BlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE_MINUS_SRC_ALPHA);
            GL.Color4f(1f, 0f, 0f, 1f);
            font.DrawString(Width - 80, Height - 10, 8, fps + " fps");

            GL.Disable(GL.GL_BLEND);
        }

        /// <summary>
        /// Brings EGL up in order: a display for the form, initialization, a config, a context, a
        /// window surface on the form's handle, then makes them current. Failed context, surface
        /// and make-current steps show the matching EGL error in a message box and return false; a
        /// zero display returns false with no message. On success the handles stay in fields for
        /// Run and ShowLoadingScreen.
        /// </summary>
        public bool SetupOpenGL()
        {
            int errorCode = 0;
            display = EGL.GetDisplay(this.Handle.ToInt32(), 0);
            if (display == 0) {
                return false;
            }

            int[] version = new int[2];
            int ret = EGL.Initialize(display, ref version[0], ref version[1]);
            if (ret == 0)
            {
                MessageBox.Show("Initialize failed");
                return false;
            }

            // Attribute list of name/value pairs ended by EGL_NONE: any color buffer size and a
            // depth buffer of at least 15 bits. Only one matching config is requested, written to
            // cfg, and count receives how many were returned.
            int[] configParms = new int[] { EGL.EGL_BUFFER_SIZE, 0, EGL.EGL_DEPTH_SIZE, 15, EGL.EGL_NONE };
            int cfg = 0;
            int count = 0;
            ret = EGL.ChooseConfig(display, configParms, ref cfg, 1, ref count);
            if (ret == 0)
            {
                errorCode = EGL.GetError();

                if (errorCode == EGL.EGL_BAD_DISPLAY)
                {
                    MessageBox.Show("EGL_BAD_DISPLAY: Display is not an EGL display connection", "ChooseConfig");
                }
                if (errorCode == EGL.EGL_BAD_ATTRIBUTE)
                {
                    MessageBox.Show("EGL_BAD_ATTRIBUTE: attribute_list contains an invalid frame buffer configuration attribute or an attribute value that is unrecognized or out of range.", "ChooseConfig");
                }
                if (errorCode == EGL.EGL_NOT_INITIALIZED)
                {
                    MessageBox.Show("EGL_NOT_INITIALIZED: display has not been initialized.", "ChooseConfig");
                }
                if (errorCode == EGL.EGL_BAD_PARAMETER)
                {
                    MessageBox.Show("EGL_BAD_PARAMETER: num_config is NULL", "ChooseConfig");
                }
            }

            context = EGL.CreateContext(display, cfg, 0, null);
            if (context == 0)
            {
                errorCode = EGL.GetError();
                if (errorCode == EGL.EGL_BAD_DISPLAY)
                {
                    MessageBox.Show("eglCreateContext, EGL_BAD_DISPLAY: Display is not an EGL display connection");
                }
                if (errorCode == EGL.EGL_NOT_INITIALIZED)
                {
                    MessageBox.Show("eglCreateContext, EGL_NOT_INITIALIZED: display has not been initialized.");
                }
                if (errorCode == EGL.EGL_BAD_CONFIG)
                {
                    MessageBox.Show("eglCreateContext, EGL_BAD_CONFIG: config is not an EGL frame buffer configuration.");
                }
                if (errorCode == EGL.EGL_BAD_CONTEXT)
                {
                    MessageBox.Show("eglCreateContext, EGL_BAD_CONTEXT: share_context is not an EGL rendering context and is not EGL_NO_CONTEXT.");
                }
                if (errorCode == EGL.EGL_BAD_ATTRIBUTE)
                {
                    MessageBox.Show("eglCreateContext, EGL_BAD_ATTRIBUTE: attribute_list contains an invalid context attribute configuration attribute or an attribute value that is unrecognized or out of range.");
                }
                if (errorCode == EGL.EGL_BAD_ALLOC)
                {
                    MessageBox.Show("eglCreateContext, EGL_BAD_ALLOC: is generated if there are not enough resources to allocate the new context.");
                }
                return false;
            }

            IntPtr winHandle;

            // The surface needs the handle as an IntPtr, read here through reflection, whereas
            // GetDisplay above took the same Handle converted to an int.
            winHandle = GetHack(this, "Handle");
            if (winHandle == IntPtr.Zero)
            {
                MessageBox.Show("We cant find the window handle of the form");
                return false;
            }

            surface = EGL.CreateWindowSurface(display, cfg, winHandle, null);
            if (surface == 0)
            {
                errorCode = EGL.GetError();
                if (errorCode == EGL.EGL_BAD_DISPLAY)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_BAD_DISPLAY: Display is not an EGL display connection");
                }
                if (errorCode == EGL.EGL_NOT_INITIALIZED)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_NOT_INITIALIZED: display has not been initialized.");
                }
                if (errorCode == EGL.EGL_BAD_CONFIG)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_BAD_CONFIG: config is not an EGL frame buffer configuration.");
                }
                if (errorCode == EGL.EGL_BAD_NATIVE_WINDOW)
                {
                    MessageBox.Show("eglCreateWindowSurface, BAD_NATIVE_WINDOW: native_window is not a valid native window.");
                }
                if (errorCode == EGL.EGL_BAD_ATTRIBUTE)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_BAD_ATTRIBUTE: attrib_list contains an invalid window attribute or if an attribute value is not recognized or is out of range");
                }
                if (errorCode == EGL.EGL_BAD_ALLOC)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_BAD_ALLOC: is generated if there are not enough resources to allocate the new surface.");
                }
                if (errorCode == EGL.EGL_BAD_MATCH)
                {
                    MessageBox.Show("eglCreateWindowSurface, EGL_BAD_MATCH: attributes of native_window do not correspond to config or if config does not support rendering to windows (the EGL_SURFACE_TYPE attribute does not contain EGL_WINDOW_BIT).");
                }
                return false;
            }

            // The same surface serves as both draw and read target; once this succeeds, GL calls
            // on this thread render to the form.
            if (EGL.MakeCurrent(display, surface, surface, context) == 0)
            {
                errorCode = EGL.GetError();
                if (errorCode == EGL.EGL_BAD_DISPLAY)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_DISPLAY: Display is not an EGL display connection");
                }
                if (errorCode == EGL.EGL_NOT_INITIALIZED)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_NOT_INITIALIZED: display has not been initialized.");
                }
                if (errorCode == EGL.EGL_BAD_SURFACE)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_SURFACE: draw or read is not an EGL surface.");
                }
                if (errorCode == EGL.EGL_BAD_MATCH)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_MATCH: draw or read are not compatible with context, or if context is set to EGL_NO_CONTEXT and draw or read are not set to EGL_NO_SURFACE, or if draw or read are set to EGL_NO_SURFACE and context is not set to EGL_NO_CONTEXT.");
                }
                if (errorCode == EGL.EGL_BAD_ACCESS)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_ACCESS: context is current to some other thread.");
                }
                if (errorCode == EGL.EGL_BAD_NATIVE_PIXMAP)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_NATIVE_PIXMAP: a native pixmap underlying either draw or read is no longer valid.");
                }
                if (errorCode == EGL.EGL_BAD_NATIVE_WINDOW)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_NATIVE_WINDOW: a native window underlying either draw or read is no longer valid.");
                }
                if (errorCode == EGL.EGL_BAD_CURRENT_SURFACE)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_CURRENT_SURFACE: the previous context has unflushed commands and the previous surface is no longer valid.");
                }
                if (errorCode == EGL.EGL_BAD_ALLOC)
                {
                    MessageBox.Show("eglMakeCurrent, EGL_BAD_ALLOC: allocation of ancillary buffers for draw or read were delayed until eglMakeCurrent is called, and there are not enough resources to allocate them.");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a public instance property by name via reflection. Returns IntPtr.Zero when no
        /// such property exists; a property of another type makes the cast throw.
        /// </summary>
        private IntPtr GetHack(Object theObject, string propertyName)
        {
            PropertyInfo pi = theObject.GetType().GetProperty(propertyName);
            if (pi == null)
                return IntPtr.Zero;

            return (IntPtr)pi.GetValue(theObject, new object[] { });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
