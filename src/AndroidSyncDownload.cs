/*
 * Polls a server for sync orders, saves each download to the temp folder, checks it with a
 * server-side SHA1 verification, and moves accepted files into a target directory. StartDownload
 * runs the loop in DwndFile. DwndFile passes each response that is not a status code to
 * VerifyDownload. VerifyDownload calls AddToDbf, which appends a record to the DBF table, only
 * after the file has been moved.
 */
using System;

namespace ElbeTor
{
    class AndroidSyncDownload
    {
        private DbfFile dbf;
        private string dbf_name = "", cpath = "", nid = "", sid = "",tDir = "",tempPath = "";

        public AndroidSyncDownload(string dbname, string cmppath, string nodeid, string syncid, string target_dir)
        {
            dbf = new DbfFile();
            dbf_name = dbname;
            cpath = cmppath;
            nid = nodeid;
            sid = syncid;
            if (!System.IO.Directory.Exists(target_dir))
            {
                System.IO.Directory.CreateDirectory(target_dir);
            }
            tDir = target_dir;
            // Downloads wait in the directory named by the "temp" environment variable until they
            // are moved into tDir.
            tempPath = System.Environment.GetEnvironmentVariable("temp");
        }

        public void Destroy()
        {
            try
            {
                dbf = null;
            }
            catch
            {
            }
        }

        public void StartDownload()
        {
            DwndFile();
        }

        private void DwndFile()
        {
            while (true)
            {
                string filename = "";
                try
                {
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        // A dash-free upper-case GUID gives each pass a unique base name, used for
                        // the temp zip, the moved zip and the DBF record.
                        filename = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
                        wc.DownloadFile(GlobalClass._url + "downloadorder.php?NID=" + nid + "&SYNCID=" + sid + "&NTYPE=PC&IMEI=0", System.IO.Path.Combine(tempPath, filename + ".zip"));
                        // The download is read back as text so that short status replies can be
                        // recognised; any of these four codes stops polling once the temp file is
                        // deleted.
                        string answer = System.IO.File.ReadAllText(System.IO.Path.Combine(tempPath, filename + ".zip")).Trim();
                        if (answer == "000" || answer == "444" || answer == "888" || answer == "001")
                        {
                            if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, filename + ".zip")))
                            {
                                System.IO.File.Delete(System.IO.Path.Combine(tempPath, filename + ".zip"));
                            }
                            break;
                        }
                        else
                        {
                            // verify and update
                            VerifyDownload(filename);
                        }
                        
                        // Waits five seconds between requests; an exception ends the loop.
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                catch
                {
                    // On any failure, the partly written temp file is removed, if one exists,
                    // before the loop ends.
                    if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, filename + ".zip")))
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(tempPath, filename + ".zip"));
                    }
                    break;
                }
            }
        }

        private void VerifyDownload(string filename)
        {
            try
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, filename + ".zip")))
                {
                    string verify = MR.HttpPOST(GlobalClass._durl + "verifydwndorder.php", "NID~C~" + nid + "~R~SYNCID~C~" + sid + "~R~SHA1~C~" + MR.GetFileHash(System.IO.Path.Combine(tempPath, filename + ".zip")), "", "");
                    // The reply is checked from index 5. For example, if characters 5 to 7 are
                    // "111", it passes, and its fields are read from index 11 on, split on "~C~".
                    if (verify.Substring(5).StartsWith("111"))
                    {
                        string[] rdata = verify.Substring(11).Split(new string[] { "~C~" }, StringSplitOptions.None);
                        // Only exactly 11 fields are accepted, one for each column AddToDbf fills
                        // from them. Any other count leaves the file in the temp folder.
                        if (rdata.Length == 11)
                        {
                            System.IO.File.Move(System.IO.Path.Combine(tempPath, filename + ".zip"), System.IO.Path.Combine(tDir, filename + ".zip"));
                            AddToDbf(rdata, filename);
                        }
                    }
                    else
                    {
                        // A failed verification discards the temp file, and errors from the delete
                        // are ignored.
                        try
                        {
                            System.IO.File.Delete(System.IO.Path.Combine(tempPath, filename + ".zip"));
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the existing DBF, fills columns 0 to 10 from the verification fields and column 11
        /// with the file's base name, then writes one record. Errors are swallowed.
        /// </summary>
        private void AddToDbf(string[] rdata, string flname)
        {
            try
            {
                dbf.Open(System.IO.Path.Combine(cpath,dbf_name), System.IO.FileMode.Open);               
                DbfRecord rec = new DbfRecord(dbf.Header);
                for (int i = 0; i < 11; i++)
                {
                    rec[i] = rdata[i];
                }
                rec[11] = flname;
                dbf.Write(rec);
            }
            catch {}
            finally
            {
                // Closing in finally releases the table whether or not the write succeeded.
                dbf.Close();
            }
        }
    }
}
