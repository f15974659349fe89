using System;
using System.Windows.Forms;

namespace ShootOut
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
		{
			Application.EnableVisualStyles();
			// These must run before any window is created, so they come first.
			Application.SetCompatibleTextRenderingDefault(false);

			GameManager game = new GameManager();
			game.RunGui();
        }
    }
}
