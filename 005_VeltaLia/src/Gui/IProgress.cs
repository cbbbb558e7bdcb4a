using System.Windows.Forms;

namespace VeltaLia.Gui
{
	public interface IProgress
	{
		bool Aborted { get; set; }

		/// <summary>
		/// Occurs when an external source aborts prior to normal completion.
		/// </summary>
		event AbortEventHandler Abort;

		string Message { get; set; }
		
		/// <summary>
		/// Initialize comes first and sets the step total that PerformStep advances toward.
		/// </summary>
		void Initialize(int maxSteps, bool abortable, Form parent);
		
		void PerformStep();
		
		void Terminate();
	}
}
