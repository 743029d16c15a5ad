// Stand-in for the card readers of Encore's media controller (Encore.MediaController.Common), a device driver
// no package registry serves. Each sub-folder of the folder named by the setting ENCORE_MEDIA is a reader
// holding its medium; the files in that sub-folder are the medium's content.
using System;
using System.IO;

namespace Encore.MediaController.Common
{
    /// <summary>
    /// The card readers of the workstation.
    /// </summary>
    public static class MediaReaders
    {
        /// <summary>
        /// Writes a file to the medium of the descriptor's reader; NoMedia when there is no such reader.
        /// </summary>
        public static MediaControllerStatus Write(MediaDescriptor media, string fileName, byte[] content)
        {
            string root = Environment.GetEnvironmentVariable("ENCORE_MEDIA");
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(media.ReaderName) || !Directory.Exists(Path.Combine(root, media.ReaderName)))
            {
                return MediaControllerStatus.NoMedia;
            }
            try
            {
                File.WriteAllBytes(Path.Combine(root, media.ReaderName, fileName), content);
                return MediaControllerStatus.Succeeded;
            }
            catch (IOException)
            {
                return MediaControllerStatus.Failed;
            }
        }
    }
}
