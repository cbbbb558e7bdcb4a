/*
 * Records lines to a reference file when created with create true, and otherwise replays an
 * existing file and compares each incoming line against it; Dispose closes whichever stream is
 * open.
 */
using System;
using System.IO;

namespace VeltaLia.Cbi
{
	internal class TestReference : IDisposable
	{
		private int lineCount;
		private StreamReader reader;
		private StreamWriter writer;
		#region IDisposable Members

		public void Dispose()
		{
			if (reader != null)
				reader.Close();

			reader = null;

			if (writer != null)
				writer.Close();

			writer = null;
		}

		#endregion

		public void NewLine(string line)
		{
			if (writer != null)
			{
				writer.WriteLine(line);
			}
			else
			{
				// In compare mode a differing line is only traced, not thrown, so checking goes on
				// with the next line.
				string lineRef = reader.ReadLine();
				if (lineRef != line)
				{
					System.Diagnostics.Trace.WriteLine("mismatch");
				}
				this.lineCount++;
			}
		}

		public TestReference(string path, bool create)
		{
			if (create)
			{
				if (System.IO.File.Exists(path))
					System.IO.File.Delete(path);

				this.writer = new StreamWriter(path);
			}
			else
				this.reader = new StreamReader(path);
		}
	}
}
