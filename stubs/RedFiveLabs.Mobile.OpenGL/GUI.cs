// Replaces the GUI namespace of the RedFiveLabs.Mobile.OpenGL wrapper, which can't be had: a menu
// of panels and buttons drawn with OpenGL ES and driven by the keys that the game hands on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RedFiveLabs.Mobile.OpenGL.Content;

namespace RedFiveLabs.Mobile.OpenGL.GUI
{
    public class Panel
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        /// <summary>
        /// RGBA.
        /// </summary>
        public float[] BackgroundColor = new float[] { 0, 0, 0, 1 };
        public List<Button> Children = new List<Button>();
    }

    public class Button
    {
        public Panel Parent;
        /// <summary>
        /// X and Y are measured from the panel's bottom left corner.
        /// </summary>
        public int X;
        public int Y;
        public float FontScale = 8;
        public string Text = "";
        public int Tab;
        public event EventHandler clickedEvent;

        public Button(Panel parent)
        {
            Parent = parent;
        }

        internal void Click()
        {
            if (clickedEvent != null)
                clickedEvent(this, EventArgs.Empty);
        }
    }

    public class GUI
    {
        static GUI instance;
        public int ScreenWidth;
        public int ScreenHeight;
        public GLFont DefaultFont;
        public Button FocusedWidget;
        List<Panel> panels = new List<Panel>();
        List<Keys> pressed = new List<Keys>();
        float[] quad = new float[8];

        public static GUI Instance
        {
            get
            {
                if (instance == null)
                    instance = new GUI();
                return instance;
            }
        }

        public void Add(Panel panel)
        {
            panels.Add(panel);
        }

        /// <summary>
        /// Records a Windows Forms key; the next Tick acts on it.
        /// </summary>
        public void KeyPressed(int keyData)
        {
            pressed.Add((Keys)keyData);
        }

        /// <summary>
        /// Up and Down move the focus to the previous or next button of its panel by Tab; Enter
        /// clicks the focused button.
        /// </summary>
        public void Tick()
        {
            Keys[] keys = pressed.ToArray();
            pressed.Clear();
            foreach (Keys key in keys)
            {
                if (key == Keys.Enter)
                    FocusedWidget.Click();
                if (key == Keys.Up || key == Keys.Down)
                {
                    List<Button> buttons = FocusedWidget.Parent.Children.OrderBy(b => b.Tab).ToList();
                    int i = buttons.IndexOf(FocusedWidget) + (key == Keys.Down ? 1 : -1);
                    if (i >= 0 && i < buttons.Count)
                        FocusedWidget = buttons[i];
                }
            }
        }

        public void Draw()
        {
            GL.MatrixMode(GL.GL_PROJECTION);
            GL.LoadIdentity();
            GL.Orthof(0, ScreenWidth, 0, ScreenHeight, -20, 20);
            GL.MatrixMode(GL.GL_MODELVIEW);
            GL.LoadIdentity();
            GL.Enable(GL.GL_BLEND);
            GL.BlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE_MINUS_SRC_ALPHA);
            GL.EnableClientState(GL.GL_VERTEX_ARRAY);
            foreach (Panel panel in panels)
            {
                GL.Disable(GL.GL_TEXTURE_2D);
                quad[0] = quad[4] = panel.X;
                quad[2] = quad[6] = panel.X + panel.Width;
                quad[1] = quad[3] = panel.Y;
                quad[5] = quad[7] = panel.Y + panel.Height;
                GL.VertexPointer(2, GL.GL_FLOAT, 0, quad);
                GL.Color4f(panel.BackgroundColor[0], panel.BackgroundColor[1], panel.BackgroundColor[2], panel.BackgroundColor[3]);
                GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
                GL.Enable(GL.GL_TEXTURE_2D);
                foreach (Button button in panel.Children)
                {
                    if (button == FocusedWidget)
                        GL.Color4f(1, 1, 0, 1);
                    else
                        GL.Color4f(1, 1, 1, 1);
                    DefaultFont.DrawString(panel.X + button.X, panel.Y + button.Y, button.FontScale, button.Text);
                }
            }
            GL.Disable(GL.GL_BLEND);
        }
    }
}
