// Stand-in for csSound, the outside audio helper over a native sound library. These machines
// have no sound device, so it plays nothing: each call writes one line to standard output with
// the folder and file it was asked to play, or that it stopped.
using System;

namespace ShootOut {
	/// <summary>
	/// Sound stand-in: tells on standard output what would be played.
	/// </summary>
	public class csSound {

		private string folder;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="folder">The folder the files are played from</param>
		public csSound(string folder) {
			this.folder = folder;
		}

		/// <summary>
		/// Would play an MP3 file in its own thread
		/// </summary>
		/// <param name="file">File name inside the folder</param>
		public void PlayMp3InThread(string file) {
			Console.WriteLine("csSound: play music " + folder + file);
		}

		/// <summary>
		/// Would stop the MP3 thread
		/// </summary>
		public void StopMp3Thread() {
			Console.WriteLine("csSound: stop music " + folder);
		}

		/// <summary>
		/// Would play a sound file
		/// </summary>
		/// <param name="file">File name inside the folder</param>
		public void sndPlayS(string file) {
			Console.WriteLine("csSound: play sound " + folder + file);
		}
	}
}
