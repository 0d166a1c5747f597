/*
 * Drives the game's objects frame by frame with no window loop, checking ship, turret, bullet and
 * menu rules. The constructor runs before each test and uses reflection to clear the shared static
 * object lists and drop the BulletManager and Ship singletons, so every test starts from one fresh
 * ship at (320, 320). Step plays the part of one frame: it sets the shared timing fields, ticks
 * every object, then ticks the bullets. Key and Fire call GameForm's private input handlers
 * directly, as a key press would.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RedFiveLabs.Mobile.OpenGL.GUI;
using SpaceShip3D;
using Xunit;

/// <summary>
/// The game's objects with no GL context: GL calls do nothing, so the rules run as in the frame loop.
/// </summary>
public class SpaceShip3DTests : IDisposable
{
    /// <summary>
    /// Covers private instance and static members, so one helper reads static fields such as
    /// addList and instance fields such as guiOpen.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    readonly GameForm form = new GameForm();
    readonly Ship ship;

    public SpaceShip3DTests()
    {
        // Pending add and remove lists are cleared too, or objects queued by an earlier test would
        // appear on this test's first tick.
        GameObjectManager.Objects.Clear();
        ((ArrayList)Field(typeof(GameObjectManager), "addList").GetValue(null)).Clear();
        ((ArrayList)Field(typeof(GameObjectManager), "removeList").GetValue(null)).Clear();
        // Nulling the singletons makes Instance build new ones; Ship's must be cleared before
        // Ship.Instance is read below.
        Field(typeof(BulletManager), "instance").SetValue(null, null);
        Field(typeof(Ship), "instance").SetValue(null, null);
        GameObjectManager.CurrentTick = Environment.TickCount;
        ship = Ship.Instance;
        // (320, 320) is also where a destroyed ship respawns, which the respawn test relies on.
        ship.x = 320;
        ship.y = 320;
    }

    public void Dispose()
    {
        form.Dispose();
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a renamed field fails with a
    /// NullReferenceException at the caller.
    /// </summary>
    static FieldInfo Field(Type type, string name)
    {
        return type.GetField(name, Private);
    }

    static ArrayList Bullets()
    {
        // Returns the live list, so counts reflect adds and removes made by the latest Tick.
        return (ArrayList)Field(typeof(BulletManager), "bullets").GetValue(BulletManager.Instance);
    }

    /// <summary>
    /// One frame of GameForm.Run's loop, ms milliseconds long.
    /// </summary>
    static void Step(int ms)
    {
        // TimeFraction is in seconds, so Step(500) gives 0.5. CurrentTick advances by the same
        // amount, so tick-based timers such as the turret's see the time pass.
        GameObjectManager.TimeDiff = ms;
        GameObjectManager.TimeFraction = ms / 1000.0f;
        GameObjectManager.CurrentTick += ms;
        GameObjectManager.TickAll();
        BulletManager.Instance.Tick();
    }

    void Key(string handler, Keys key)
    {
        typeof(GameForm).GetMethod(handler, Private).Invoke(form, new object[] { new KeyEventArgs(key) });
    }

    void Fire()
    {
        // A '*' key press is the fire command.
        typeof(GameForm).GetMethod("OnKeyPress", Private).Invoke(form, new object[] { new KeyPressEventArgs('*') });
    }

    bool GuiOpen
    {
        get { return (bool)Field(typeof(GameForm), "guiOpen").GetValue(form); }
    }

    [Fact]
    public void ShipTurnsMovesAndAccelerates()
    {
        // A 500 ms turn reaching 90 degrees implies 180 degrees per second.
        ship.rotateDx = 1;
        Step(500);
        Assert.Equal(90, ship.zRotation, 3);

        ship.rotateDx = 0;
        ship.velocity = 100;
        ship.accelerateDx = 1;
        // At rotation 90 the ship moves along +x: 100 × 0.1 s = 10, so x goes from 320 to 330 with
        // y unchanged. Thrust adds 100 × 0.1 = 10 to the velocity.
        Step(100);
        Assert.Equal(330, ship.x, 3);
        Assert.Equal(320, ship.y, 3);
        Assert.Equal(110, ship.velocity, 3);

        ship.rotateDx = -1;
        // 90 − 180 × 0.6 = −18, which wraps to 342. Thrust would take the velocity from 110 to 170
        // here, but the next check shows it held at 125.
        Step(600);
        Assert.Equal(342, ship.zRotation, 3);

        ship.rotateDx = 0;
        Step(200);
        Assert.Equal(125, ship.velocity);

        ship.accelerateDx = 0;
        // With no thrust, one 10 ms frame scales the velocity by 0.98.
        Step(10);
        Assert.Equal(125 * 0.98f, ship.velocity, 3);
    }

    [Fact]
    public void ShipLeavingTheMapOrWithNoHealthIsDestroyedAndRespawns()
    {
        // Runs once for leaving the map past x = 640 and once for zero health. Velocity and energy
        // are then set off their spawn values, so the reset is visible.
        foreach (Action kill in new Action[] { () => ship.x = 641, () => ship.health = 0 })
        {
            // Explosions time themselves from the real tick count.
            GameObjectManager.CurrentTick = Environment.TickCount;
            kill();
            ship.velocity = 50;
            ship.energy = 40;
            Step(10);
            // Position right after death; it must stay frozen until respawn.
            float x = ship.x;
            Step(10);
            // The explosion shows up one frame after the death, because adds wait for the next
            // tick.
            Assert.Single(Bullets().OfType<Explosion>());
            // Through 3500 ms of frames the ship has not moved; 10 ms later the explosion is gone
            // and the ship is back at spawn with full health and energy.
            Step(3480);
            Assert.Equal(x, ship.x);
            Step(10);
            Assert.Empty(Bullets());
            Assert.Equal(new float[] { 320, 320, 0, 0 }, new[] { ship.x, ship.y, ship.zRotation, ship.velocity });
            Assert.Equal(new[] { 100, 100 }, new[] { ship.health, ship.energy });
        }
    }

    [Fact]
    public void StarFiresABulletForOneEnergyWhileTheShipCan()
    {
        Fire();
        Step(10);
        Particle bullet = Assert.IsType<Particle>(Assert.Single(Bullets()));
        Assert.Same(ship, bullet.parent);
        Assert.Equal(99, ship.energy);

        ship.energy = 5;
        // Two presses within one frame fire a single shot and cost one energy: energy goes from 5
        // to 4 and the list grows from 1 to 2.
        Fire();
        Fire();
        Step(10);
        Assert.Equal(2, Bullets().Count);
        Assert.Equal(4, ship.energy);

        ship.energy = 100;
        // A dead ship cannot fire, even with energy to spare.
        ship.health = 0;
        Step(10);
        Fire();
        Step(10);
        Assert.Equal(2, Bullets().OfType<Particle>().Count());
    }

    [Fact]
    public void TurretInReachAimsAndFiresEvery800Ms()
    {
        // Turns off the ship's collision, so turret shots can't hit it and change the counts.
        ship.collision = false;
        Turret near = new Turret(420, 320);
        Turret far = new Turret(520, 321);
        Step(10);
        // The near turret, 100 units east of the ship, turns to 270 (facing −x). The far one,
        // about 200 away, stays at 0 and does not fire.
        Assert.Equal(270, near.zRotation, 3);
        Assert.Equal(0, far.zRotation);
        Particle shot = Assert.IsType<Particle>(Assert.Single(Bullets()));
        Assert.Same(near, shot.parent);
        Step(100);
        // 100 + 699 = 799 ms after the first shot there is still one bullet; at 800 ms a second
        // appears.
        Step(699);
        Assert.Single(Bullets());
        Step(1);
        Assert.Equal(2, Bullets().Count);

        near.health = 0;
        Step(10);
        Step(10);
        // Removal and the explosion both take effect only after the frame that sees zero health.
        Assert.DoesNotContain(near, GameObjectManager.Objects.Cast<GameObject>());
        Assert.Single(Bullets().OfType<Explosion>());
    }

    [Fact]
    public void BulletHitsWithinRadiusButNotItsParentOrObjectsWithoutCollision()
    {
        Turret turret = new Turret(600, 600);
        Turret other = new Turret(40, 600);
        other.collision = false;
        // Sits 10 units from its own parent, so it must not hit it.
        Particle own = new Particle(600, 610, 5, 0, 0) { parent = turret };
        Particle through = new Particle(40, 600, 5, 0, 0);
        // Sits 20 units from the turret with no parent; the hit costs 5 health, and the bullet and
        // the short-lived old bullet leave the list.
        Particle hit = new Particle(600, 620, 5, 0, 0);
        Particle old = new Particle(300, 600, 5, 0, 0) { lifeTicks = 5 };
        foreach (Particle p in new[] { own, through, hit, old })
            BulletManager.Instance.Add(p);
        Step(10);
        Step(10);
        Assert.Equal(95, turret.health);
        Assert.Equal(100, other.health);
        Assert.Equal(new GameObject[] { own, through }, Bullets().OfType<Particle>());
        Assert.Single(Bullets().OfType<Explosion>());
    }

    [Fact]
    public void AddsAndRemovesWaitForTheNextTick()
    {
        Turret turret = new Turret(600, 600);
        Assert.DoesNotContain(turret, GameObjectManager.Objects.Cast<GameObject>());
        // A removal requested before the pending add is applied does not cancel it: the turret is
        // still added on this tick.
        GameObjectManager.RemoveObject(turret);
        GameObjectManager.TickAll();
        Assert.Contains(turret, GameObjectManager.Objects.Cast<GameObject>());
        GameObjectManager.RemoveObject(turret);
        Assert.Contains(turret, GameObjectManager.Objects.Cast<GameObject>());
        GameObjectManager.TickAll();
        Assert.DoesNotContain(turret, GameObjectManager.Objects.Cast<GameObject>());

        Particle bullet = new Particle(300, 600, 5, 0, 0);
        BulletManager.Instance.Add(bullet);
        // Adding and removing before a tick leaves the bullet list empty.
        BulletManager.Instance.Remove(bullet);
        BulletManager.Instance.Tick();
        Assert.Empty(Bullets());
    }

    [Fact]
    public void KeysSteerTheShipAndTheMenuTakesThemWhileOpen()
    {
        foreach (Keys key in new[] { Keys.Right, Keys.G, Keys.Left, Keys.D })
        {
            Key("OnKeyDown", key);
            // Right or G turns with rotateDx −1, Left or D with +1, and each key's release resets
            // it to 0.
            Assert.Equal(key == Keys.Right || key == Keys.G ? -1 : 1, ship.rotateDx);
            Key("OnKeyUp", key);
            Assert.Equal(0, ship.rotateDx);
        }
        foreach (Keys key in new[] { Keys.Up, Keys.R, Keys.Down, Keys.C })
        {
            Key("OnKeyDown", key);
            Assert.Equal(key == Keys.Up || key == Keys.R ? 1 : -1, ship.accelerateDx);
            Key("OnKeyUp", key);
            Assert.Equal(0, ship.accelerateDx);
        }

        // The menu must exist and the game must be running before F1 can open it.
        typeof(GameForm).GetMethod("SetupGUI", Private).Invoke(form, null);
        Field(typeof(GameForm), "running").SetValue(form, true);
        Key("OnKeyDown", Keys.F1);
        Assert.True(GuiOpen);
        // While the menu is open, steering and fire input reach neither the ship nor the bullet
        // list.
        Key("OnKeyDown", Keys.Left);
        Fire();
        Step(10);
        Assert.Equal(0, ship.rotateDx);
        Assert.Empty(Bullets());
        Key("OnKeyDown", Keys.F2);
        Assert.False(GuiOpen);

        Key("OnKeyDown", Keys.F1);
        Key("OnKeyDown", Keys.Enter);
        // Enter's choice takes effect only after a GUI tick. The first item closes the menu and
        // leaves the game running; moving down one item and choosing it sets running to false.
        GUI.Instance.Tick();
        Assert.False(GuiOpen);
        Assert.True((bool)Field(typeof(GameForm), "running").GetValue(form));

        Key("OnKeyDown", Keys.F1);
        Key("OnKeyDown", Keys.Down);
        Key("OnKeyDown", Keys.Enter);
        GUI.Instance.Tick();
        Assert.False(GuiOpen);
        Assert.False((bool)Field(typeof(GameForm), "running").GetValue(form));
    }
}
