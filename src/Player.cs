using System.Collections.Generic;
using System.Drawing;

namespace ShootOut {
	public class Player {
		
		private int hp;
		private List<Weapon> weapons;
		private int x;
		private int y;
		private string name;
		private bool controlled;
		private Image gfx;
		private Image glowgfx;
		private GameManager game;
		
		public Player(string name, int hp, int x, int y, GameManager game) {
			// If either picture file is missing, the player is still built and any picture not
			// loaded stays null.
			try {
				gfx = Image.FromFile("gfx/box.png");
				glowgfx = Image.FromFile("gfx/boxglow.png");
			} catch (System.IO.FileNotFoundException) {
			}
			this.name = name;
			// The constructor does not cap hp at 100; only GainHP does.
			this.hp = hp;
			this.x = x;
			this.y = y;
			this.game = game;
			weapons = new List<Weapon>();
		}
		/* name is the name of the player,
		 * hp is the amount of hit points available,
		 * x is the horizontal position,
		 * y is the vertical position,
		 * and game is the active game.
		 */
		public void SetPosition(int x, int y) {
			this.x = x;
			this.y = y;
		}
		/* x is the horizontal position,
		 * y is the vertical position.
		 */
		public int GetX() {
			return x;
		}
		public int GetY() {
			return y;
		}
		public string GetName() {
			return name;
		}
		public List<string> GetWeaponNames() {
			List<string> weaponnames = new List<string>();
			for (int i = 0; i < weapons.Count; i++) {
				// Opponents get one "???" per weapon, so they see how many weapons there are but
				// not the names.
				if (controlled) {
					weaponnames.Add(weapons[i].GetName());
				} else {
					weaponnames.Add("???");
				}
			}
			return weaponnames;
		}
		public void AddWeapon(Weapon weapon) {
			weapons.Add(weapon);
		}
		/* weapon is the weapon object to be added to the player.
		 */
		public void AddWeapon(string weapon) {
			AddWeapon(new Weapon(weapon));
		}
		public void RemoveWeapon(Weapon weapon) {
			weapons.Remove(weapon);
		}
		/* weapon is the weapon object to be removed from the player.
		 * Will not remove anything if weapon does not exist in array.
		 */
		public void SetControlled(bool controlled) {
			this.controlled = controlled;
		}
		/* controlled is whether the player is controlled by the user or not.
		 */
		public bool GetControlled() {
			return controlled;
		}
		public int GetHP() {
			return hp;
		}
		public void LoseHP(int amount) {
			hp -= amount;
			if (hp < 0) {
				hp = 0;
			}
		}
		/* Amount is the amount of HP to lose.
		 * If this results in a negative amount of current HP,
		 * the new HP will be 0.
		 */
		public void GainHP(int amount) {
			// Example: 95 plus 20 gives 115, stored as 100.
			hp += amount;
			if (hp > 100) {
				hp = 100;
			}
		}
		/* Amount is the amount of HP to gain.
		 * If this results in more than the HP max (100),
		 * the new HP will be the HP max (100).
		 */
		public List<Weapon> GetWeapons() {
			// This is the list itself, so callers can change it and read weapon names whatever
			// controlled is.
			return weapons;
		}
		/* weapons is a list of owned weapons.
		 */
		public Image GetImage() {
			return gfx;
		}
		public Image GetGlowImage() {
			return glowgfx;
		}
		public void SetImage(Image gfx) {
			this.gfx = gfx;
		}
		public void SetGlowImage(Image gfx) {
			this.glowgfx = gfx;
		}
		public void SetName(string name) {
			this.name = name;
		}
		public bool Move(int relativeX, int relativeY) {
			// Offsets are relative: from (3,4), Move(1,0) checks tile (4,4). Only solid tiles stop
			// the move; blocking ones do not.
			Tile tile = game.GetMap().GetTile(x + relativeX, y + relativeY);
			if (tile.GetSolid()) {
				return false;
			} else {
				SetPosition(x + relativeX, y + relativeY);
				return true;
			}
		}
	}
}
