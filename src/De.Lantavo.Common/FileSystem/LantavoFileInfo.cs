using System;
using System.IO;

namespace De.Lantavo.Common.FileSystem
{
    public class LantavoFileInfo
    {
        private readonly string _path;

        public LantavoFileInfo(string path)
        {
            _path = path;
        }

        /// <summary>
        ///     Gets the size of the file in bytes.
        /// </summary>
        public long Size
        {
            get { return new FileInfo(_path).Length; }
        }
    }
}
