using System;
using SyriRel;
using System.IO;

namespace FennoTro
{
  /**
   * Since we have this "Keep Alive" pipe scenario
   *   all we have to do is override the stop function
   * to clean it up.
   */
  public class KeepAliveAction : EveryNSecondsAction
  {
    protected Pipe pipe;

    public KeepAliveAction(string executable, string arguments)
      : base(executable, arguments, 10)
    {
      FileInfo fi = new FileInfo(executable);
      communicationFilename = fi.Name + ".pipe";     
      pipe = new Pipe(communicationFilename);
    }

    public override void stop()
    {
      if (process != null && !process.HasExited)
      {
        pipe.write("kill");
        Debug.writeLine("Waiting for action process to end '" + executable + "'");
        process.WaitForExit();
        Debug.writeLine("Action process has ended");
      }
    }

  }
}
