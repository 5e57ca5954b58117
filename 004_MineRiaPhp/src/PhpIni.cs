/*
 * Holds a process-wide charset name, iso-8859-1 until set, used by the string helpers.
 */
namespace MineRia.Php
{
    public static class PhpIni
    {
        static PhpIni()
        {
            default_charset = "iso-8859-1";
        }

        public static string default_charset
        {
            get;
            set;
        }
    }
}
