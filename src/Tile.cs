/*
 * Describes one map square: whether it is solid or blocking, its picture and an event string. Glow
 * shows an aim picture, and RestoreImage brings back the picture that Glow saved.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ShootOut {
	public class Tile {
		private bool solid;
		private bool blocking;
		private GameManager game;
		private Image gfx = Image.FromFile("gfx/box.png");
		private Image truegfx = Image.FromFile("gfx/box.png");
		private string tileEvent = "";
		// The aim picture, loaded at the first Glow and kept for the next ones
		private Image aimgfx;
		
		public Tile(bool solid, bool blocking, Image gfx, string tileevent, GameManager game) {
			this.solid = solid;
			this.blocking = blocking;
			this.gfx = gfx;
			this.tileEvent = tileevent;
			this.game = game;
		}
		/// <summary>
		/// Leaves solid and blocking false, the event empty and the picture as the box.
		/// </summary>
		public Tile(GameManager game) {
			this.game = game;
		}
		public bool GetSolid() {
			return solid;
		}
		public bool GetBlocking() {
			return blocking;
		}
		public Image GetGFX() {
			return gfx;
		}
		public string GetTileEvent() {
			return tileEvent;
		}
		public void Glow() {
			// Saves the shown picture so RestoreImage can put it back.
			truegfx = gfx;
			if (aimgfx == null) {
				aimgfx = Image.FromFile("gfx/aimtile.png");
			}
			gfx = aimgfx;
		}
		public void RestoreImage() {
			gfx = truegfx;
		}
		public void SetGFX(string gfxfile) {
			gfx = Image.FromFile(gfxfile);
		}
	}
}
