using System;

namespace QUAREVIA.Framework.Core.Utility.Exceptions
{
  /// <summary>
  /// Provides unified exception processing routine. Notifies registered subscribers about occurred exceptions.
  /// </summary>
  public sealed class ExceptionProcessor
  {
    /// <summary>
    /// A delegate type for hooking up exception notifications.
    /// </summary>
    /// <param name="exception">Occurred exception.</param>
    /// <param name="lastMessage">Last message that was written before exception occurrence.</param>
    public delegate void ExceptionOccurredEventHandler(Exception exception, string lastMessage);

    /// <summary>
    /// A delegate type for hooking up exception notifications.
    /// </summary>
    /// <param name="userExplanation">Explanation to user.</param>
    /// <param name="developerExplanation">Explanation to developer.</param>
    public delegate void AbnormalApplicationStateEventHandler(string userExplanation, string developerExplanation);

    /// <summary>
    /// Provides singleton instance.
    /// </summary>
    public static readonly ExceptionProcessor Instance = new ExceptionProcessor();

    /// <summary>
    /// The private constructor leaves Instance as the only instance anyone can use.
    /// </summary>
    private ExceptionProcessor()
    {
    }

    /// <summary>
    /// Handles occurred exception.
    /// </summary>
    /// <param name="exception">Occurred exception.</param>
    /// <param name="lastMessage">Last message that was written before exception occurrence.</param>
    public void ReportException(Exception exception, string lastMessage)
    {
      // Subscriber exceptions are logged and swallowed, so the reporting path cannot itself throw
      // into the code that reported the error.
      try
      {
        // Checking for null and then invoking the field are separate reads, so a subscriber
        // removed in between can cause a NullReferenceException, and that is caught below.
        if (ExceptionOccurred != null)
        {
          ExceptionOccurred(exception, lastMessage);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Caught exception in ExceptionOccurred");
      }

      // The test-only event is outside the try, so a failure raised there reaches the caller; that
      // is how tests observe the reported error.
      if (UnitTestOnly_ExceptionOccurred != null)
      {
        UnitTestOnly_ExceptionOccurred(exception, lastMessage);
      }
    }

    /// <summary>
    /// Handles occurred abnormal state.
    /// </summary>
    /// <param name="userExplanation">Explanation to user.</param>
    /// <param name="developerExplanation">Explanation to developer.</param>
    public void ReportAbnormalApplicationState(string userExplanation, string developerExplanation)
    {
      try
      {
        // The handler list is read twice; a race between the check and the call ends in the catch
        // below and only gets logged.
        if (AbnormalApplicationStateOccurred != null)
        {
          AbnormalApplicationStateOccurred(userExplanation, developerExplanation);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Caught exception in AbnormalApplicationState");
      }

      // This runs after the normal subscribers, and its exceptions are not caught, so tests can
      // fail on abnormal states.
      if (UnitTestOnly_AbnormalApplicationStateOccurred != null)
      {
        UnitTestOnly_AbnormalApplicationStateOccurred(userExplanation, developerExplanation);
      }
    }

    /// <summary>
    /// Occurs when a new exception is reported.
    /// </summary>
    public event ExceptionOccurredEventHandler ExceptionOccurred;

    /// <summary>
    /// Occurs when a new exception is reported, after the ExceptionOccurred subscribers are notified.
    /// </summary>
    /// <remarks>
    /// <para>The main purpose of this event is providing an ability to react on exceptions
    /// in unit tests without setting "exceptions handling" configuration option to "throw".
    /// </para>
    /// <para>This event is <b>not</b> a replacement for ExceptionOccurred event.
    /// </para>
    /// </remarks>
    public event ExceptionOccurredEventHandler UnitTestOnly_ExceptionOccurred;

    /// <summary>
    /// Occurs when a some abnormal state occurs in application.
    /// </summary>
    public event AbnormalApplicationStateEventHandler AbnormalApplicationStateOccurred;

    /// <summary>
    /// Occurs when a some abnormal state occurs in application, after the AbnormalApplicationStateOccurred subscribers are notified.
    /// </summary>
    /// <remarks>
    /// <para>The main purpose of this event is providing an ability to react on asserts
    /// in unit tests without setting "exceptions handling" configuration option to "throw".
    /// </para>
    /// <para>This event is <b>not</b> a replacement for AbnormalApplicationStateOccurred event.
    /// </para>
    /// </remarks>
    public event AbnormalApplicationStateEventHandler UnitTestOnly_AbnormalApplicationStateOccurred;
  }
}
