using System;
using System.Collections.Generic;
using System.Linq;
using SyriRel;
using System.IO;

namespace FennoTro
{
  //Version Controlling system
  public class Update
  {

    protected int sleepInterval = 30000;

    protected bool isActive = true;

    //Stores the versioning system
    protected string versionDirectory = "programs";

    //For inplace updates we'll store our program in before moving to it, this way we keep
    //some semblance of safety.
    protected string tempDirectory = "tempPrograms"; //We'll release the file if the update was a success.

    //Program Version File - the extension is given after the main app title
    protected string versionFileExtension = ".ver";
    protected string versionFile = "ServiceRunner";

    protected bool hasRunOneCycle = false;

    //Parent launching process (requires updating)
    protected ProcessLauncher launcher = null;

    public Update(ProcessLauncher launcher)
    {
      this.launcher = launcher;
      versionFile = Path.GetFileNameWithoutExtension(Config.get("Application", "program", versionFile)) + versionFileExtension;
    }

    //Stop it!
    public void stop()
    {
      isActive = false;
    }

    //Check to make sure patch data is there
    protected void checkDirectory()
    {
      DirectoryInfo di = new DirectoryInfo(Config.path() + Config.get("Application", "versionDirectory", versionDirectory));
      if (!di.Exists)
      {
        Debug.writeLine("Runner Directory doesnt exist creating '" + di.FullName + "'", ErrorLevel.Error);
        di.Create();
      }
    }

    //Check to make sure patch data is there
    protected void checkTempDirectory()
    {
      DirectoryInfo di = new DirectoryInfo(Config.path() + Config.get("Application", "versionTempDirectory", tempDirectory));
      if (!di.Exists)
      {
        Debug.writeLine("Runner Temp Directory doesnt exist creating '" + di.FullName + "'", ErrorLevel.Warning);
        di.Create();
      }
    }

    protected string getVersionFileWithPath()
    {
      return Config.path() + Config.get("Application", "versionDirectory", versionDirectory) + Path.DirectorySeparatorChar + Config.get("Application", "versionFile", versionFile);
    }

    protected void checkVersionFile()
    {
      string file = getVersionFileWithPath();
      FileInfo fi = new FileInfo(file);
      if (!fi.Exists)
      {
        Debug.writeLine("Runner Directory version file doesnt exist creating '" + fi.FullName + "' with default '0' version.", ErrorLevel.Error);

        StreamWriter sw = new StreamWriter(new FileStream(file, FileMode.Create));
        sw.WriteLine("0");
        sw.Close();
      }
    }


    //return a double so we can take 1.1 2.3 etc.
    protected double getVersion()
    {
      checkDirectory();
      checkVersionFile();

      string file = getVersionFileWithPath();
      /*
       * Storing the info in the WebappPatch BinaryReader is less than desirable, if somehow
       * it still remained open when we go to update this file - bye-bye
       */
      StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open));
      string version = sr.ReadLine();
      sr.Close();

      double versionValue = 0;
      try
      {
        versionValue = Double.Parse(version);
      }
      catch (Exception)
      {
      }

      return versionValue;
    }

    /**
     * Asks the update server for the latest version, passing the current version
     */
    protected double getLatestVersion()
    {

      if (!Config.has("Application", "updateUrl"))
        return 0.0;

      //Get current version
      double version = getVersion();

      Dictionary<string, string> parameters = new Dictionary<string, string>();
      parameters.Add("action", "getLatestVersion");
      parameters.Add("currentVersion", version.ToString());


      string responseString = Network.post(Config.get("Application", "updateUrl", ""), parameters);

      double ret = -1;

      try
      {
        ret = Double.Parse(responseString);
      }
      catch (Exception)
      {
        Debug.writeLine("Cannot read server response to latest version request.", ErrorLevel.Error);
      }

      return ret;
    }


    //RFC 1951 A32 1.4
    protected byte[] uncompressGZ(byte[] data)
    {

      byte[] gzipHeader = { 31, 139, 8, 0, 0, 0, 0, 0 };

      //We need to manufacture a gz header
      MemoryStream stream = new MemoryStream();
      stream.Write(gzipHeader, 0, gzipHeader.Length);
      stream.Write(data, 0, data.Length);
      stream.Seek(0, System.IO.SeekOrigin.Begin);

      System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
      List<byte> uncompressed = new List<byte>();

      byte[] buffer = new byte[1024];
      int len;
      while ((len = zip.Read(buffer, 0, buffer.Length)) > 0)
      {
        for (int i = 0; i < len; i++)
          uncompressed.Add(buffer[i]);
      }
      stream.Close();

      return uncompressed.ToArray();
    }

    /**
     * Downloads EVVOVAN to the file structure inside versionTempDirectory
     * 
     */
    protected bool downloadFile(double version, string file, string md5)
    {
      //Basic Download Fault Tolerance
      string tempdir = Config.path() + Config.get("Application", "versionTempDirectory", tempDirectory);
      string filePath = tempdir + Path.DirectorySeparatorChar + file;

      if (!isInsideDirectory(tempdir, filePath))
      {
        Debug.writeLine("File '" + file + "' lies outside of the temp directory.", ErrorLevel.Warning);
        return false;
      }

      FileInfo fi = new FileInfo(filePath);
      string tempFileMD5;

      if (fi.Exists)
      {
        tempFileMD5 = SyriRel.MD5.getMD5HashOfFile(filePath);
        if (tempFileMD5 == md5)
        {
          Debug.writeLine("File '" + file + "' sucessfully downloaded previously.");
          return true;
        }
      }

      Dictionary<string, string> parameters = new Dictionary<string, string>();
      parameters.Add("action", "getVersionFile");
      parameters.Add("version", version.ToString());
      parameters.Add("file", file);

      string responseString = Network.post(Config.get("Application", "updateUrl", ""), parameters);

      //Decode B64
      byte[] compressed = Convert.FromBase64String(responseString);

      byte[] data = uncompressGZ(compressed);

      tempFileMD5 = SyriRel.MD5.getMD5Hash(data);

      //compare MD5
      if (md5 != tempFileMD5)
      {
        Debug.writeLine("File '" + file + "' downloaded with bad MD5.", ErrorLevel.Warning);
        return false;
      }

      //Write File
      try
      {
        checkTempDirectory();
        fi.Directory.Create();
        BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create));
        writer.Write(data);
        writer.Close();
      }
      catch (Exception e)
      {
        Debug.writeLine("File '" + file + "' failed being written: " + e.ToString(), ErrorLevel.Error);
        return false;
      }

      Debug.writeLine("File '" + file + "' has been sucessfully downloaded");

      return true;
    }


    private static bool isInsideDirectory(string directory, string path)
    {
      string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(path);
      return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /*
     * Download EVVOVAN
     * if it fails just retry
     */
    protected bool downloadEVVOVANUpdate(double version)
    {

      bool ret = true;

      try
      {

        Debug.writeLine("Getting list of files to download");

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("action", "getVersionFiles");
        parameters.Add("version", version.ToString());

        string responseString = Network.post(Config.get("Application", "updateUrl", ""), parameters);

        List<string> files = responseString.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

        //process
        foreach (string line in files)
        {
          List<string> components = line.Split('|').ToList();
          ret &= downloadFile(version, components[0], components[1]);
        }

      }
      catch (Exception e)
      {
        Debug.writeLine("Error while downloading update: "+e.ToString(), ErrorLevel.Error);
        return false;
      }
      return ret;
    }

    /*
     * Will move all contents from the versionDirectory to a temp directory - just in case
     * Will move all tempDirectory contents to the versionDirectory
     * this essentially replaces the running environment to the new version
     *
     * This function will pause with a Sleep(10000) upon failure to propagate the miss
     */
    protected bool swapEVVOVANVersion()
    {
      DirectoryInfo undoInfo = null;

      string tempdir = Config.path() + Config.get("Application", "versionTempDirectory", tempDirectory);
      string dir = Config.path() + Config.get("Application", "versionDirectory", versionDirectory);
      string movedDir = dir + ".OLD (" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.FFFFFFF") + ")";

      //Try to copy config files
      try
      {
        DirectoryInfo root = new DirectoryInfo(dir);
        List<FileInfo> configFiles = root.GetFiles("*.cnf").ToList();
        foreach (FileInfo file in configFiles)
        {
          file.CopyTo(tempdir + Path.DirectorySeparatorChar + file.Name, true);
        }
      }
      catch (Exception e)
      {
        Debug.writeLine("FATAL ERROR: Unable to move old config files " + e.ToString(), ErrorLevel.FatalError);
        throw new Exception("FATAL ERROR CHECK LOGS");
      }

      //Exists?
      DirectoryInfo curDir = new DirectoryInfo(dir);
      if (!curDir.Exists)
      {
        Debug.writeLine("Failed locating runner directory '" + curDir.FullName + "'", ErrorLevel.Error);
        return false;
      }

      //Exists?
      DirectoryInfo tempInfo = new DirectoryInfo(tempdir);
      if (!tempInfo.Exists)
      {
        Debug.writeLine("Failed locating temp directory '" + tempInfo.FullName + "'", ErrorLevel.Error);
        return false;
      }

      //Move Current To OLD
      try
      {
        curDir.MoveTo(movedDir);
      }
      catch (Exception e)
      {
        Debug.writeLine("Failed moving runner directory to temp directory'" + curDir.FullName + "' to '" + movedDir + "' " + e.ToString(), ErrorLevel.Error);
        System.Threading.Thread.Sleep(10000);
        return false;
      }

      //Move New To Current
      try
      {
        tempInfo.MoveTo(dir);
      }
      catch (Exception e)
      {
        Debug.writeLine("Failed moving runnder directory to temp directory'" + tempInfo.FullName + "' to '" + dir + "' " + e.ToString(), ErrorLevel.Error);

        //else attempt to undo
        try
        {
          undoInfo = new DirectoryInfo(movedDir);
          Debug.writeLine("Attempting to undo update '" + undoInfo.FullName + "' to '" + dir + "' ", ErrorLevel.Error);
          undoInfo.MoveTo(dir);
        }
        catch (Exception e2)
        {
          Debug.writeLine("FATAL ERROR: Undo update failed " + e2.ToString(), ErrorLevel.FatalError);
          throw new Exception("FATAL ERROR CHECK LOGS");
        }

        return false;
      }

      return true;
    }

    public bool hasRunOnce()
    {
      return hasRunOneCycle;
    }

    public void process()
    {
      do
      {
        try
        {
          Config.read();

          double serverVersion = getLatestVersion();
          double currentVersion = getVersion();

          Debug.writeLine("Update Version Check (Current,Latest): '" + currentVersion + "'  '" + serverVersion + "'");


          if (serverVersion > currentVersion)
          {
            Debug.writeLine("Beginning Update");
            //Try to download the changes
            if (downloadEVVOVANUpdate(serverVersion))
            {
              //We have to shutdown our sibling programs
              //we should release our current program
              if (launcher != null)
                launcher.stopProcess();   

              try
              {
                swapEVVOVANVersion();
              }
              finally
              {
                if (launcher != null)
                  launcher.startProcess(true);
              }
            }

          }

          hasRunOneCycle = true;
        }
        catch (Exception e)
        {
          Debug.writeLine("Update process has failed: " + e.ToString(), ErrorLevel.Error);
        }

        //Sleep
        System.Threading.Thread.Sleep(Config.get("Update","sleepInterval", sleepInterval));     

      } while (isActive);
    }



  }
}
