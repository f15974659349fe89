using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Media;

namespace ShootOut {
	/// <summary>
	/// The GameManager class.
	/// This function keeps control over the GUI and communication model as well as basically handling the logic part of the game.
	/// </summary>
	public class GameManager {

		// All GameManager private vars
		private Connection connection;
		/// <summary>
		/// Its tiles, spawn position and default player positions are used by all the turn logic.
		/// </summary>
		private Map map;
		private Player player;
		private Player opponent;
		private int turncounter = 0;
		/// <summary>
		/// Always 1 or 2, and kept in step with map.MoveSpawn.
		/// </summary>
		private int spawnLocation = 1;
		/// <summary>
		/// 1 means player is at turn, 2 means opponent.
		/// </summary>
		private int playerAtTurn = 1;
		private bool aiming = false;
		private Weapon activeweapon;
		private bool netGame;
		/// <summary>
		/// Holds "no weapon" after an extra-move weapon, which blocks further weapon use.
		/// ChangeTurn clears it.
		/// </summary>
		private string effect = "";
		// Music / sound vars
		private csSound music;
		private csSound sound;
		private bool playMusic = true;
		private bool playSound = true;
		private Timer musicTimer;
		private string currentbgm = "";
		/// <summary>
		/// In milliseconds. It is used as the loop timer interval.
		/// </summary>
		private int currentbgmlength = 20000;
		private string neutralBGM = "";
		private int neutralBGMlength;
		private string winningBGM = "";
		private int winningBGMlength;
		private string losingBGM = "";
		private int losingBGMlength;
		private string suspenseBGM = "";
		private int suspenseBGMlength;
		// Forms
		private ConnectForm connectForm;
		private MainForm mainForm;
		private WeaponSelectForm weaponSelectForm;

		#region Constructor, (re-) initialization and functions to return GameManager properties to other objects

		/// <summary>
		/// Constructor
		/// </summary>
		public GameManager() {
			connection = new Connection();
			// ConnectionError is hooked up in RunGui instead, because mainForm does not exist yet
			// here.
			connection.NetMessage += new Connection.NetMessageHandler(Connection_NetMessage);
			map = new Map(this);
			musicTimer = new Timer();
			musicTimer.Enabled = false;
			musicTimer.Tick += new System.EventHandler(musicTimer_Tick);
			// Catch exception when initializing music class fails (can and will fail if the required DLL is not found)
			try {
				music = new csSound("music/");
				sound = new csSound("sound/");
			} catch (Exception) {
				// music and sound stay null after a failure. Turning audio off keeps PlayMusic and
				// PlaySound from using them.
				this.ToggleAudio(false);
			}
		}

		/// <summary>
		/// Creates the forms and runs the GUI message loop, starting with the ConnectForm.
		/// </summary>
		public void RunGui() {
			connectForm = new ConnectForm(this);
			mainForm = new MainForm(this);
			weaponSelectForm = new WeaponSelectForm(this);
			connection.ConnectionError += new Connection.ConnectionErrorHandler(mainForm.Connection_ConnectionError);
			// Blocks until connectForm closes; hiding it does not end the loop.
			Application.Run(connectForm);
		}

		/// <summary>
		/// Passes the connection
		/// </summary>
		/// <returns>Connection object</returns>
		public Connection GetConnection() {
			return connection;
		}

		/// <summary>
		/// Passes the map
		/// </summary>
		/// <returns>Map object</returns>
		public Map GetMap() {
			return map;
		}

		/// <summary>
		/// Passes the player
		/// </summary>
		/// <returns>Player object</returns>
		public Player GetPlayer() {
			return player;
		}

		/// <summary>
		/// Passes the opponent
		/// </summary>
		/// <returns>Player object</returns>
		public Player GetOpponent() {
			return opponent;
		}

		/// <summary>
		/// Passes the turncounter to the GUI
		/// </summary>
		/// <returns>The turn count</returns>
		public int GetTurnCount() {
			return turncounter;
		}

		/// <summary>
		/// Passes whether the current player is in aiming mode or not
		/// </summary>
		/// <returns>Aiming state</returns>
		public bool GetAiming() {
			return aiming;
		}

		/// <summary>
		/// Passes the player who is currently at turn
		/// </summary>
		/// <returns>Player at turn</returns>
		public int GetPlayerAtTurn() {
			return playerAtTurn;
		}

		/// <summary>
		/// Passes if the game is a netgame or not
		/// </summary>
		/// <returns>Netgame</returns>
		public bool GetNetGame() {
			return netGame;
		}

		/// <summary>
		/// Passes the weapon spawn location
		/// </summary>
		/// <returns>Spawn location</returns>
		public int GetSpawnLocation() {
			return spawnLocation;
		}

		/// <summary>
		/// Starts the game
		/// </summary>
		/// <param name="mapName">Readable by the engine, no extension</param>
		/// <param name="netGame">Netgame or not</param>
		public void StartGame(String mapName, bool netGame) {
			this.netGame = netGame;
			mainForm.Show();
			connectForm.Hide();
			try {
				// The map must resolve inside the maps folder, so a name such as "../x" is refused
				// before loading.
				if (!IsInsideFolder("maps", mapName + ".sol")) {
					throw new ArgumentException("Invalid map name: " + mapName);
				}
				map.LoadMap("maps/" + mapName + ".sol");
			} catch (Exception ex) {
				MessageBox.Show("Fatal error! " + ex.Message);
				// Any failure to load the map ends the process, since nothing after this works
				// without a map.
				Environment.Exit(0);
			}
			// Both sides start with 100 HP at the positions the map defines.
			player = new Player("Player 1", 100, map.GetPlayer1DefaultX(), map.GetPlayer1DefaultY(), this);
			opponent = new Player("Player 2", 100, map.GetPlayer2DefaultX(), map.GetPlayer2DefaultY(), this);
			playerAtTurn = 1;
			turncounter = 1;
			spawnLocation = 1;
			// Must agree with spawnLocation, which was reset to 1 just above.
			map.MoveSpawn(1);
			mainForm.DisplayMap(this.map);
			mainForm.DisplayPlayers();
			// In a net game, control flags, names and CompleteGameStart come later from the "/map"
			// or "/startgame" message.
			if (!netGame) {
				player.SetControlled(true);
				opponent.SetControlled(true);
				CompleteGameStart();
			}
		}

		/// <summary>
		/// Creates an overload for StartGame so that the call can be made in non-netgame contexts
		/// </summary>
		/// <param name="mapName">Readable by the engine, no extension</param>
		public void StartGame(String mapName) {
			StartGame(mapName, false);
		}

		/// <summary>
		/// Checks whether a path resolves to a location inside the given folder
		/// </summary>
		/// <param name="folder">The folder, relative to the working directory or absolute</param>
		/// <param name="path">The path, relative to the folder</param>
		/// <returns>Whether the path stays inside the folder</returns>
		private static bool IsInsideFolder(string folder, string path) {
			try {
				// A trailing separator is added so that a sibling such as "maps2" does not pass a
				// prefix test against "maps".
				string root = Path.GetFullPath(folder);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					root += Path.DirectorySeparatorChar;
				}
				// Path.Combine returns a rooted path unchanged, so an absolute path outside the
				// folder fails the test below.
				string full = Path.GetFullPath(Path.Combine(root, path));
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			} catch (Exception) {
				// A path with invalid characters counts as outside.
				return false;
			}
		}

		/// <summary>
		/// Completes the game start
		/// </summary>
		private void CompleteGameStart() {
			// Shows the locally controlled side's name. In a local game both sides are controlled,
			// so it is player's.
			if (player.GetControlled()) {
				mainForm.SetPlayerName(player.GetName());
			} else {
				mainForm.SetPlayerName(opponent.GetName());
			}
			this.InitialWeaponSelect();
			mainForm.DisplayWeapons(player.GetWeaponNames());
			mainForm.ChangePlayerAtTurn(player.GetName(), Color.DarkBlue);
			this.PlayMusic(neutralBGM, neutralBGMlength);
			// Only used to initialize connection
			connection.Send("Game started.");
		}

		/// <summary>
		/// Initial weapon select
		/// </summary>
		private void InitialWeaponSelect() {
			if (player.GetControlled()) {
				int counter = 0;
				// Ends only when three weapons are held, so the dialog reopens until then.
				while (player.GetWeapons().Count < 3) {
					this.SelectWeapon(player, player.GetName() + ": Choose starting weapons: (" + (counter + 1) + "/3)", false);
					counter++;
				}
			}
			if (opponent.GetControlled()) {
				int counter = 0;
				while (opponent.GetWeapons().Count < 3) {
					this.SelectWeapon(opponent, opponent.GetName() + ": Choose starting weapons: (" + (counter + 1) + "/3)", false);
					counter++;
				}
			}
		}

		#endregion

		#region Functions used by the GUI to interact with the model

		/// <summary>
		/// Changes the player at turn to the other player
		/// </summary>
		private void ChangeTurn() {
			// Only the side that controls the current turn sends the message. The receiver runs
			// ChangeTurn without controlling that turn, so nothing is echoed back.
			if ((playerAtTurn == 1 && player.GetControlled()) || (playerAtTurn == 2 && opponent.GetControlled())) {
				connection.Send("/changeturn");
			}
			effect = "";
			turncounter++;
			if (playerAtTurn == 1) {
				playerAtTurn = 2;
				mainForm.ChangePlayerAtTurn(opponent.GetName(), Color.DarkRed);
				mainForm.DisplayWeapons(opponent.GetWeaponNames());
			} else {
				playerAtTurn = 1;
				mainForm.ChangePlayerAtTurn(player.GetName(), Color.DarkBlue);
				mainForm.DisplayWeapons(player.GetWeaponNames());
			}
			mainForm.DisplayPlayers();
		}

		/// <summary>
		/// Ends game
		/// </summary>
		/// <param name="winner">The one who won</param>
		/// <param name="loser">The one who lost</param>
		private void GameOver(Player winner, Player loser) {
			// Text without a leading "/" is only shown in the message area; nothing is sent.
			Connection_NetMessage("The game is over! " + winner.GetName() + " won!");
			// The background music must not loop back over the game-over music
			this.StopMusic();
			if (!winner.GetControlled()) {
				this.PlayMusic("BattleLost.mp3");
			} else {
				this.PlayMusic("BattleWon.mp3");
			}
			MessageBox.Show("The game is over! " + winner.GetName() + " won!");
			string msg;
			Player[] players = { winner, loser };
			foreach (Player player in players) {
				if (player.GetWeapons().Count > 0) {
					msg = player.GetName() + "'s remaining weapons";
					foreach (Weapon weapon in player.GetWeapons()) {
						msg += " - " + weapon.GetName();
					}
				} else {
					msg = player.GetName() + " had no weapons left.";
				}
				Connection_NetMessage(msg);
			}
		}

		/// <summary>
		/// Performs a player action
		/// </summary>
		/// <param name="action">The action</param>
		public void PerformAction(PlayerAction action) {
			if (aiming) {
				// Clears the highlight around the old position before the player moves.
				this.StopAiming();
			}
			bool result = false;
			Player activeplayer;
			Player passiveplayer;
			// Determine which player is active
			if (playerAtTurn == 1) {
				activeplayer = player;
				passiveplayer = opponent;
			} else {
				activeplayer = opponent;
				passiveplayer = player;
			}
			// Switch action and move if possible
			switch (action) {
				case PlayerAction.move_up:
					result = activeplayer.Move(0, -1);
					connection.Send("/move 0 -1");
					break;
				case PlayerAction.move_right:
					result = activeplayer.Move(1, 0);
					connection.Send("/move 1 0");
					break;
				case PlayerAction.move_down:
					result = activeplayer.Move(0, 1);
					connection.Send("/move 0 1");
					break;
				case PlayerAction.move_left:
					result = activeplayer.Move(-1, 0);
					connection.Send("/move -1 0");
					break;
			}
			// A blocked move keeps the turn, and no tile event runs.
			if (result) {
				this.PlaySound("move.wav");
				mainForm.DisplayPlayers();
				this.PerformEvent(map.GetTile(activeplayer.GetX(), activeplayer.GetY()).GetTileEvent(), activeplayer, passiveplayer);
			}
		}

		/// <summary>
		/// Starts aiming a weapon
		/// </summary>
		/// <param name="weapon">The weapon</param>
		public void StartAiming(Weapon weapon) {
			if (effect != "no weapon") {
				Player activeplayer;
				if (playerAtTurn == 1) {
					activeplayer = player;
				} else {
					activeplayer = opponent;
				}
				activeweapon = weapon;
				// Self-range weapons take effect at once, without aiming.
				if (activeweapon.GetRangeType() == Weapon.RangeType.self) {
					this.EffectWeapon(activeweapon.GetEffect(), activeplayer);
				} else {
					aiming = true;
					mainForm.AimArrow();
					// Scans the square of side 2*range+1 around the player, and the range type
					// picks which tiles glow. For range 2, free lights 13 tiles, full lights 25
					// and line lights 17 (row, column and both diagonals).
					for (int i = (activeplayer.GetY() - activeweapon.GetRange()); i <= (activeplayer.GetY() + activeweapon.GetRange()); i++) {
						for (int j = (activeplayer.GetX() - activeweapon.GetRange()); j <= (activeplayer.GetX() + activeweapon.GetRange()); j++) {
							bool glow = false;
							switch (activeweapon.GetRangeType()) {
								case Weapon.RangeType.free:
									if ((Math.Abs(j - activeplayer.GetX()) + Math.Abs(i - activeplayer.GetY())) <= activeweapon.GetRange()) {
										glow = true;
									}
									break;
								case Weapon.RangeType.full:
									if (Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange() && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange()) {
										glow = true;
									}
									break;
								case Weapon.RangeType.line:
									if (((j - activeplayer.GetX()) == 0 && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange()) || ((i - activeplayer.GetY()) == 0 && Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange()) || (Math.Abs(j - activeplayer.GetX()) == Math.Abs(i - activeplayer.GetY()) && Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange() && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange())) {
										glow = true;
									}
									break;
							}
							if (glow) {
								map.GetTile(j, i).Glow();
								if (player.GetX() == j && player.GetY() == i) {
									mainForm.ChangePlayerImage(player.GetGlowImage());
								} else if (opponent.GetX() == j && opponent.GetY() == i) {
									mainForm.ChangeOpponentImage(opponent.GetGlowImage());
								}
							}
						}
					}
				}
			} else {
				Connection_NetMessage("You no longer have the time to use a weapon!");
			}
		}

		/// <summary>
		/// Stops aiming a weapon
		/// </summary>
		public void StopAiming() {
			Player activeplayer;
			if (playerAtTurn == 1) {
				activeplayer = player;
			} else {
				activeplayer = opponent;
			}
			aiming = false;
			mainForm.RestoreArrow();
			// Repeats the tile test from StartAiming so exactly the lit tiles are restored; the
			// two must stay in step. Needs activeweapon still set.
			for (int i = (activeplayer.GetY() - activeweapon.GetRange()); i <= (activeplayer.GetY() + activeweapon.GetRange()); i++) {
				for (int j = (activeplayer.GetX() - activeweapon.GetRange()); j <= (activeplayer.GetX() + activeweapon.GetRange()); j++) {
					bool glow = false;
					switch (activeweapon.GetRangeType()) {
						case Weapon.RangeType.free:
							if ((Math.Abs(j - activeplayer.GetX()) + Math.Abs(i - activeplayer.GetY())) <= activeweapon.GetRange()) {
								glow = true;
							}
							break;
						case Weapon.RangeType.full:
							if (Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange() && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange()) {
								glow = true;
							}
							break;
						case Weapon.RangeType.line:
							if (((j - activeplayer.GetX()) == 0 && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange()) || ((i - activeplayer.GetY()) == 0 && Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange()) || (Math.Abs(j - activeplayer.GetX()) == Math.Abs(i - activeplayer.GetY()) && Math.Abs(j - activeplayer.GetX()) <= activeweapon.GetRange() && Math.Abs(i - activeplayer.GetY()) <= activeweapon.GetRange())) {
								glow = true;
							}
							break;
					}
					if (glow) {
						map.GetTile(j, i).RestoreImage();
						if (player.GetX() == j && player.GetY() == i) {
							mainForm.ChangePlayerImage(player.GetImage());
						} else if (opponent.GetX() == j && opponent.GetY() == i) {
							mainForm.ChangeOpponentImage(opponent.GetImage());
						}
					}
				}
			}
			activeweapon = null;
			mainForm.DisplayMap(map);
		}

		/// <summary>
		/// Shoots or uses a weapon, or not at all..
		/// </summary>
		/// <param name="x">The x</param>
		/// <param name="y">The y</param>
		public void ShootAt(int x, int y) {
			Player activeplayer;
			Player passiveplayer;
			// Determine which player is active
			if (playerAtTurn == 1) {
				activeplayer = player;
				passiveplayer = opponent;
			} else {
				activeplayer = opponent;
				passiveplayer = player;
			}
			if (activeplayer.GetControlled()) {
				// Sent before firing. The receiver replays ShootAt for a side it does not control,
				// so it sends nothing back.
				connection.Send("/shootat " + x + " " + y);
			}
			// Aaaand firey!
			if (activeweapon.Fire(activeplayer, passiveplayer, this, x, y)) {
				this.PlaySound("hit.wav");
				this.FinishUsingWeapon(activeplayer);
			} else {
				// The weapon is kept and aiming stays on, so another target can be picked.
				Connection_NetMessage("Out of range!");
			}
		}

		/// <summary>
		/// Finishes using a weapon
		/// </summary>
		/// <param name="activeplayer">The activeplayer</param>
		public void FinishUsingWeapon(Player activeplayer) {
			mainForm.DisplayHP();
			// Music choice, first match wins. Both at 35 HP or below gives suspense. A lead of 55
			// or more for a side not controlled here gives losing music. Example: local 30, remote
			// 90 is a 60 gap. In a local game both sides are controlled, so only the winning
			// branch can follow.
			if (player.GetHP() <= 0) {
				this.GameOver(opponent, player);
			} else if (opponent.GetHP() <= 0) {
				this.GameOver(player, opponent);
			} else if (player.GetHP() <= 35 && opponent.GetHP() <= 35) {
				if (currentbgm != suspenseBGM) {
					this.PlayMusic(suspenseBGM, suspenseBGMlength);
				}
			} else if ((!opponent.GetControlled() && (opponent.GetHP()) - (player.GetHP()) >= 55) || (!player.GetControlled() && (player.GetHP()) - (opponent.GetHP()) >= 55)) {
				// Some sort of dynamic music effect yeah
				if (currentbgm != losingBGM) {
					this.PlayMusic(losingBGM, losingBGMlength);
				}
			} else if ((opponent.GetControlled() && (opponent.GetHP() - (player.GetHP()) >= 55)) || (player.GetControlled() && ((player.GetHP()) - (opponent.GetHP()) >= 55))) {
				// Neeextt!!!
				if (currentbgm != winningBGM) {
					this.PlayMusic(winningBGM, winningBGMlength);
				}
			} else {
				// Phew
				if (currentbgm != neutralBGM) {
					this.PlayMusic(neutralBGM, neutralBGMlength);
				}
			}
			// Read before StopAiming clears activeweapon.
			string effect = activeweapon.GetEffect();
			mainForm.DisplayWeapons(activeplayer.GetWeaponNames());
			this.StopAiming();
			// An extra-move weapon keeps the turn but blocks any further weapon use in it.
			if (effect == "extra move") {
				this.effect = "no weapon";
			} else {
				// The side not in control waits for "/changeturn" instead.
				if (activeplayer.GetControlled()) {
					this.ChangeTurn();
				}
			}
		}

		/// <summary>
		/// Applies weapon's effect
		/// </summary>
		/// <param name="effectname">The name of the effect</param>
		/// <param name="activeplayer">The active player</param>
		public void EffectWeapon(string effectname, Player activeplayer) {
			// Any other effect name is still announced, removes the weapon and finishes the turn.
			switch (effectname) {
				case "heal":
					activeplayer.GainHP(activeweapon.GetPower());
					break;
				case "move spawn":
					if (spawnLocation == 1) {
						map.MoveSpawn(2);
						mainForm.DisplayMap(map);
						spawnLocation = 2;
					} else if (spawnLocation == 2) {
						map.MoveSpawn(1);
						mainForm.DisplayMap(map);
						spawnLocation = 1;
					}
					break;
			}
			Connection_NetMessage(activeplayer.GetName() + " used a " + activeweapon.GetName() + "!");
			activeplayer.RemoveWeapon(activeweapon);
			this.FinishUsingWeapon(activeplayer);
		}

		/// <summary>
		/// Performs the effect of a specific tile (weapon spawns and changing turns)
		/// </summary>
		/// <param name="activeplayer">The active player</param>
		public void PerformEvent(string eventname, Player activeplayer, Player passiveplayer) {
			switch (eventname) {
				case "":
					// An empty tile ends the turn. An event name not listed here keeps it.
					this.ChangeTurn();
					break;
				case "spawn1":
					// Only the controlling side acts on a spawn. The other side learns the result
					// from "/movespawn", "/weapon new" and "/changeturn".
					if (activeplayer.GetControlled()) {
						if (spawnLocation == 1) {
							// Move spawn when entering the spawn for the 1st time.
							// When a subsequent weapon selection has been made, the check above invertes the spawn and starts a regular turn.
							if (activeplayer.GetControlled()) {
								connection.Send("/movespawn " + 2);
							}
							map.MoveSpawn(2);
							mainForm.DisplayMap(map);
							spawnLocation = 2;
							// endturn is true, so ObtainWeapon ends the turn after the pick.
							this.SelectWeapon(activeplayer, "Weapon spawn: you may select a weapon to receive.", true);
						} else {
							this.ChangeTurn();
						}
					}
					break;
				case "spawn2":
					if (activeplayer.GetControlled()) {
						if (spawnLocation == 2) {
							// You know how it works :)
							if (activeplayer.GetControlled()) {
								connection.Send("/movespawn " + 1);
							}
							map.MoveSpawn(1);
							mainForm.DisplayMap(map);
							spawnLocation = 1;
							this.SelectWeapon(activeplayer, "Weapon spawn: you may select a weapon to receive.", true);
						} else {
							this.ChangeTurn();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Shows the weaponform to select a weapon
		/// </summary>
		/// <param name="activeplayer">The active player</param>
		/// <param name="message">A message to be displayed along with the weaponform</param>
		/// <param name="endturn">Whether to end the turn after selecting or not (needed for disabling the button)</param>
		public void SelectWeapon(Player activeplayer, string message, bool endturn) {
			weaponSelectForm.SetPlayer(activeplayer);
			weaponSelectForm.SetMessage(message);
			weaponSelectForm.SetEndTurn(endturn);
			weaponSelectForm.Enabled = true;
			// Modal: blocks until the form closes.
			weaponSelectForm.ShowDialog(mainForm);
		}

		/// <summary>
		/// Obtains the chosen weapon
		/// </summary>
		/// <param name="weaponname">The weapon</param>
		/// <param name="activeplayer">Player to add it to</param>
		/// <param name="endturn">Whether to end the turn or not</param>
		public void ObtainWeapon(Player activeplayer, String weaponname, bool endturn) {
			activeplayer.AddWeapon(weaponname);
			// The receiver adds the weapon to whichever side it does not control.
			connection.Send("/weapon new " + weaponname);
			if (endturn) {
				this.ChangeTurn();
			}
		}

		/// <summary>
		/// Handles receiving of network messages
		/// </summary>
		/// <param name="message">The message</param>
		public void Connection_NetMessage(string message) {
			// Network messages each end in a line break; a name or path may hold a slash
			if (message.IndexOf("\n") != -1) {
				// Blank lines are dropped. Example: "/changeturn\n/move 1 0\n" gives two calls.
				string[] split = message.Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < split.Length; i++) {
					Connection_NetMessage(split[i]);
				}
			} else {
				if (!message.StartsWith("/")) {
					mainForm.Message(message);
				} else {
					if (message != "/") {
						// The last part, a name or path, may hold spaces
						String[] split = message.Split(new char[] { ' ' }, 3);
						switch (split[0]) {
							case "/weapon":
								switch (split[1]) {
									case "new":
										// Obtain weapon case
										if (player.GetControlled()) {
											opponent.AddWeapon(split[2]);
										} else {
											player.AddWeapon(split[2]);
										}
										break;
								}
								break;
							case "/map":
								// Start the game
								this.StartGame(split[1], true);
								player.SetControlled(true);
								opponent.SetControlled(false);
								player.SetName(connectForm.GetPlayerName());
								player.SetImage(System.Drawing.Image.FromFile(connectForm.GetAvatar()));
								player.SetGlowImage(System.Drawing.Image.FromFile(connectForm.GetAvatar().Replace(".png", "glow.png")));
								connection.Send("/nick 1 " + player.GetName());
								connection.Send("/avatar 1 " + connectForm.GetAvatar());
								connection.Send("/startgame");
								this.CompleteGameStart();
								break;
							case "/nick":
								switch (split[1]) {
									// Nickname passing
									case "1":
										player.SetName(split[2]);
										break;
									case "2":
										opponent.SetName(split[2]);
										break;
								}
								break;
							case "/avatar":
								switch (split[1]) {
									// Avatar passing
									case "1":
										// Both the avatar and its glow file (for example "a.png"
										// and "aglow.png") must resolve under the working
										// directory, or the images are left unchanged.
										if (IsInsideFolder(".", split[2]) && IsInsideFolder(".", split[2].Replace(".png", "glow.png"))) {
											player.SetImage(System.Drawing.Image.FromFile(split[2]));
											player.SetGlowImage(System.Drawing.Image.FromFile(split[2].Replace(".png", "glow.png")));
										}
										break;
									case "2":
										if (IsInsideFolder(".", split[2]) && IsInsideFolder(".", split[2].Replace(".png", "glow.png"))) {
											opponent.SetImage(System.Drawing.Image.FromFile(split[2]));
											opponent.SetGlowImage(System.Drawing.Image.FromFile(split[2].Replace(".png", "glow.png")));
										}
										break;
								}
								mainForm.DisplayPlayers();
								break;
							case "/startgame":
								// Client game start
								player.SetControlled(false);
								opponent.SetControlled(true);
								opponent.SetName(connectForm.GetPlayerName());
								opponent.SetImage(System.Drawing.Image.FromFile(connectForm.GetAvatar()));
								opponent.SetGlowImage(System.Drawing.Image.FromFile(connectForm.GetAvatar().Replace(".png", "glow.png")));
								connection.Send("/nick 2 " + opponent.GetName());
								connection.Send("/avatar 2 " + connectForm.GetAvatar());
								this.CompleteGameStart();
								mainForm.DisplayWeapons(player.GetWeaponNames());
								break;
							case "/changeturn":
								// Change turn
								this.ChangeTurn();
								break;
							case "/move":
								//Move player
								if (playerAtTurn == 1) {
									// No tile event runs here. Its outcome arrives as separate
									// messages from the moving side.
									player.Move(Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
								} else {
									opponent.Move(Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
								}
								break;
							case "/startaim":
								// Start aiming with weapon
								if (playerAtTurn == 1) {
									// split[1] is an index into the weapon list of the side at
									// turn.
									this.StartAiming(player.GetWeapons()[Convert.ToInt32(split[1])]);
								} else if (playerAtTurn == 2) {
									this.StartAiming(opponent.GetWeapons()[Convert.ToInt32(split[1])]);
								}
								mainForm.DisplayMap(map);
								break;
							case "/stopaim":
								// Stop aiming
								this.StopAiming();
								break;
							case "/shootat":
								// Shoot at something
								this.ShootAt(Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
								break;
							case "/movespawn":
								// Spawn location move
								int spawnLocation = Convert.ToInt32(split[1]);
								map.MoveSpawn(spawnLocation);
								mainForm.DisplayMap(map);
								this.spawnLocation = spawnLocation;
								break;
						}
					}
				}
			}
		}

		#endregion

		#region Functions to handle music and sounds

		/// <summary>
		/// Sets game music
		/// </summary>
		/// <param name="neutralBGM">Default music file name</param>
		/// <param name="neutralBGMlength">Length of default music loop</param>
		/// <param name="winningBGM">Winning music file name</param>
		/// <param name="winningBGMlength">Length of winning music loop</param>
		/// <param name="losingBGM">Losing music file name</param>
		/// <param name="losingBGMlength">Length of losing music loop</param>
		/// <param name="suspenseBGM">Suspense music file name</param>
		/// <param name="suspenseBGMlength">Length of suspense music loop</param>
		public void SetMusic(string neutralBGM, int neutralBGMlength, string winningBGM, int winningBGMlength, string losingBGM, int losingBGMlength, string suspenseBGM, int suspenseBGMlength) {
			this.neutralBGM = neutralBGM;
			this.neutralBGMlength = neutralBGMlength;
			this.winningBGM = winningBGM;
			this.winningBGMlength = winningBGMlength;
			this.losingBGM = losingBGM;
			this.losingBGMlength = losingBGMlength;
			this.suspenseBGM = suspenseBGM;
			this.suspenseBGMlength = suspenseBGMlength;
		}

		/// <summary>
		/// Plays MP3 file from /music
		/// </summary>
		/// <param name="filename">File name</param>
		public void PlayMusic(string filename) {
			if (playMusic) {
				try {
					// Stopped first so two tracks never play at once.
					music.StopMp3Thread();
					music.PlayMp3InThread(filename);
				} catch (Exception) {
					this.ToggleAudio(false);
				}
			}
		}

		/// <summary>
		/// Overload of PlayMusic that sets a timer so that the song loops
		/// </summary>
		/// <param name="filename">Filename</param>
		/// <param name="length">Length of the song</param>
		public void PlayMusic(string filename, int length) {
			this.PlayMusic(filename);
			// The timer restarts the track each time length milliseconds pass. A Forms timer
			// rejects intervals below 1.
			musicTimer.Interval = length;
			musicTimer.Enabled = true;
			// Set even when music is off, so the comparisons in FinishUsingWeapon still hold.
			currentbgm = filename;
			currentbgmlength = length;
		}

		/// <summary>
		/// Stops music playing
		/// </summary>
		public void StopMusic() {
			try {
				musicTimer.Enabled = false;
				// Throws when music is null; the catch keeps stopping possible without audio.
				music.StopMp3Thread();
			} catch (Exception) { }
		}

		/// <summary>
		/// Plays a sound
		/// </summary>
		/// <param name="sound">Filename</param>
		public void PlaySound(string sound) {
			if (playSound) {
				try {
					this.sound.sndPlayS(sound);
				} catch (Exception) {
					this.ToggleAudio(false);
				}
			}
		}

		/// <summary>
		/// Toggles both sounds and music
		/// </summary>
		/// <param name="enable">Whether to turn on or off</param>
		public void ToggleAudio(bool enable) {
			this.playMusic = enable;
			// One flag covers both. Once audio is turned off after a failure, it stays off until
			// re-enabled.
			this.playSound = enable;
		}

		#endregion
		
		#region Events

		/// <summary>
		/// Ugly ugly way of making the BGM loop.. Needed because csSound doesn't support looping from the class itself.
		/// </summary>
		private void musicTimer_Tick(object sender, EventArgs e) {
			// Each tick restarts the track and re-arms the timer with the same length.
			this.PlayMusic(currentbgm, currentbgmlength);
		}

		#endregion

		#region Enums

		/// <summary>
		/// Defines player actions
		/// </summary>
		public enum PlayerAction { move_up, move_down,  move_left, move_right };

		#endregion
	}
}
