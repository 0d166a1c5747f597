/*
 * Holds one shared list of bullet game objects and ticks and draws each of them, with Add and
 * Remove only queuing changes that the next Tick applies before updating, so calls made during a
 * bullet's Tick never alter the list mid-loop.
 */
using System.Collections;

namespace SpaceShip3D
{
	public class BulletManager
	{
		static BulletManager instance;
		ArrayList bullets = new ArrayList();
		ArrayList addList = new ArrayList();
		ArrayList removeList = new ArrayList();
		private BulletManager()
		{
		}
		public static BulletManager Instance{
			get{
				if(instance == null){
					instance = new BulletManager();
				}
				return instance;
			}
		}
		public void Tick(){
			for(int i=0;i<addList.Count;i++){
				bullets.Add(addList[i]);
			}
			addList.Clear();
			for(int i=0;i<removeList.Count;i++){
				// ArrayList.Remove drops only the first matching entry, and does nothing for an
				// object not in the list.
				bullets.Remove(removeList[i]);
			}
			removeList.Clear();
			for(int i=0;i<bullets.Count;i++){
				((GameObject)bullets[i]).Tick();
			}
		}
		public void Add(GameObject gameObject){
			addList.Add(gameObject);
		}
		public void Remove(GameObject gameObject){
			removeList.Add(gameObject);
		}
		public void Draw(){
			// No queued changes are applied here, so objects added since the last Tick aren't
			// drawn yet.
			for(int i=0;i<bullets.Count;i++){
				((GameObject)bullets[i]).Draw();
			}
		}
	}
}
