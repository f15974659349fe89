using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ShootOut {
	/// <summary>
	/// The MainForm class.
	/// The game screen: shows the map, the players, the turn, HP, weapons and messages, and passes the user's moves, aiming and shots to the game.
	/// </summary>
	public class MainForm : Form {

		// The size of a tile on the screen, in pixels
		private const int TILESIZE = 32;

		private GameManager game;
		private Map map;
		// Pictures shown instead of the players' own, while they stand in reach of an aimed weapon
		private Image playerImage;
		private Image opponentImage;
		// Controls
		private PictureBox mapBox;
		private Panel sidePanel;
		private Label turnLabel;
		private Label hpLabel;
		private ListBox weaponList;
		private CheckBox soundBox;
		private TextBox logBox;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game">The game</param>
		public MainForm(GameManager game) {
			this.game = game;
			this.Text = "ShootOut";
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			mapBox = new PictureBox();
			mapBox.Paint += new PaintEventHandler(mapBox_Paint);
			mapBox.MouseClick += new MouseEventHandler(mapBox_MouseClick);
			sidePanel = new Panel();
			turnLabel = new Label();
			turnLabel.Name = "turn";
			turnLabel.Font = new Font(this.Font, FontStyle.Bold);
			turnLabel.SetBounds(0, 0, 220, 20);
			hpLabel = new Label();
			hpLabel.Name = "hp";
			hpLabel.SetBounds(0, 25, 220, 40);
			weaponList = new ListBox();
			weaponList.Name = "weapons";
			weaponList.SetBounds(0, 70, 220, 150);
			weaponList.MouseClick += new MouseEventHandler(weaponList_MouseClick);
			soundBox = new CheckBox();
			soundBox.Name = "sound";
			soundBox.Text = "Sound";
			soundBox.Checked = true;
			soundBox.SetBounds(0, 225, 220, 24);
			soundBox.CheckedChanged += new EventHandler(soundBox_CheckedChanged);
			sidePanel.Controls.AddRange(new Control[] { turnLabel, hpLabel, weaponList, soundBox });
			logBox = new TextBox();
			logBox.Name = "log";
			logBox.Multiline = true;
			logBox.ReadOnly = true;
			logBox.ScrollBars = ScrollBars.Vertical;
			this.Controls.AddRange(new Control[] { mapBox, sidePanel, logBox });
			this.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
		}

		/// <summary>
		/// Shows the map, sizing the screen to it
		/// </summary>
		/// <param name="map">The map</param>
		public void DisplayMap(Map map) {
			this.map = map;
			mapBox.SetBounds(0, 0, map.GetWidth() * TILESIZE, map.GetHeight() * TILESIZE);
			sidePanel.SetBounds(mapBox.Right + 10, 5, 220, Math.Max(mapBox.Height, 250));
			logBox.SetBounds(5, Math.Max(mapBox.Bottom, sidePanel.Bottom) + 5, sidePanel.Right - 5, 110);
			this.ClientSize = new Size(sidePanel.Right + 5, logBox.Bottom + 5);
			mapBox.Invalidate();
		}

		/// <summary>
		/// Shows both players with their own pictures, and their HP
		/// </summary>
		public void DisplayPlayers() {
			playerImage = null;
			opponentImage = null;
			mapBox.Invalidate();
			this.DisplayHP();
		}

		/// <summary>
		/// Shows both players' HP
		/// </summary>
		public void DisplayHP() {
			hpLabel.Text = game.GetPlayer().GetName() + ": " + game.GetPlayer().GetHP() + " HP\n" + game.GetOpponent().GetName() + ": " + game.GetOpponent().GetHP() + " HP";
		}

		/// <summary>
		/// Shows the name of the player at this screen
		/// </summary>
		/// <param name="name">The name</param>
		public void SetPlayerName(string name) {
			this.Text = "ShootOut - " + name;
		}

		/// <summary>
		/// Shows the weapons of the player at turn
		/// </summary>
		/// <param name="weapons">The weapon names</param>
		public void DisplayWeapons(List<string> weapons) {
			weaponList.Items.Clear();
			foreach (string weapon in weapons) {
				weaponList.Items.Add(weapon);
			}
		}

		/// <summary>
		/// Shows whose turn it is and the turn count
		/// </summary>
		/// <param name="name">The name of the player at turn</param>
		/// <param name="color">The colour to show it in</param>
		public void ChangePlayerAtTurn(string name, Color color) {
			turnLabel.Text = "Turn " + game.GetTurnCount() + ": " + name;
			turnLabel.ForeColor = color;
		}

		/// <summary>
		/// Adds a message to the message log
		/// </summary>
		/// <param name="message">The message</param>
		public void Message(string message) {
			logBox.AppendText(message + Environment.NewLine);
		}

		/// <summary>
		/// Shows the aiming cursor over the map
		/// </summary>
		public void AimArrow() {
			mapBox.Cursor = Cursors.Cross;
		}

		/// <summary>
		/// Restores the normal cursor over the map
		/// </summary>
		public void RestoreArrow() {
			mapBox.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Changes the picture shown for player 1
		/// </summary>
		/// <param name="image">The picture</param>
		public void ChangePlayerImage(Image image) {
			playerImage = image;
			mapBox.Invalidate();
		}

		/// <summary>
		/// Changes the picture shown for player 2
		/// </summary>
		/// <param name="image">The picture</param>
		public void ChangeOpponentImage(Image image) {
			opponentImage = image;
			mapBox.Invalidate();
		}

		/// <summary>
		/// Tells the user that the connection was lost
		/// </summary>
		public void Connection_ConnectionError() {
			MessageBox.Show("The connection to the other player was lost.");
		}

		/// <summary>
		/// Checks whether the player at turn is played at this screen
		/// </summary>
		/// <returns>Whether the user may act</returns>
		private bool IsAtTurnHere() {
			Player activeplayer;
			if (game.GetPlayerAtTurn() == 1) {
				activeplayer = game.GetPlayer();
			} else {
				activeplayer = game.GetOpponent();
			}
			return activeplayer != null && activeplayer.GetControlled();
		}

		/// <summary>
		/// Stops aiming here and at the other side
		/// </summary>
		private void CancelAim() {
			if (game.GetAiming()) {
				game.GetConnection().Send("/stopaim");
				game.StopAiming();
			}
		}

		#region Events

		/// <summary>
		/// Moves the player at turn with the arrow keys, and cancels aiming with Escape
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData) {
			GameManager.PlayerAction action;
			switch (keyData) {
				case Keys.Up:
					action = GameManager.PlayerAction.move_up;
					break;
				case Keys.Down:
					action = GameManager.PlayerAction.move_down;
					break;
				case Keys.Left:
					action = GameManager.PlayerAction.move_left;
					break;
				case Keys.Right:
					action = GameManager.PlayerAction.move_right;
					break;
				case Keys.Escape:
					if (this.IsAtTurnHere()) {
						this.CancelAim();
					}
					return true;
				default:
					return base.ProcessCmdKey(ref msg, keyData);
			}
			if (this.IsAtTurnHere()) {
				// PerformAction stops aiming here; the other side is told first
				if (game.GetAiming()) {
					game.GetConnection().Send("/stopaim");
				}
				game.PerformAction(action);
			}
			return true;
		}

		/// <summary>
		/// Starts aiming with the weapon clicked in the list
		/// </summary>
		private void weaponList_MouseClick(object sender, MouseEventArgs e) {
			int index = weaponList.IndexFromPoint(e.Location);
			if (index < 0 || !this.IsAtTurnHere()) {
				return;
			}
			this.CancelAim();
			Player activeplayer;
			if (game.GetPlayerAtTurn() == 1) {
				activeplayer = game.GetPlayer();
			} else {
				activeplayer = game.GetOpponent();
			}
			game.GetConnection().Send("/startaim " + index);
			game.StartAiming(activeplayer.GetWeapons()[index]);
			this.DisplayMap(map);
		}

		/// <summary>
		/// Fires at the clicked tile while aiming; a right click cancels aiming
		/// </summary>
		private void mapBox_MouseClick(object sender, MouseEventArgs e) {
			if (!game.GetAiming() || !this.IsAtTurnHere()) {
				return;
			}
			if (e.Button == MouseButtons.Right) {
				this.CancelAim();
			} else {
				game.ShootAt(e.X / TILESIZE, e.Y / TILESIZE);
			}
		}

		/// <summary>
		/// Draws the tiles and the players on them
		/// </summary>
		private void mapBox_Paint(object sender, PaintEventArgs e) {
			if (map == null) {
				return;
			}
			for (int y = 0; y < map.GetHeight(); y++) {
				for (int x = 0; x < map.GetWidth(); x++) {
					Image gfx = map.GetTile(x, y).GetGFX();
					if (gfx != null) {
						e.Graphics.DrawImage(gfx, x * TILESIZE, y * TILESIZE, TILESIZE, TILESIZE);
					}
				}
			}
			this.DrawPlayer(e.Graphics, game.GetPlayer(), playerImage);
			this.DrawPlayer(e.Graphics, game.GetOpponent(), opponentImage);
		}

		/// <summary>
		/// Draws a player on its tile
		/// </summary>
		/// <param name="g">Where to draw</param>
		/// <param name="player">The player</param>
		/// <param name="image">The picture to show, or null for the player's own</param>
		private void DrawPlayer(Graphics g, Player player, Image image) {
			if (image == null) {
				image = player.GetImage();
			}
			if (image != null) {
				g.DrawImage(image, player.GetX() * TILESIZE, player.GetY() * TILESIZE, TILESIZE, TILESIZE);
			}
		}

		/// <summary>
		/// Turns sound and music on or off
		/// </summary>
		private void soundBox_CheckedChanged(object sender, EventArgs e) {
			if (soundBox.Checked) {
				game.ToggleAudio(true);
			} else {
				game.ToggleAudio(false);
				game.StopMusic();
			}
		}

		/// <summary>
		/// Ends the program with the game screen; the hidden connect screen would keep it running
		/// </summary>
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
			Application.Exit();
		}

		#endregion
	}
}
