using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SyriRel{
    public class Storage{

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct WIN32_FIND_DATAW
        {
            public FileAttributes dwFileAttributes;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwReserved0;
            public int dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern IntPtr FindFirstFileW(String lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        protected static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll")] 
        protected static extern bool FindClose(IntPtr hFindFile);

        public static List<String> getDriveList()
        {
            List<String> drives = new List<string>();

            DriveInfo[] driveInfos = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo driveInfo in driveInfos)
            {
                System.IO.DriveType type = driveInfo.DriveType;

                // only fixed drives are listed
                if (type != DriveType.Fixed)
                {
                    continue;
                }

                drives.Add(driveInfo.RootDirectory.FullName);
            }

            return drives;
        }

        /// <summary>
        /// findExact finds exact filename/directory matches
        /// </summary>
        /// <param name="directory">The directory we are searching in</param>
        /// <param name="name">The name of the file or directory we are searching for</param>
        /// <returns>A list of results that the search term will match (eg, c:\searchDirectory\name\)</returns>
        public static List<String> findExact(String directory, String name)
        {
            List<String> directories = recursiveDirectoryScan(directory, true);
            List<String> matches = new List<String>();

            if (name.EndsWith("\\")) name = name.Substring(0, name.Length - 1);
            foreach (String check in directories){
                if (check.EndsWith("\\" + name, StringComparison.InvariantCultureIgnoreCase) || check.EndsWith("/" + name, StringComparison.InvariantCultureIgnoreCase)) matches.Add(check);
            }
            return matches;
        }

        /// <summary>
        /// creates a list of all the directories that we can see.
        /// </summary>
        /// <param name="directory">the path to the root directory for our search</param>
        /// <returns>A list of all the files and directories we can find in the path</returns>
        protected static List<String> recursiveDirectoryScan(String directory, Boolean directoriesOnly){
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            WIN32_FIND_DATAW findData;
            IntPtr findHandle = INVALID_HANDLE_VALUE;
            List<String> result = new List<string>();

            try
            {
                findHandle = FindFirstFileW(directory + @"\*", out findData);
                if (findHandle != INVALID_HANDLE_VALUE)
                {
                    do
                    {
                        if (findData.cFileName == "." || findData.cFileName == "..")
                            continue;

                        String fullpath = directory + (directory.EndsWith("\\") || directory.EndsWith("/") ? "" : "\\") + findData.cFileName;
                        bool isDir = (findData.dwFileAttributes & FileAttributes.Directory) != 0;

                        if (directoriesOnly)
                        {
                            if (isDir) result.Add(fullpath);
                        }
                        else
                        {
                            result.Add(fullpath);
                        }

                        if (isDir) result.AddRange(recursiveDirectoryScan(fullpath, directoriesOnly));
                    }
                    while (FindNextFile(findHandle, out findData));
                }
            }
            finally
            {
                if (findHandle != INVALID_HANDLE_VALUE) FindClose(findHandle);
            }
            return result;
        }

        public static String getTemporaryDirectory()
        {
            String tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }


        // Add the access control entry to the directory.
        /// <summary>
        /// For given path in the filesystem, it will force everyone to have access
        /// We can also attach this system to the class which when subclassed could ahve access rights attached
        /// </summary>
        /// <param name="path">directory to forcibly allow access to</param>
        /// <returns>true if the access rule was applied, false otherwise</returns>
        public static Boolean setEveryoneAccess(String path){
            try
            {
                DirectorySecurity dSecurity = Directory.GetAccessControl(path);
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                FileSystemRights rights = FileSystemRights.FullControl;
                InheritanceFlags iFlags = InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit;
                dSecurity.AddAccessRule(new FileSystemAccessRule(everyone, rights, iFlags, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, dSecurity);
            }
            catch (System.Exception e)
            {
                Debug.writeLine("Failed setting everyone access on '" + path + "'", ErrorLevel.Warning, ErrorType.AccessRights, e);
                return false;
            }

            return true;
        }

        //overloaded set access.
        public static Boolean setEveryoneAccess(DirectoryInfo directory)
        {
            String path = directory.FullName;
            return setEveryoneAccess( path );
        }

    }
}
