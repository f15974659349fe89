using System;
using System.IO;
using Xunit;

namespace ShootOut.Tests {
	/// <summary>
	/// The rules the jobs rest on: the map file, moving, and each range type of Weapon.Fire.
	/// </summary>
	public class RuleTests {

		/// <summary>
		/// A game with the shipped map loaded, as StartGame loads it
		/// </summary>
		private static GameManager LoadedGame() {
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			GameManager game = new GameManager();
			game.GetMap().LoadMap("maps/arena.sol");
			return game;
		}

		[Fact]
		public void LoadMap_ReadsTilesAndSettings_BadFilesFail() {
			Map map = LoadedGame().GetMap();
			Assert.Equal(new[] { 12, 9, 0, 4, 11, 4 }, new[] { map.GetWidth(), map.GetHeight(), map.GetPlayer1DefaultX(), map.GetPlayer1DefaultY(), map.GetPlayer2DefaultX(), map.GetPlayer2DefaultY() });
			// Wall, water, bush, floor and off the map: solid and blocking
			Assert.Equal(new[] { true, true, true, false, false, true, false, false, true, true }, new[] {
				map.GetTile(0, 3).GetSolid(), map.GetTile(0, 3).GetBlocking(), map.GetTile(9, 1).GetSolid(), map.GetTile(9, 1).GetBlocking(),
				map.GetTile(5, 2).GetSolid(), map.GetTile(5, 2).GetBlocking(), map.GetTile(1, 4).GetSolid(), map.GetTile(1, 4).GetBlocking(),
				map.GetTile(12, 0).GetSolid(), map.GetTile(12, 0).GetBlocking() });
			Assert.Equal("spawn1", map.GetTile(8, 3).GetTileEvent());
			Assert.Equal("spawn2", map.GetTile(3, 5).GetTileEvent());
			Assert.Equal("File not found!", Assert.Throws<Exception>(() => map.LoadMap("maps/none.sol")).Message);
			string newer = Path.GetTempFileName();
			File.WriteAllText(newer, "2\n");
			Assert.Contains("newer version", Assert.Throws<Exception>(() => map.LoadMap(newer)).Message);
			// A map that fails to build, here with a row but no tile for it, keeps the map loaded before
			File.WriteAllText(newer, "1\n[settings]\nrows=\"1\"\n[/settings]\n[map]\n#\n");
			Assert.Contains("failed to build map", Assert.Throws<Exception>(() => map.LoadMap(newer)).Message);
			Assert.Equal(new[] { 12, 9 }, new[] { map.GetWidth(), map.GetHeight() });
			Assert.False(map.GetTile(1, 4).GetSolid());
			File.Delete(newer);
		}

		[Fact]
		public void Move_OnlySolidTilesStop_BlockingTilesDoNot() {
			GameManager game = LoadedGame();
			Player player = new Player("P", 100, 8, 1, game);
			Assert.False(player.Move(1, 0));
			Assert.Equal(8, player.GetX());
			player.SetPosition(4, 2);
			Assert.True(player.Move(1, 0));
			Assert.Equal(5, player.GetX());
		}

		[Fact]
		public void Fire_ReachOfEachRangeType_LineStoppedBetween_OutOfRangeKeepsWeapon() {
			Gui gui = GameTests.Local();
			Player shooter = gui.Game.GetPlayer();
			Player target = gui.Game.GetOpponent();
			gui.On(() => shooter.SetPosition(3, 3));
			Func<string, int, int, bool> fire = (name, x, y) => gui.On(() => {
				Weapon weapon = new Weapon(name);
				shooter.AddWeapon(weapon);
				return weapon.Fire(shooter, target, gui.Game, x, y) && !shooter.GetWeapons().Contains(weapon);
			});
			// Free: steps along the grid; full: a square; line: row, column or diagonal
			Assert.Equal(new[] { true, false, true, false, true, true, false }, new[] {
				fire("Longbow", 5, 4), fire("Longbow", 5, 5), fire("Battle", 4, 4), fire("Battle", 5, 3),
				fire("Sniper", 3, 8), fire("Sniper", 6, 6), fire("Sniper", 4, 5) });
			// The three weapons out of range were kept
			Assert.Equal(6, shooter.GetWeapons().Count);
			gui.On(() => target.SetPosition(7, 3));
			Assert.True(fire("Sniper", 7, 3));
			Assert.Equal(100, target.GetHP());
			Assert.Contains("Player 1 attempts to use a Sniper Rifle, but hit an obstacle!", gui.Text("log"));
		}
	}
}
