/*
 * Launches its executable through the base launcher once a deadline has passed, then sets the next
 * deadline that many seconds after the check.
 */
using System;
using SyriRel;

namespace FennoTro
{
  public class EveryNSecondsAction : BaseAction
  {

    protected int seconds = 0;
    private DateTime triggerDateTime;

    public EveryNSecondsAction(string executable, string arguments, int seconds)
      : base(executable, arguments)
    {
      this.seconds = seconds;
      setTrigger();
    }


    protected void setTrigger()
    {
      triggerDateTime = DateTime.Now.AddSeconds(seconds);
    }


    public override void trigger()
    {
      DateTime now = DateTime.Now;
      // Fires only once the deadline is strictly in the past; the next deadline counts from this
      // check, so late polls push later runs back.
      if (triggerDateTime.CompareTo(now) < 0)
      {
        Debug.writeLine("Every N Seconds Trigger '" + executable + "' has been triggered");
        launchProcess();
        setTrigger();
      }
    }

  }
}
