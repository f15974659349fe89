using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace ShootOut.Tests {
	/// <summary>
	/// A game that joins and a game that hosts on localhost, port 5151, each with the test playing the other side over TCP.
	/// The tests run in the order of their names: the host of the second keeps the port.
	/// </summary>
	[TestCaseOrderer("ShootOut.Tests.ByName", "ShootOut.Tests")]
	public class NetworkTests {

		/// <summary>
		/// Reads what the game sent until it holds the expected text
		/// </summary>
		private static string ReadUntil(NetworkStream stream, string expected) {
			string read = "";
			byte[] bytes = new byte[1024];
			for (DateTime end = DateTime.Now.AddSeconds(15); !read.Contains(expected); ) {
				Assert.True(DateTime.Now < end, "Waited in vain for " + expected + " in " + read);
				if (stream.DataAvailable) {
					read += Encoding.ASCII.GetString(bytes, 0, stream.Read(bytes, 0, bytes.Length));
				} else {
					Thread.Sleep(50);
				}
			}
			return read;
		}

		/// <summary>
		/// Sends a message to the game
		/// </summary>
		private static void Send(NetworkStream stream, string message) {
			byte[] bytes = Encoding.ASCII.GetBytes(message);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reads the first pixel of a player's picture: the avatars are one colour each
		/// </summary>
		private static int Colour(Gui gui, Player player) {
			return gui.On(() => ((Bitmap)player.GetImage()).GetPixel(0, 0).ToArgb());
		}

		[Fact]
		public void A_Join_UnreachableIsTold_HostsMapStarts_StaysInStep_LostConnectionIsTold() {
			Gui gui = new Gui();
			Label status = gui.Get<Label>(gui.Connect, "Status");
			gui.On(() => {
				gui.Get<TextBox>(gui.Connect, "Name").Text = "Joiner";
				gui.Get<ComboBox>(gui.Connect, "Avatar").SelectedItem = "red.png";
				gui.Get<Button>(gui.Connect, "Join game").PerformClick();
			});
			Assert.StartsWith("Could not connect to localhost", gui.On(() => status.Text));
			TcpListener listener = new TcpListener(IPAddress.Loopback, Connection.PORT);
			listener.Start();
			try {
				gui.On(() => gui.Get<Button>(gui.Connect, "Join game").PerformClick());
				Assert.StartsWith("Connected", gui.On(() => status.Text));
				TcpClient host = listener.AcceptTcpClient();
				NetworkStream stream = host.GetStream();
				Send(stream, "/map arena\n");
				for (int i = 0; i < 3; i++) {
					gui.Choose("Longbow");
				}
				ReadUntil(stream, "/nick 1 Joiner\n/avatar 1 red.png\n/startgame\n/weapon new Longbow\n/weapon new Longbow\n/weapon new Longbow\nGame started.\n");
				// A name with a space and a slash, an avatar in a folder, and a message split over two reads
				Send(stream, "/nick 2 AC/DC Host\n/avatar 2 gfx/box.png\n/weapon new Homing Missile\n/weapon new Knife\n/weapon new Medi");
				Thread.Sleep(300);
				Send(stream, "cine\nGame started.\n");
				Player player = gui.Game.GetPlayer();
				Player opponent = gui.Game.GetOpponent();
				gui.Main = gui.WaitFor(() => gui.Find<MainForm>());
				gui.WaitUntil(() => opponent.GetWeapons().Count == 3 && gui.Text("log").Contains("Game started."));
				Assert.Equal(new[] { "AC/DC Host", "Homing Missile", "Medicine" }, new[] { opponent.GetName(), opponent.GetWeapons()[0].GetName(), opponent.GetWeapons()[2].GetName() });
				Assert.Equal(new[] { Color.FromArgb(205, 0, 0).ToArgb(), Color.FromArgb(153, 153, 153).ToArgb() }, new[] { Colour(gui, player), Colour(gui, opponent) });
				Assert.Equal(new[] { "???", "???", "???" }, opponent.GetWeaponNames());
				Assert.Equal(new[] { "Longbow", "Longbow", "Longbow" }, player.GetWeaponNames());
				gui.On(() => gui.Game.PerformAction(GameManager.PlayerAction.move_right));
				ReadUntil(stream, "/move 1 0\n/changeturn\n");
				Send(stream, "/startaim 0\n/shootat 1 4\n/changeturn\n");
				gui.WaitUntil(() => player.GetHP() == 90 && gui.Game.GetPlayerAtTurn() == 1);
				Assert.Equal(new[] { "???", "???" }, opponent.GetWeaponNames());
				host.LingerState = new LingerOption(true, 0);
				host.Close();
				// Told once by the poll of the lost connection, without a send, then by the failed send of a step
				gui.CloseMessageBox();
				gui.Post(() => gui.Game.PerformAction(GameManager.PlayerAction.move_right));
				gui.CloseMessageBox();
			} finally {
				listener.Stop();
			}
		}

		[Fact]
		public void B_Host_StartsItsMapWhenAPlayerJoins_AndSendsItsNameAndAvatar() {
			Gui gui = new Gui();
			gui.On(() => {
				gui.Get<TextBox>(gui.Connect, "Name").Text = "Host";
				gui.Get<Button>(gui.Connect, "Host game").PerformClick();
			});
			TcpClient joiner = new TcpClient("localhost", Connection.PORT);
			NetworkStream stream = joiner.GetStream();
			ReadUntil(stream, "/map arena\n");
			Assert.NotNull(gui.Find<MainForm>());
			Send(stream, "/nick 1 Joiner\n/avatar 1 red.png\n/startgame\n");
			for (int i = 0; i < 3; i++) {
				gui.Choose("Sniper Rifle");
			}
			ReadUntil(stream, "/nick 2 Host\n/avatar 2 blue.png\n/weapon new Sniper Rifle\n/weapon new Sniper Rifle\n/weapon new Sniper Rifle\nGame started.\n");
			Assert.Equal(new[] { "Joiner", "Host" }, new[] { gui.Game.GetPlayer().GetName(), gui.Game.GetOpponent().GetName() });
			Assert.Equal(new[] { Color.FromArgb(205, 0, 0).ToArgb(), Color.Blue.ToArgb() }, new[] { Colour(gui, gui.Game.GetPlayer()), Colour(gui, gui.Game.GetOpponent()) });
			Assert.False(gui.Game.GetPlayer().GetControlled());
		}
	}

	/// <summary>
	/// Orders a class's tests by their names
	/// </summary>
	public class ByName : ITestCaseOrderer {
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase {
			return testCases.OrderBy(t => t.TestMethod.Method.Name);
		}
	}
}
