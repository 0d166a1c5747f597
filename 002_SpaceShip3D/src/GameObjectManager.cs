/*
 * Holds the global list of game objects and drives their Tick and Draw calls each frame. Additions
 * and removals are buffered so Tick methods can request them without altering Objects while it is
 * being iterated.
 */
using System.Collections.Generic;
using System.Collections;
namespace SpaceShip3D
{
    public class GameObjectManager
    {
        public static ArrayList Objects = new ArrayList();
        private static ArrayList removeList = new ArrayList();
        private static ArrayList addList = new ArrayList();
        public static int CurrentTick;
        public static int TimeDiff;
        public static float TimeFraction;

        public static void RemoveObject(GameObject obj)
        {
            removeList.Add(obj);
        }
        public static void AddObject(GameObject obj)
        {
            addList.Add(obj);
        }
        /// <summary>
        /// Pending removals are applied before pending additions, so an object added and removed
        /// within one frame still ends up added. Changes requested during this call's ticks take
        /// effect on the next call.
        /// </summary>
        public static void TickAll()
        {
            for(int i = 0;i < removeList.Count;i++)
            {
                Objects.Remove(removeList[i]);
            }
            removeList.Clear();
            for(int i = 0;i < addList.Count;i++)
            {
                Objects.Add(addList[i]);
            }
            addList.Clear();
            for(int i = 0;i < Objects.Count;i++)
            {
                ((GameObject)Objects[i]).Tick();
            }
        }
        /// <summary>
        /// Objects are drawn in list order, so later entries are drawn over earlier ones.
        /// </summary>
        public static void DrawAll()
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                ((GameObject)Objects[i]).Draw();
            }
        }
    }
}
