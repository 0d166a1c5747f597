/*
 * Spawns a burst of particles at one point and animates them itself. The constructor gives each
 * particle a random size, speed, heading and a red-to-yellow tint. Tick drifts the particles with
 * drag and lowers their alpha, and Draw renders them all as additive textured quads. The explosion
 * asks BulletManager to remove it once more than maxLife ticks have passed since it was
 * constructed.
 */
using System;
using System.Collections.Generic;
using RedFiveLabs.Mobile.OpenGL;
using RedFiveLabs.Mobile.OpenGL.Content;
using SpaceShip3D.Properties;
namespace SpaceShip3D
{
    public class Explosion : SpaceShip3D.GameObject
    {
        /// <summary>
        /// Lifetime in tick units; it sets both the alpha fade rate and the removal time.
        /// </summary>
        int maxLife = 0;
        
        Particle[] particles;
        float fade = 0;
        static Random random;

        /// <summary>
        /// Tick count taken at construction and compared with GameObjectManager.CurrentTick to
        /// decide removal.
        /// </summary>
        int startTicks = -1;

        static Explosion()
        {
            random = new Random();
        }
        public static void Setup()
        {
            // Loads the particle texture that explosions share while the loading screen shows.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Particle).TypeHandle);
        }
        public Explosion(float x, float y, int numParticles, int maxLife)
        {
            this.x = x;
            this.y = y;
            this.maxLife = maxLife;
            particles = new Particle[numParticles];
            for (int i = 0; i < numParticles; i++)
            {
                // Size 0-29, speed 0-50 and heading 0-360 degrees are drawn independently for each
                // particle.
                particles[i] = new Particle(x, y, (int)(random.NextDouble() * 30), (float)(random.NextDouble() * 50), (float)(random.NextDouble() * 360));
                particles[i].color[0] = 1;
                particles[i].color[1] = (float)random.NextDouble();
                particles[i].color[2] = 0;
                particles[i].fade = (float)random.NextDouble();
            }
            // Alpha lost per unit of TimeDiff, so alpha reaches zero after maxLife worth of
            // TimeDiff. With maxLife 1000 this is 0.001, and a TimeDiff of 16 removes 0.016 alpha
            // per tick.
            fade = 1f / maxLife;
            startTicks = Environment.TickCount;
        }

        public override void Tick()
        {
            for (int i = 0; i < particles.Length; i++)
            {
                // These particles are moved here rather than through Particle.Tick, so they
                // neither collide nor count down lifeTicks.
                particles[i].x -= particles[i].xVel * GameObjectManager.TimeFraction;
                particles[i].y -= particles[i].yVel * GameObjectManager.TimeFraction;

                // Drag of 2% per call, not scaled by elapsed time.
                particles[i].xVel *= 0.98f;
                particles[i].yVel *= 0.98f;

                particles[i].color[3] -= fade * GameObjectManager.TimeDiff;
            }
            if(GameObjectManager.CurrentTick > this.startTicks + this.maxLife)
            {
                BulletManager.Instance.Remove(this);
            }
        }

        public override void Draw()
        {
            GL.Enable(GL.GL_BLEND);
            GL.ShadeModel(GL.GL_FLAT);
            // Additive blending makes overlapping particles brighten instead of hiding each other.
            GL.BlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE);
            GL.BindTexture(GL.GL_TEXTURE_2D, Particle.particleTexture.TextureID);
            GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_MODULATE);

            GL.TexCoordPointer(2, GL.GL_FLOAT, 0, Particle.texCoords);
            GL.VertexPointer(2, GL.GL_FLOAT, 0, Particle.vertices);
            foreach (Particle p in particles)
            {
                GL.PushMatrix();
                GL.Translatef(p.x, p.y, 0);
                GL.Scalef(p.size, p.size, 0);
                GL.Color4f(p.color[0], p.color[1], p.color[2], p.color[3]);
                GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
                GL.PopMatrix();
            }
            GL.Disable(GL.GL_BLEND);
        }
    }
}
