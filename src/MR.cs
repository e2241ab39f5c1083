/*
 * Sends encoded key-value text to a URL as a form POST and returns the reply, and gives a file's
 * SHA-1 as hex.
 */
using System;

namespace ElbeTor
{
    static class MR
    {
        public static string HttpPOST(string url, string data, string unused1, string unused2)
        {
            System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
            // Splitting "a~C~1~R~b~C~2" gives a=1 and b=2, and a pair lacking ~C~ throws when
            // kv[1] is read.
            foreach (string pair in data.Split(new string[] { "~R~" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new string[] { "~C~" }, StringSplitOptions.None);
                form.Add(kv[0], kv[1]);
            }
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                return System.Text.Encoding.UTF8.GetString(wc.UploadValues(url, form));
            }
        }

        public static string GetFileHash(string path)
        {
            // Hashes the whole file read into memory; the result is 40 uppercase hex digits.
            return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.IO.File.ReadAllBytes(path)));
        }
    }
}
