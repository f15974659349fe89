using System;
using System.Drawing;
using System.Windows.Forms;

namespace ShootOut {
	/// <summary>
	/// The WeaponSelectForm class.
	/// The dialog in which a player chooses a weapon, at the start of the game and at the weapon spawn.
	/// </summary>
	public class WeaponSelectForm : Form {

		// The weapons that a Weapon can be made of, by their full names
		private static readonly string[] weaponNames = { "Test Weapon", "Battle Axe", "Sniper Rifle", "Homing Missile", "Longbow", "Knife", "Medicine", "Weapon Ticket" };

		private GameManager game;
		private Player player;
		private bool endturn;
		private Label messageLabel;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game">The game</param>
		public WeaponSelectForm(GameManager game) {
			this.game = game;
			this.Text = "Choose a weapon";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(320, 40 + weaponNames.Length * 30);
			messageLabel = new Label();
			messageLabel.SetBounds(10, 5, 300, 30);
			this.Controls.Add(messageLabel);
			for (int i = 0; i < weaponNames.Length; i++) {
				Button button = new Button();
				button.Name = weaponNames[i];
				button.Text = weaponNames[i];
				button.SetBounds(10, 35 + i * 30, 300, 26);
				button.Click += new EventHandler(weaponButton_Click);
				this.Controls.Add(button);
			}
		}

		/// <summary>
		/// Sets the player who receives the weapon
		/// </summary>
		/// <param name="player">The player</param>
		public void SetPlayer(Player player) {
			this.player = player;
		}

		/// <summary>
		/// Sets the message shown above the weapons
		/// </summary>
		/// <param name="message">The message</param>
		public void SetMessage(string message) {
			messageLabel.Text = message;
		}

		/// <summary>
		/// Sets whether choosing a weapon ends the turn
		/// </summary>
		/// <param name="endturn">Whether to end the turn</param>
		public void SetEndTurn(bool endturn) {
			this.endturn = endturn;
		}

		/// <summary>
		/// Gives the chosen weapon to the player and closes the dialog
		/// </summary>
		private void weaponButton_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.OK;
			game.ObtainWeapon(player, ((Button)sender).Text, endturn);
		}
	}
}
