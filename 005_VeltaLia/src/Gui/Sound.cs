using System;

namespace VeltaLia.Gui
{
	/// <summary>
	/// One of the program's event sounds: Play plays "&lt;type&gt;.wav" from the sounds folder.
	/// </summary>
	public class Sound
	{
		private SoundType type;

		public Sound(SoundType type)
		{
			this.type = type;
		}

		public SoundType Type
		{
			get { return type; }
		}

		public void Play()
		{
			Globals.PlaySound(type.ToString() + ".wav");
		}
	}
}
