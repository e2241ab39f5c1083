/*
 * Reads exactly seven arguments, or else prints the usage line and stops; stores the first two in
 * GlobalClass, then runs one download with the other five and destroys it.
 */
using System;

namespace ElbeTor
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.WriteLine("usage: AndroidSync URL DURL DBNAME CMPPATH NODEID SYNCID TARGET_DIR");
                return;
            }
            GlobalClass._url = args[0];
            GlobalClass._durl = args[1];
            AndroidSyncDownload download = new AndroidSyncDownload(args[2], args[3], args[4], args[5], args[6]);
            download.StartDownload();
            download.Destroy();
        }
    }
}
