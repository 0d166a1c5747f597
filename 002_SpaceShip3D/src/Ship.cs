/*
 * Runs the player's ship as a lazily created singleton, which loads its texture and model from
 * embedded resources and registers itself with GameObjectManager. Tick turns, moves and speeds up
 * the ship. Leaving the 640 by 640 area or running out of health starts a countdown with an
 * explosion, then a respawn at the centre. Draw and Fire do nothing during that countdown.
 * DrawOverlays draws health and energy bars by rewriting one shared vertex array.
 */
using System;
using RedFiveLabs.Mobile.OpenGL;
using System.Reflection;
using RedFiveLabs.Mobile.OpenGL.Content;
using System.Windows.Forms;

namespace SpaceShip3D
{
    public class Ship : GameObject
    {
	private const float degreesPerSecond = 180;
	private const int maxVelocity = 125;
	/// <summary>
	/// A 16 by 5 strip; DrawOverlays overwrites the right-edge x values at indices 2 and 6, so each
	/// bar's width equals the stat it shows.
	/// </summary>
	private static float[] bar = new float[] { 0, 0, 16, 0, 0, 5, 16, 5 };
	Texture shipTexture;
	Model shipModel;
	float[] texCoords = new float[] { 0, 1, 0, 0, 1, 1, 1, 0 };
	public float rotateDx;
	public float accelerateDx;
	public float acceleration = 100;
	public float velocity;
	private static Ship instance;
	private Ship()
	{
	    collision = true;
	    radius = 20;
	    var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.ship.jpg");
	    shipTexture = FastTextureLoader.LoadTextureRGB(s);
	    s.Close();
	    s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.ship.obj.r5lm");
	    shipModel = Model.FromRaw(s);
	    s.Close();
	    GameObjectManager.AddObject(this);
	}

	public static Ship Instance
	{
	    get
	    {
		if (instance == null)
		{
		    instance = new Ship();
		}
		return instance;
	    }
	}

	int destroyTicks;
	public override void Tick()
	{
	    // While the countdown runs, the ship is inert; once it reaches zero the ship respawns at
	    // (320, 320) with full stats.
	    if (destroyTicks > 0)
	    {
		destroyTicks -= GameObjectManager.TimeDiff;
		if (destroyTicks <= 0)
		{
		    x = 320;
		    y = 320;
		    zRotation = 0;
		    velocity = 0;
		    health = 100;
		    energy = 100;
		}
		return;
	    }
	    zRotation += rotateDx * degreesPerSecond * GameObjectManager.TimeFraction;
	    // A single wrap step keeps the angle in range only while each tick turns less than 360
	    // degrees.
	    if (zRotation > 360)
		zRotation -= 360;
	    if (zRotation < 0)
		zRotation += 360;
	    // At zRotation 0, sin is 0 and cos is 1, so the ship moves toward smaller y.
	    x -= (float)Math.Sin(-zRotation * Math.PI / 180) * velocity * GameObjectManager.TimeFraction;
	    y -= (float)Math.Cos(-zRotation * Math.PI / 180) * velocity * GameObjectManager.TimeFraction;

	    if (accelerateDx != 0)
	    {
		velocity += acceleration * GameObjectManager.TimeFraction * accelerateDx;
	    }
	    else
	    {
		// Without thrust, speed decays by 2% per tick.
		this.velocity *= 0.98f;
	    }
	    // Only the upper bound is clamped, so reverse thrust can drive velocity negative.
	    if (velocity > maxVelocity)
		velocity = maxVelocity;

	    // See if the player has stepped over the bounds of the map.
	    if (x < 0 || y < 0 || x > 640 || y > 640 || health <= 0)
	    {
		// Tick returns early during the countdown, so this adds only one explosion per
		// destruction.
		destroyTicks = 3500;
		BulletManager.Instance.Add(new Explosion(x, y, 100, 2500));
	    }
	}

	public override void Draw()
	{
	    if (destroyTicks > 0)
		return;
	    GL.PushMatrix();
	    GL.Translatef(x, y, -200);
	    GL.Rotatef(zRotation, 0, 0, 1);
	    GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_REPLACE);
	    GL.BindTexture(GL.GL_TEXTURE_2D, shipTexture.TextureID);
	    GL.EnableClientState(GL.GL_VERTEX_ARRAY);
	    GL.EnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
	    GL.EnableClientState(GL.GL_NORMAL_ARRAY);
	    shipModel.Draw();
	    GL.PopMatrix();
	    GL.DisableClientState(GL.GL_NORMAL_ARRAY);
	}

	public void Fire()
	{
	    // Firing needs at least 5 energy but spends only 1.
	    if (energy - 5 < 0 || destroyTicks > 0)
		return;
	    Particle bullet = new Particle(x, y, 5, velocity + 100, zRotation);
	    bullet.color[0] = 1;
	    bullet.color[1] = 1;
	    bullet.color[2] = 0;
	    bullet.parent = this;
	    BulletManager.Instance.Add(bullet);
	    energy--;
	}

	public void DrawOverlays(int width, int height)
	{
	    GL.Disable(GL.GL_TEXTURE_2D);
	    GL.VertexPointer(2, GL.GL_FLOAT, 0, bar);

	    GL.LoadIdentity();
	    GL.Translatef(10, height - 10, 0);
	    GL.Color4f(1, 0, 0, 1);
	    // Health is clamped at zero so the bar never gets a negative width.
	    bar[2] = Math.Max(0, health);
	    bar[6] = Math.Max(0, health);
	    GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);

	    GL.LoadIdentity();
	    GL.Translatef(10, height - 20, 0);
	    GL.Color4f(0, 0, 1, 1);
	    bar[2] = energy;
	    bar[6] = energy;
	    GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
	}
    }
}
