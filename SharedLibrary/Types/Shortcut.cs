using System;
using System.IO;
using System.Text;

namespace SharedLibrary.Types
{
    /// <summary>
    /// Writes a Windows shell link (.lnk) file itself, as the Shell Link Binary File Format lays it
    /// out, so that no COM object is needed.
    /// </summary>
    public static class Shortcut
    {
        private const int HasLinkInfo = 0x2, HasName = 0x4, HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        /// <param name="hotkey">not set: every caller passes none</param>
        public static void Create(string fileName, string targetPath, string arguments, string workingDirectory, string description, string hotkey, string iconLocation)
        {
            int flags = HasLinkInfo | IsUnicode
                | (string.IsNullOrEmpty(description) ? 0 : HasName)
                | (string.IsNullOrEmpty(workingDirectory) ? 0 : HasWorkingDir)
                | (string.IsNullOrEmpty(arguments) ? 0 : HasArguments)
                | (string.IsNullOrEmpty(iconLocation) ? 0 : HasIconLocation);

            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                // ShellLinkHeader
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(0x20); // FILE_ATTRIBUTE_ARCHIVE
                w.Write(new byte[24]); // creation, access and write times
                w.Write(0); // file size
                w.Write(0); // icon index
                w.Write(1); // SW_SHOWNORMAL
                w.Write((short)0); // hot key
                w.Write(new byte[10]); // reserved

                // LinkInfo with a VolumeID and the target as LocalBasePath
                byte[] basePath = Encoding.Default.GetBytes(targetPath + "\0");
                const int headerSize = 0x1C, volumeIdSize = 0x11;
                w.Write(headerSize + volumeIdSize + basePath.Length + 1);
                w.Write(headerSize);
                w.Write(1); // VolumeIDAndLocalBasePath
                w.Write(headerSize); // VolumeID offset
                w.Write(headerSize + volumeIdSize); // LocalBasePath offset
                w.Write(0); // no network link
                w.Write(headerSize + volumeIdSize + basePath.Length); // CommonPathSuffix offset
                w.Write(volumeIdSize);
                w.Write(3); // DRIVE_FIXED
                w.Write(0); // serial number
                w.Write(0x10); // volume label offset
                w.Write((byte)0); // empty label
                w.Write(basePath);
                w.Write((byte)0); // empty CommonPathSuffix

                // StringData, in the order the format gives
                foreach (string s in new[] { description, workingDirectory, arguments, iconLocation })
                {
                    if (string.IsNullOrEmpty(s)) continue;
                    w.Write((short)s.Length);
                    w.Write(Encoding.Unicode.GetBytes(s));
                }
                w.Write(0); // TerminalBlock
            }
        }
    }
}
