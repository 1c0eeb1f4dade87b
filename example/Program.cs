/*
 * Checks the arguments, opens a filter session for the chosen output charset, prints the detected
 * class and format of the input, then filters its text into memory and decodes it for the console.
 */
using System;
using System.IO;
using Lorrono.API.Filter;

namespace Lorrono.API.Filter.Example
{
    /// <summary>
    /// Prints the format of a document, then its text in the given output charset.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example <input file> [output charset name, e.g. KVCS_UTF8]");
                // Exit code 2 marks a usage error; a completed run returns 0.
                return 2;
            }

            // Without a second argument, the output is KVCS_UTF8.
            string charset = (args.Length > 1) ? args[1] : "KVCS_UTF8";
            using (Filter filter = new Filter(charset, 0x10008000u))
            {
                DocFormatInfo info = filter.GetDocFormatInfo(args[0]);
                Console.WriteLine("Class: " + info.DocumentClassEN + ", format: " + info.DocumentFormatEN);

                MemoryStream text = new MemoryStream();
                filter.DoFilter(args[0], text);
                // Decoding goes by the filter's reported target charset, not by the argument
                // string.
                Console.WriteLine(DecodeText(text.ToArray(), filter.TargetCharSetEN));
            }
            return 0;
        }

        /// <summary>
        /// Decodes the filtered bytes for the console.
        /// </summary>
        private static string DecodeText(byte[] text, Charset charset)
        {
            // Both UTF-16 charsets decode as little-endian, the engine's default; KVCS_UNKNOWN and
            // any other charset fall back to UTF-8.
            switch (charset)
            {
                case Charset.KVCS_UNICODE:
                case Charset.KVCS_UTF16:
                    return System.Text.Encoding.Unicode.GetString(text);
                case Charset.KVCS_8859_1:
                    return System.Text.Encoding.Latin1.GetString(text);
                default:
                    return System.Text.Encoding.UTF8.GetString(text);
            }
        }
    }
}
