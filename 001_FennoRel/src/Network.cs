/*
 * Makes sure a drive letter points at a given network share: CheckIfCorrectDrive reads the current
 * connections through the WMI class Win32_NetworkConnection and, when needed, calls DeleteDrive
 * and Mapdrive, which each run the Windows net use command hidden and block until it exits.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace FennoRel
{
    public class Network
    {
        public static void CheckIfCorrectDrive(string localname, string remotePath)
        {
            using (var driveSearcher = new ManagementClass("Win32_NetworkConnection"))
            {
                bool mapped = false;
                var drives = driveSearcher.GetInstances();
                foreach (ManagementObject connection in drives)
                {
                    // Letters and paths compare case-insensitively; a letter already mapped to the
                    // same share is left alone, one mapped elsewhere is removed and remapped, and
                    // a letter not found is mapped after the loop.
                    if (connection["LocalName"] != null && connection["LocalName"].ToString().ToLower() == localname.ToLower())
                    {
                        mapped = true;
                        if (remotePath.ToLower() != connection["RemotePath"].ToString().ToLower())
                        {
                            DeleteDrive(localname);
                            Mapdrive(localname, remotePath);
                            return;
                        }
                    }
                }

                if (!mapped)
                    Mapdrive(localname, remotePath);
            }
        }

        public static void Mapdrive(string localname, string remotePath)
        {
            using (var procces = new Process())
            {
                procces.StartInfo.FileName = "net";
                procces.StartInfo.UseShellExecute = true;
                procces.StartInfo.CreateNoWindow = true;
                procces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Both values are quoted so a share path containing spaces stays one argument to
                // net use.
                procces.StartInfo.Arguments = "use \"" + localname + "\" \"" + remotePath + "\"";
                procces.Start();
                procces.WaitForExit();
            }
        }

        public static void DeleteDrive(string localname)
        {
            using (Process procces = new Process())
            {
                procces.StartInfo.FileName = "net";
                procces.StartInfo.UseShellExecute = true;
                procces.StartInfo.CreateNoWindow = true;
                procces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                procces.StartInfo.Arguments = "use \"" + localname + "\" /delete";
                procces.Start();
                procces.WaitForExit();
            }
        }
    }
}
