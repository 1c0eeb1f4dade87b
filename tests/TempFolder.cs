/*
 * Creates a unique temporary directory per instance, writes named test files into it, returns
 * their full paths, and deletes the whole tree on Dispose.
 */
using System;
using System.IO;
using System.Text;

namespace Lorrono.API.Filter.Tests
{
    /// <summary>
    /// A folder of test files, deleted at the end of the test.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory adds a random suffix, so parallel tests get separate directories.
        /// </summary>
        public string Path { get; } = Directory.CreateTempSubdirectory("filter-test-").FullName;

        public string Write(string name, string text)
        {
            // GetBytes writes no byte-order mark, so the file holds exactly the UTF-8 bytes of the
            // text.
            return Write(name, Encoding.UTF8.GetBytes(text));
        }

        public string Write(string name, byte[] bytes)
        {
            // The Path property hides System.IO.Path inside this class, which is why the type name
            // is written in full.
            string file = System.IO.Path.Combine(Path, name);
            System.IO.File.WriteAllBytes(file, bytes);
            return file;
        }

        public string File(string name)
        {
            // Only builds the path and creates nothing, so it suits output targets and
            // missing-file cases.
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            // The recursive delete also removes subdirectories, such as the extract "out/folder".
            Directory.Delete(Path, true);
        }
    }
}
