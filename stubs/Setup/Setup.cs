// Stand-in for the product's bundled setup (SE2dNestingMedia\setup.exe), which can't be had here.
// It takes the arguments the setup form passes, /exenoui APPDIR="<folder>" /qn /l*v "<log>",
// creates the install folder and writes its verbose log naming that folder.
using System;
using System.IO;

namespace SE2DNestingSetup
{
    static class Setup
    {
        static int Main(string[] args)
        {
            string strAppDir = null;
            string strLogFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("APPDIR=", StringComparison.OrdinalIgnoreCase))
                    strAppDir = args[i].Substring("APPDIR=".Length);
                else if (args[i].Equals("/l*v", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    strLogFile = args[++i];
            }
            if (strAppDir == null)
                return 1;
            Directory.CreateDirectory(strAppDir);
            if (strLogFile != null)
                File.WriteAllText(strLogFile, DateTime.Now + ": Installed 2D Nesting to " + strAppDir + Environment.NewLine);
            return 0;
        }
    }
}
