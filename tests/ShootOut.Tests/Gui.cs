using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShootOut.Tests {
	/// <summary>
	/// One running copy of the game, joined as Program.Main joins it: new GameManager() and RunGui() on an STA thread of its own.
	/// The forms are found in Application.OpenForms and called on that thread.
	/// </summary>
	public class Gui {

		// The copy in play: the one before it is hidden, as the drawing library takes one thread at a time
		private static Gui running;

		public GameManager Game;
		public ConnectForm Connect;
		public MainForm Main;

		/// <summary>
		/// Starts the game from the test's output folder, which holds the game data, and waits for the connect screen
		/// </summary>
		public Gui() {
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			// Mono's X input method is not safe for two threads that make windows
			Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
			if (running != null) {
				running.On(() => Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList().ForEach(f => f.Hide()));
			}
			running = this;
			HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
			Thread thread = new Thread(() => {
				Game = new GameManager();
				Game.RunGui();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			Connect = WaitFor(() => Application.OpenForms.OfType<ConnectForm>().FirstOrDefault(f => f.Visible && !before.Contains(f)));
		}

		/// <summary>
		/// Starts a local game on the shipped map through the connect screen and answers the six starting choices in turn
		/// </summary>
		public static Gui StartLocal(params string[] weapons) {
			Gui gui = new Gui();
			gui.Post(() => gui.Get<Button>(gui.Connect, "Local game").PerformClick());
			foreach (string weapon in weapons) {
				gui.Choose(weapon);
			}
			gui.Main = gui.WaitFor(() => gui.Find<MainForm>());
			return gui;
		}

		/// <summary>
		/// Waits up to 15 seconds for a value
		/// </summary>
		public T WaitFor<T>(Func<T> value) where T : class {
			for (int i = 0; i < 300; i++) {
				try {
					T result = value();
					if (result != null) {
						return result;
					}
				} catch (InvalidOperationException) {
					// OpenForms changed while it was read
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException("Waited in vain for " + typeof(T).Name);
		}

		/// <summary>
		/// Waits up to 15 seconds for a condition
		/// </summary>
		public void WaitUntil(Func<bool> condition) {
			this.WaitFor(() => this.On(condition) ? "" : null);
		}

		/// <summary>
		/// Runs code on the game's thread and waits for it
		/// </summary>
		public T On<T>(Func<T> code) {
			return (T)Connect.Invoke(code);
		}

		/// <summary>
		/// Runs code on the game's thread and waits for it
		/// </summary>
		public void On(Action code) {
			Connect.Invoke(code);
		}

		/// <summary>
		/// Runs code on the game's thread without waiting, for code that opens a modal dialog
		/// </summary>
		public void Post(Action code) {
			Connect.BeginInvoke(code);
		}

		/// <summary>
		/// Finds a visible form of this copy of the game
		/// </summary>
		public T Find<T>() where T : Form {
			return this.On(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !f.InvokeRequired));
		}

		/// <summary>
		/// Finds the control of a form by its name, or a button by its caption
		/// </summary>
		public T Get<T>(Form form, string name) where T : Control {
			return form.Controls.Find(name, true).OfType<T>().FirstOrDefault() ?? form.Controls.OfType<T>().First(c => c.Text == name);
		}

		/// <summary>
		/// Reads the text of a control of the game screen
		/// </summary>
		public string Text(string name) {
			return this.On(() => this.Get<Control>(Main, name).Text);
		}

		/// <summary>
		/// Chooses a weapon in the open weapon dialog, and waits until the dialog has taken it
		/// </summary>
		public void Choose(string weapon) {
			WeaponSelectForm dialog = this.WaitFor(() => this.Find<WeaponSelectForm>());
			string message = this.On(() => dialog.Controls.OfType<Label>().First().Text);
			this.On(() => this.Get<Button>(dialog, weapon).PerformClick());
			this.WaitUntil(() => !dialog.Visible || dialog.Controls.OfType<Label>().First().Text != message);
		}

		/// <summary>
		/// Closes the message box that the game shows
		/// </summary>
		public void CloseMessageBox() {
			Form box = this.WaitFor(() => this.On(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !f.InvokeRequired && f.GetType().Name == "MessageBoxForm")));
			this.On(() => box.Close());
		}
	}
}
