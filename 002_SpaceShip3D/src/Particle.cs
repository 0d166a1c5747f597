/*
 * A textured, additively blended quad that flies in a straight line and damages the first
 * collidable object it touches, then replaces itself with a small explosion. Otherwise it is
 * removed once its lifeTicks run out. All particles share one texture, loaded from an embedded
 * bitmap in the static constructor, along with one unit quad and its texture coordinates.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using RedFiveLabs.Mobile.OpenGL;
using RedFiveLabs.Mobile.OpenGL.Content;
using SpaceShip3D.Properties;
namespace SpaceShip3D
{
    public class Particle : SpaceShip3D.GameObject
    {
        public static Texture particleTexture = null;
        /// <summary>
        /// Unit square centred on the origin, laid out as a triangle strip; Draw scales it by size.
        /// </summary>
        public static float[] vertices = new float[] { -0.5f, -0.5f, 0.5f, -0.5f, -0.5f, 0.5f, 0.5f, 0.5f };
        public static float[] texCoords = new float[] { 0, 0, 1, 0, 0, 1, 1, 1 };
        public float velocity;
        public float xVel;
        public float yVel;
        public int lifeTicks = 5000;
        /// <summary>
        /// Per-instance RGBA; Explosion overwrites the first three entries and lowers the fourth.
        /// </summary>
        public float[] color = new float[] { 1, 1, 1, 1 };
        public float fade = 0;
        public int size;
        static Particle()
        {
            if(particleTexture == null)
            {
                System.IO.Stream rawTextureIn = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.particle.bmp");
                particleTexture = FastTextureLoader.LoadTextureRGB(rawTextureIn);
                rawTextureIn.Close();
            }
        }
        public Particle(float x, float y, int size, float velocity, float angle)
        {
            this.x = x;
            this.y = y;
            this.velocity = velocity;
            this.zRotation = angle;
            this.size = size;
            // Converts degrees to radians. Tick subtracts these velocities, so angle 0 gives xVel
            // 0 and yVel equal to velocity and moves toward negative y, while angle 90 moves
            // toward positive x.
            this.xVel = (float)Math.Sin(-zRotation * 0.0174532925) * velocity;
            this.yVel = (float)Math.Cos(-zRotation * 0.0174532925) * velocity;
        }
        public override void Tick()
        {
            x -= xVel * GameObjectManager.TimeFraction;
            y -= yVel * GameObjectManager.TimeFraction;

            lifeTicks -= GameObjectManager.TimeDiff;
            foreach (GameObject obj in GameObjectManager.Objects)
            {
                // Skipping the parent keeps a particle from hitting the object that fired it.
                if (!obj.collision ||this.parent == obj)
                    continue;
                float dx = obj.x - x;
                float dy = obj.y - y;
                // Squared distance is compared with squared radius to avoid a square root: dx 3
                // and dy 4 give 25, which is a hit for radius 5.
                float dist = dx * dx + dy * dy;
                if (dist <= obj.radius * obj.radius)
                {
                    obj.health -= 5;
                    BulletManager.Instance.Add(new Explosion(x,y,10,1000));
                    BulletManager.Instance.Remove(this);
                    // Returning ends the loop, so one particle damages only one object.
                    return;
                }
            }
            if(lifeTicks < 0)
            {
                BulletManager.Instance.Remove(this);
            }
        }
        public override void Draw()
        {
            GL.Enable(GL.GL_BLEND);
            GL.BlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE);
            GL.BindTexture(GL.GL_TEXTURE_2D, Particle.particleTexture.TextureID);
            GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_MODULATE);

            GL.TexCoordPointer(2, GL.GL_FLOAT, 0, texCoords);
            GL.VertexPointer(2, GL.GL_FLOAT, 0, vertices);
            GL.PushMatrix();
            GL.Translatef(x, y, 0);
            GL.Scalef(size,size, 0);
            GL.Color4f(color[0], color[1], color[2], color[3]);
            GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
            GL.PopMatrix();
            GL.Disable(GL.GL_BLEND);
        }
    }
}
