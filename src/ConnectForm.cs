using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace ShootOut {
	/// <summary>
	/// The ConnectForm class.
	/// The first screen: the player's name, avatar and map, and a local, hosted or joined game.
	/// </summary>
	public class ConnectForm : Form {

		private GameManager game;
		private TextBox nameBox;
		private ComboBox avatarBox;
		private ComboBox mapBox;
		private TextBox hostBox;
		private Button localButton;
		private Button hostButton;
		private Button joinButton;
		private Label statusLabel;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game">The game</param>
		public ConnectForm(GameManager game) {
			this.game = game;
			this.Text = "ShootOut";
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.ClientSize = new Size(330, 200);
			nameBox = new TextBox();
			nameBox.Text = Environment.UserName;
			avatarBox = new ComboBox();
			avatarBox.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (string file in Directory.GetFiles(".", "*.png")) {
				if (!file.EndsWith("glow.png")) {
					avatarBox.Items.Add(Path.GetFileName(file));
				}
			}
			mapBox = new ComboBox();
			mapBox.DropDownStyle = ComboBoxStyle.DropDownList;
			if (Directory.Exists("maps")) {
				foreach (string file in Directory.GetFiles("maps", "*.sol")) {
					mapBox.Items.Add(Path.GetFileNameWithoutExtension(file));
				}
			}
			hostBox = new TextBox();
			hostBox.Text = "localhost";
			string[] captions = { "Name", "Avatar", "Map", "Host address" };
			Control[] fields = { nameBox, avatarBox, mapBox, hostBox };
			for (int i = 0; i < fields.Length; i++) {
				Label label = new Label();
				label.Text = captions[i];
				fields[i].Name = captions[i];
				label.SetBounds(10, 13 + i * 30, 90, 20);
				fields[i].SetBounds(100, 10 + i * 30, 220, 24);
				this.Controls.Add(label);
				this.Controls.Add(fields[i]);
			}
			if (avatarBox.Items.Count > 0) {
				avatarBox.SelectedIndex = 0;
			}
			if (mapBox.Items.Count > 0) {
				mapBox.SelectedIndex = 0;
			}
			localButton = this.AddButton("Local game", 10, new EventHandler(localButton_Click));
			hostButton = this.AddButton("Host game", 115, new EventHandler(hostButton_Click));
			joinButton = this.AddButton("Join game", 220, new EventHandler(joinButton_Click));
			statusLabel = new Label();
			statusLabel.Name = "Status";
			statusLabel.SetBounds(10, 165, 310, 30);
			this.Controls.Add(statusLabel);
			game.GetConnection().NewConnection += new Connection.NewConnectionHandler(Connection_NewConnection);
		}

		/// <summary>
		/// Adds a start button
		/// </summary>
		/// <param name="text">The caption</param>
		/// <param name="x">The x</param>
		/// <param name="handler">What a click does</param>
		/// <returns>The button</returns>
		private Button AddButton(string text, int x, EventHandler handler) {
			Button button = new Button();
			button.Text = text;
			button.SetBounds(x, 130, 100, 28);
			button.Click += handler;
			this.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Passes the name the player at this screen plays under
		/// </summary>
		/// <returns>The name</returns>
		public string GetPlayerName() {
			return nameBox.Text;
		}

		/// <summary>
		/// Passes the path of the player's avatar picture
		/// </summary>
		/// <returns>The path, inside the working directory</returns>
		public string GetAvatar() {
			return (string)avatarBox.SelectedItem;
		}

		/// <summary>
		/// Passes the chosen map
		/// </summary>
		/// <returns>The map name, no extension</returns>
		private string GetMapName() {
			return (string)mapBox.SelectedItem;
		}

		/// <summary>
		/// Enables or disables the start buttons
		/// </summary>
		/// <param name="enable">Whether to enable them</param>
		private void EnableButtons(bool enable) {
			localButton.Enabled = enable;
			hostButton.Enabled = enable;
			joinButton.Enabled = enable;
		}

		/// <summary>
		/// Starts a game at this screen
		/// </summary>
		private void localButton_Click(object sender, EventArgs e) {
			game.StartGame(this.GetMapName());
		}

		/// <summary>
		/// Hosts a game and waits for a player to join
		/// </summary>
		private void hostButton_Click(object sender, EventArgs e) {
			game.GetConnection().Listen();
			this.EnableButtons(false);
			statusLabel.Text = "Waiting for a player on port " + Connection.PORT + "...";
		}

		/// <summary>
		/// Joins the game hosted at the host address
		/// </summary>
		private void joinButton_Click(object sender, EventArgs e) {
			if (game.GetConnection().Connect(hostBox.Text)) {
				this.EnableButtons(false);
				statusLabel.Text = "Connected, waiting for the host to start...";
			} else {
				statusLabel.Text = "Could not connect to " + hostBox.Text + ": no game is hosted there.";
			}
		}

		/// <summary>
		/// Starts the hosted game when a player has joined
		/// </summary>
		private void Connection_NewConnection() {
			game.StartGame(this.GetMapName(), true);
			game.GetConnection().Send("/map " + this.GetMapName());
		}
	}
}
