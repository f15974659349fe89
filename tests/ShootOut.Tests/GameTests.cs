/*
 * Drives a local game on the shipped map through the Gui helper and checks the state of the game
 * and the text of the game screen after each step. Each test begins with a fresh copy from
 * Local(), which clicks Local game on the connect screen and answers the six weapon dialogs.
 * GameManager calls run on the game's thread through gui.On, or through gui.Post when the call
 * opens a modal dialog that Choose or CloseMessageBox then answers. Labels are read with gui.Text
 * by the Name that MainForm gives its controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ShootOut.Tests {
	/// <summary>
	/// The jobs of a local game on the shipped map, through the connect screen, the weapon dialog and the game screen.
	/// Player 1 starts at (0,4) with a wall above, Player 2 at (11,4) with a wall below; the lit spawn is at (8,3).
	/// </summary>
	public class GameTests {

		/// <summary>
		/// Starts a local game: Player 1 picks Longbow, Knife and Medicine, Player 2 Battle Axe, Sniper Rifle and Weapon Ticket
		/// </summary>
		internal static Gui Local() {
			// Choose answers whichever dialog is open, so the first three names go to Player 1 and
			// the last three to Player 2.
			return Gui.StartLocal("Longbow", "Knife", "Medicine", "Battle Axe", "Sniper Rifle", "Weapon Ticket");
		}

		[Fact]
		public void Start_OpensConnectScreenWithShippedMapAndAvatars() {
			Gui gui = new Gui();
			ComboBox maps = gui.Get<ComboBox>(gui.Connect, "Map");
			ComboBox avatars = gui.Get<ComboBox>(gui.Connect, "Avatar");
			// The connect screen lists maps by file name without the .sol extension and leaves out
			// images ending in glow.png; the avatars are sorted because Directory.GetFiles gives
			// no set order.
			Assert.Equal(new[] { "arena" }, gui.On(() => maps.Items.Cast<string>().ToArray()));
			Assert.Equal(new[] { "blue.png", "red.png" }, gui.On(() => avatars.Items.Cast<string>().OrderBy(a => a).ToArray()));
			// The constructor selects index 0, so this also checks that blue.png comes first in
			// the unsorted list.
			Assert.Equal("blue.png", gui.On(() => gui.Connect.GetAvatar()));
		}

		[Fact]
		public void LocalGame_StartsTheMapWithThreeWeaponsEach() {
			Gui gui = Local();
			Assert.False(gui.On(() => gui.Connect.Visible));
			Assert.Equal(12, gui.Game.GetMap().GetWidth());
			Assert.Equal(new[] { "Longbow", "Knife", "Medicine" }, gui.Game.GetPlayer().GetWeaponNames());
			Assert.Equal(new[] { "Battle Axe", "Sniper Rifle", "Weapon Ticket" }, gui.Game.GetOpponent().GetWeaponNames());
			Assert.Equal(new[] { "Longbow", "Knife", "Medicine" }, gui.On(() => gui.Get<ListBox>(gui.Main, "weapons").Items.Cast<string>().ToArray()));
			// The label is built as "Turn " + turn count + ": " + name, and the HP line below
			// joins both players with a newline.
			Assert.Equal("Turn 1: Player 1", gui.Text("turn"));
			Assert.Equal("Player 1: 100 HP\nPlayer 2: 100 HP", gui.Text("hp"));
		}

		[Fact]
		public void Step_MovesOneTileAndPassesTurn_WallsAndEdgeStopIt() {
			Gui gui = Local();
			Player player = gui.Game.GetPlayer();
			// Stepping up into the wall and left off the edge leaves Player 1 at (0,4) with the
			// turn, so a blocked step does not pass it.
			gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_up));
			gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_left));
			Assert.Equal(new[] { 0, 4, 1 }, new[] { player.GetX(), player.GetY(), gui.Game.GetPlayerAtTurn() });
			gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_right));
			// One step right gives (1,4) and hands turn 2 to Player 2, whose weapons then fill the
			// list.
			Assert.Equal(new[] { 1, 4, 2, 2 }, new[] { player.GetX(), player.GetY(), gui.Game.GetPlayerAtTurn(), gui.Game.GetTurnCount() });
			Assert.Equal("Turn 2: Player 2", gui.Text("turn"));
			Assert.Equal(new[] { "Battle Axe", "Sniper Rifle", "Weapon Ticket" }, gui.On(() => gui.Get<ListBox>(gui.Main, "weapons").Items.Cast<string>().ToArray()));
		}

		[Fact]
		public void LitSpawn_GivesAWeaponMovesTheSpawnAndPassesTurn() {
			Gui gui = Local();
			Player player = gui.Game.GetPlayer();
			gui.On(() => player.SetPosition(7, 3));
			// Post is used because the step onto the spawn opens the modal weapon dialog, and
			// Invoke would not return until that dialog closed.
			gui.Post(() => gui.Game.PerformAction(GameManager.PlayerAction.move_right));
			gui.Choose("Homing Missile");
			Assert.Equal(new[] { "Longbow", "Knife", "Medicine", "Homing Missile" }, player.GetWeaponNames());
			Assert.Equal(2, gui.Game.GetSpawnLocation());
			Assert.Equal(2, gui.Game.GetPlayerAtTurn());
		}

		[Fact]
		public void Fire_HitTakesPowerAndWeaponAndPassesTurn_OutOfRangeKeepsIt() {
			Gui gui = Local();
			Player player = gui.Game.GetPlayer();
			Player opponent = gui.Game.GetOpponent();
			gui.On(() => opponent.SetPosition(3, 4));
			gui.On(() => gui.Game.StartAiming(player.GetWeapons()[0]));
			Assert.True(gui.Game.GetAiming());
			// The opponent stands three tiles away at (3,4); a shot at (3,1) is out of range, so
			// the Longbow is kept and aiming goes on.
			gui.On(() => gui.Game.ShootAt(3, 1));
			Assert.Equal(3, player.GetWeapons().Count);
			Assert.True(gui.Game.GetAiming());
			Assert.Contains("Out of range!", gui.Text("log"));
			gui.On(() => gui.Game.ShootAt(3, 4));
			// The hit takes 30 of 100 HP, leaving 70, and removes the Longbow from the player's
			// weapons.
			Assert.Equal(70, opponent.GetHP());
			Assert.Equal(new[] { "Knife", "Medicine" }, player.GetWeaponNames());
			Assert.False(gui.Game.GetAiming());
			Assert.Equal(2, gui.Game.GetPlayerAtTurn());
			Assert.Contains("Player 2 was hit by a Longbow! 30 damage!", gui.Text("log"));
			Assert.Equal("Player 1: 100 HP\nPlayer 2: 70 HP", gui.Text("hp"));
		}

		[Fact]
		public void Knife_LeavesOneStepButNoWeapon_AimCanBeCancelled() {
			Gui gui = Local();
			Player player = gui.Game.GetPlayer();
			gui.On(() => gui.Game.StartAiming(player.GetWeapons()[1]));
			// The Knife thrown at an empty tile keeps the turn for one step but allows no second
			// weapon.
			gui.On(() => gui.Game.ShootAt(1, 4));
			Assert.Contains("A Knife was used, but nobody was hit!", gui.Text("log"));
			Assert.Equal(1, gui.Game.GetPlayerAtTurn());
			gui.On(() => gui.Game.StartAiming(player.GetWeapons()[0]));
			Assert.False(gui.Game.GetAiming());
			Assert.Contains("You no longer have the time to use a weapon!", gui.Text("log"));
			gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_right));
			Assert.Equal(2, gui.Game.GetPlayerAtTurn());
			gui.On(() => gui.Game.StartAiming(gui.Game.GetOpponent().GetWeapons()[0]));
			// Stopping the aim keeps all three weapons and the turn.
			gui.On(() => gui.Game.StopAiming());
			Assert.False(gui.Game.GetAiming());
			Assert.Equal(3, gui.Game.GetOpponent().GetWeapons().Count);
			Assert.Equal(2, gui.Game.GetPlayerAtTurn());
		}

		[Fact]
		public void SelfWeapons_MedicineHealsForty_TicketMovesTheSpawn() {
			Gui gui = Local();
			Player player = gui.Game.GetPlayer();
			gui.On(() => player.LoseHP(50));
			gui.On(() => gui.Game.StartAiming(player.GetWeapons()[2]));
			// 100 - 50 = 50, and Medicine adds 40 for 90; it is used at once, without a target,
			// and ends the turn.
			Assert.Equal(90, player.GetHP());
			Assert.Equal(new[] { "Longbow", "Knife" }, player.GetWeaponNames());
			Assert.Equal(2, gui.Game.GetPlayerAtTurn());
			gui.On(() => gui.Game.StartAiming(gui.Game.GetOpponent().GetWeapons()[2]));
			Assert.Equal(2, gui.Game.GetSpawnLocation());
			Assert.Contains("Player 2 used a Weapon Ticket!", gui.Text("log"));
		}

		[Fact]
		public void ZeroHP_EndsTheGameAndListsRemainingWeapons() {
			Gui gui = Local();
			Player opponent = gui.Game.GetOpponent();
			// 100 - 80 leaves 20, so the 30 damage of the Longbow brings the HP to 0, not below
			// it.
			gui.On(() => opponent.LoseHP(80));
			gui.On(() => opponent.SetPosition(2, 4));
			gui.On(() => gui.Game.StartAiming(gui.Game.GetPlayer().GetWeapons()[0]));
			// The end of the game shows a message box, so the shot is posted and the box closed
			// before the log is read.
			gui.Post(() => gui.Game.ShootAt(2, 4));
			gui.CloseMessageBox();
			gui.WaitUntil(() => gui.Text("log").Contains("Player 2's remaining weapons"));
			Assert.Equal(0, opponent.GetHP());
			Assert.Contains("The game is over! Player 1 won!", gui.Text("log"));
			Assert.Contains("Player 1's remaining weapons - Knife - Medicine", gui.Text("log"));
		}

		[Fact]
		public void Music_FollowsTheStanding_SoundCanBeTurnedOff() {
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// csSound writes to standard output, and the writer is synchronized because the game
			// thread writes while the test reads.
			Console.SetOut(TextWriter.Synchronized(output));
			try {
				Gui gui = Local();
				Assert.Contains("play music music/BattleStart.mp3", output.ToString());
				Player player = gui.Game.GetPlayer();
				Player opponent = gui.Game.GetOpponent();
				gui.On(() => player.LoseHP(70));
				gui.On(() => opponent.LoseHP(40));
				gui.On(() => opponent.SetPosition(2, 4));
				gui.On(() => gui.Game.StartAiming(player.GetWeapons()[0]));
				// The hit leaves both players at 30 HP.
				gui.On(() => gui.Game.ShootAt(2, 4));
				Assert.Contains("play sound sound/hit.wav", output.ToString());
				Assert.Contains("play music music/DecisiveStrike.mp3", output.ToString());
				gui.On(() => gui.Get<CheckBox>(gui.Main, "sound").Checked = false);
				// Unchecking Sound stops the music; the line ends with the folder "music/" because
				// StopMp3Thread names no file.
				Assert.EndsWith("stop music music/" + Environment.NewLine, output.ToString());
				// Player 2 is at turn after the hit, so this step moves the opponent to y 5, with
				// no move sound while audio is off.
				gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_down));
				Assert.Equal(5, opponent.GetY());
				Assert.DoesNotContain("move.wav", output.ToString());
			} finally {
				Console.SetOut(console);
			}
		}
	}
}
