using System;
using System.Diagnostics;
using SyriRel;
using Debug = SyriRel.Debug;
using System.IO;
using System.Reflection;
using System.Security;

namespace FennoTro
{
  public class BaseAction
  {

    protected Process process = null;
    protected string executable = "";
    protected string arguments = "";
    protected string communicationFilename = null; //file to be used for process communication

    public BaseAction(string executable, string arguments)
    {
      this.executable = Config.path() + executable;
      this.arguments = arguments;
    }

    ~BaseAction()
    {
      stop();
    }

    public virtual void stop()
    {
      if (process != null && !process.HasExited)
      {
        Debug.writeLine("Waiting for action process to end '" + executable + "'");
        process.WaitForExit(600000);
        if (!process.HasExited)
        {
          Debug.writeLine("Process '" + executable + "' was required to be forced stopped.", ErrorLevel.Error);
          process.Kill();
        }
        Debug.writeLine("Action process has ended");

      }
    }

    protected virtual void launchProcess()
    {      
      if (process != null && !process.HasExited)
        return;
      if (process != null)
        process.Dispose();
      process = null;

      ProcessStartInfo info = new ProcessStartInfo(executable);
      Debug.writeLine("Launching process '" + executable + "'");
      info.WindowStyle = ProcessWindowStyle.Hidden;
      info.CreateNoWindow = true;
      info.UseShellExecute = false; //Windows CLR doesnt allow style change w/ UseShelLExecute or IORedirection
      info.RedirectStandardInput = true;

      //If we have a communication file(cmd arg1), lets send that
      if (communicationFilename != null)
        info.Arguments = "\"" + communicationFilename + "\"";

      //Any additional args.
      if (arguments != "")
      {
        Debug.writeLine("Adding Arguments: " + arguments, ErrorLevel.Information);
        info.Arguments += " " + arguments;
      }

      //Interested in making sure EVERYTHING executes based on the initial working directory location
      //we will simply change this now.
      string path = Assembly.GetExecutingAssembly().Location;
      string directory = System.IO.Path.GetDirectoryName(path);
      info.WorkingDirectory = directory;

      Debug.writeLine(" -- Working Directory '" + directory + "'");
      
      //Credentials
      if (Config.has("Application", "username"))
      {
        //The user name of the user to start the process.
        string username = Config.get("Application", "username", "");
        Debug.writeLine(" -- Username '" + username + "'");
        info.UserName = username;
      }
      if (Config.has("Application", "password"))
      {
        //A System.Security.SecureString that contains the clear text password of the user account under which the process is to be started.
        string password = Config.get("Application", "password", "");
        Debug.writeLine(" -- Password '********'");
        SecureString securePassword = new SecureString();
        foreach (char c in password)
        {
          securePassword.AppendChar(c);
        }
        info.Password = securePassword;
      }
      
      //Start It Up With Informaiton
      try
      {
        process = Process.Start(info);
      }
      catch(Exception e)
      {
        Debug.writeLine("Failed Launching process '" + e.ToString() + "'", ErrorLevel.Error);
      }
        
    }

    /**
     Abstract Trigger the event
     */
    public virtual void trigger()
    {

    }


  }
}
