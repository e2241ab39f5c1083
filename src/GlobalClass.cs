/*
 * Holds two shared strings, set by Main from its first two arguments.
 */
namespace ElbeTor
{
    static class GlobalClass
    {
        public static string _url = "";
        public static string _durl = "";
    }
}
