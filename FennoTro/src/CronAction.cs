/*
 * Each call to trigger launches the executable through the base launcher, but only when the parsed
 * cron schedule reports it is due.
 */
using SyriRel;

namespace FennoTro
{
  public class CronAction : BaseAction
  {

    protected Cron cron;

    public CronAction(string executable, string arguments, string cronString)
      : base(executable, arguments)
    {
      cron = Cron.parse(cronString);
    }

    public override void trigger()
    {
      if (cron.isTriggered())
      {
        Debug.writeLine("Cron Trigger '" + executable + "' has been triggered");
        launchProcess();
      }
    }

  }
}
