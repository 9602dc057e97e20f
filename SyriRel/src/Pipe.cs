using System;
using System.IO;
using System.Threading;

namespace SyriRel {
    /// <summary>
    /// Pipe class for occasional single communication between executables
    /// It's written to a file and the read is conducted then the file is deleted.
    /// concurrenct access is someone blows up and its not great for high throughput.
    /// Could be used for circular buffers, but its probably better to go with sockets if you really need that.
    /// </summary>
    public class Pipe{

        /// <summary>
        /// define some sleeps
        /// </summary>
        protected int sleepInterval = 750;

        //just relative path
        protected System.String communicationFilename = "";

        public Pipe(System.String communicationFilename)
        {
            Debug.writeLine("Communication Pipe being setup '" + communicationFilename + "' ", ErrorLevel.Information, ErrorType.AccessRights);
            this.communicationFilename = communicationFilename;

            // provide this so we can use a shared base configuration to set more than one pipe class up
            // base configuration may not use a domain at all or may not conduct any such pipe sharing
            sleepInterval = Config.get("Pipe", "sleepInterval", sleepInterval);
        }

        /// <summary>
        /// used to read the contents of the communication pipe
        /// </summary>
        /// <returns>strings returned are either "x" or "z" in the case or problems,
        /// or actual content in the file (which would ordinarily be a number)</returns>
        public string read() {
            Debug.writeLine("Attempting to read pipe '"+communicationFilename+"'",ErrorLevel.Information,ErrorType.AccessRights);
        
            System.IO.FileInfo input = new System.IO.FileInfo(communicationFilename);

            if (input.Exists)
            {
                try
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(new System.IO.FileStream(communicationFilename, System.IO.FileMode.Open ));
                    System.String content = file.ReadToEnd();
                    file.Close();
                    Debug.writeLine("Successfully read pipe '"+communicationFilename+"'",ErrorLevel.Information,ErrorType.AccessRights);
                    delete();
                    Debug.writeLine("Successfully deleted pipe '" + communicationFilename + "'", ErrorLevel.Information, ErrorType.AccessRights); 
                    return content;
                }
                catch (System.Exception e)
                {
                    Debug.writeLine("Failed reading pipe '" + communicationFilename + "'", ErrorLevel.Notice, ErrorType.AccessRights, e); 
                    return "z";
                }

            }
            else {
                return "x";
            }

        }

        public void write(System.String str) {
            System.IO.FileInfo checker;
            // the bandwidth monitor tool doesn't clean up the files it creates, absence of this file indicates
            // it has actually done something to read and delete the file otherwise it will just wait
            while (true)
            {
                checker = new System.IO.FileInfo(communicationFilename);
                if (checker.Exists)
                {
                    // if it exists we would accidentally overwrite its hence just sleepin a moment before trying again
                    System.Threading.Thread.Sleep(sleepInterval);
                }
                else
                {
                    // our break off point, no longer want to go around this again
                    break;
                }
            }

            //flip to cuddly kitten mode, we cannot have this executable end because the sleep is too small in the 
            // above segment of code
            while (true)
            {
                try
                {
                    System.IO.StreamWriter file = new System.IO.StreamWriter(new System.IO.FileStream(communicationFilename, System.IO.FileMode.CreateNew));
                    file.Write(str);
                    file.Close();
                    Debug.writeLine("Writing to pipe '" + str + "'", ErrorLevel.Notice, ErrorType.AccessRights); 
                    break;
                }
                catch (System.Exception e)
                {
                    System.Threading.Thread.Sleep(sleepInterval);
                    // infinite loop until there is a success situation
                }
            }
        }

        /// <summary>
        /// Removes the pipe from the directory structure.
        /// </summary>
        public void delete(){
            Debug.writeLine("Communication pipe '" + communicationFilename + "' is being deleted.", ErrorLevel.Notice, ErrorType.AccessRights); 
            //now remove file signals end
            System.IO.FileInfo input = new System.IO.FileInfo(communicationFilename);
            
            if (input.Exists)
            {
                input.Delete();
            }
        }
    }
}
