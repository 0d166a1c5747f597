/*
 * Shared state for everything the game ticks and draws: position, rotation on three axes, health,
 * energy, collision radius and parent, plus abstract per-frame Tick and Draw.
 */
namespace SpaceShip3D
{
    public abstract class GameObject
    {
        public bool collision;
        public int health = 100;
        public int energy = 100;
        public GameObject parent;
        public int radius;
        public float xRotation;
        public float yRotation;
        public float zRotation;
        public float x;
        public float y;
        public float z;

        public GameObject()
        {
        }

        public abstract void Draw();
        public abstract void Tick();
    }
}
