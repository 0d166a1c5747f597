/*
 * A stationary enemy at a fixed map position that registers itself with GameObjectManager when
 * constructed. Each Tick it removes itself and spawns an explosion once health reaches zero;
 * otherwise it aims at the ship while the ship is within reach and fires a red particle no more
 * than once per interval. Draw loads the models and textures shared by all turrets on its first
 * call, then draws the base and the gun rotated to the aim angle.
 */
using System;
using System.IO;
using System.Reflection;
using RedFiveLabs.Mobile.OpenGL;
using RedFiveLabs.Mobile.OpenGL.Content;

namespace SpaceShip3D
{
    public class Turret : GameObject
    {
        private const float degreesPerSecond = 180.0f;

        static Texture turretGunTexture;
        static Texture turretBaseTexture;
        static Model turretGunModel;
        static Model turretBaseModel;

        float[] texCoords = new float[]
		{
			0.0f, 1.0f,
			0.0f, 0.0f,
			1.0f, 1.0f,
			1.0f, 0.0f
		};

        /// <summary>
        /// Distance, in map units, within which the turret aims and fires.
        /// </summary>
        int reach = 200;
        static Random random = new Random();

        /// <summary>
        /// Minimum milliseconds between shots; firedTick stays -1 until the first shot so that shot
        /// is not delayed.
        /// </summary>
        int bulletsEveryXMiliseconds = 800;
        int firedTick = -1;

        static Turret()
        {
        }

        /// <summary>
        /// Registers with GameObjectManager right away, so constructing a turret is enough for it
        /// to be ticked and drawn.
        /// </summary>
        public Turret(int x, int y)
        {
            this.x = x;
            this.y = y;

            this.collision = true;
            this.radius = 20;
            GameObjectManager.AddObject(this);
        }

        public override void Tick()
        {
            if (health <= 0)
            {
                GameObjectManager.RemoveObject(this);
                BulletManager.Instance.Add( new Explosion(x, y, 50, 2500 ) );
                return;
            }

            float dx = Ship.Instance.x - this.x;
            float dy = Ship.Instance.y - this.y;

            // Squared distance against reach squared avoids a square root; e.g. dx 120 and dy 160
            // give 40000, equal to 200 squared, so the ship is still in reach.
            double dist = dx*dx + dy*dy;
            if( dist > reach*reach )
                return;

            // Angle to the ship in degrees plus 90; e.g. a ship straight along +x gives Atan2 of 0
            // and zRotation 90. The particle angle below uses this value, and Draw subtracts the
            // 90 again.
            this.zRotation = (float)(Math.Atan2(dy, dx) * (180.0 / Math.PI)) + 90;

            // Aiming is updated every tick, but firing waits until 800 ms have passed since the
            // last shot.
            if ( GameObjectManager.CurrentTick - firedTick < bulletsEveryXMiliseconds && firedTick != -1)
                return;

            firedTick = GameObjectManager.CurrentTick;

            // The shot angle is zRotation plus a random spread in [-15, 15) degrees.
            Particle particle = new Particle( x, y, 10, 100.0f, zRotation + (float)random.NextDouble() * 30.0f - 15.0f );
            particle.color[0] = 1;
            particle.color[1] = 0;
            particle.color[2] = 0;
            particle.lifeTicks = 2000;
            particle.parent = this;
            BulletManager.Instance.Add( particle );
        }
        
        /// <summary>
        /// The first call loads both models and textures into static fields shared by all turrets;
        /// the null check on the gun model guards the whole load.
        /// </summary>
        public override void Draw()
        {
            if (turretGunModel == null)
            {
                Stream rawTextureIn;

                rawTextureIn = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.gun_top.obj.r5lm");
                turretGunModel = Model.FromRaw(rawTextureIn);
                rawTextureIn.Close();

                rawTextureIn = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.gun_bot.obj.r5lm");
                turretBaseModel = Model.FromRaw(rawTextureIn);
                rawTextureIn.Close();

                rawTextureIn = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.turret_bottom.jpg");
                turretBaseTexture = FastTextureLoader.LoadTextureRGB(rawTextureIn);
                rawTextureIn.Close();

                rawTextureIn = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.turret_top.jpg");
                turretGunTexture = FastTextureLoader.LoadTextureRGB(rawTextureIn);
                rawTextureIn.Close();
            }

            GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_REPLACE);
            GL.EnableClientState(GL.GL_VERTEX_ARRAY);
            GL.EnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
            GL.EnableClientState(GL.GL_NORMAL_ARRAY);

            // The base is drawn unrotated at the turret's position; the gun is then rotated about
            // z by zRotation minus 90, which removes Tick's offset and leaves the raw Atan2 angle.
            GL.PushMatrix();
            GL.Translatef(x, y, 0);
            GL.BindTexture(GL.GL_TEXTURE_2D, turretBaseTexture.TextureID);
            turretBaseModel.Draw();
            GL.BindTexture(GL.GL_TEXTURE_2D, turretGunTexture.TextureID);
            GL.Rotatef(zRotation - 90, 0, 0, 1);
            turretGunModel.Draw();

            GL.PopMatrix();
            GL.DisableClientState(GL.GL_NORMAL_ARRAY);

        }
    }
}
