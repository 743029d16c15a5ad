// Stand-in for the card readers of Encore's media controller (Encore.MediaController.Common), a device driver
// no package registry serves. Each sub-folder of the folder named by the setting ENCORE_MEDIA is a reader
// holding its medium; the files in that sub-folder are the medium's content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Encore.MediaController.Common
{
    /// <summary>
    /// The card readers of the workstation.
    /// </summary>
    public static class MediaReaders
    {
        /// <summary>The folder of the descriptor's reader; null when there is no such reader.</summary>
        private static string ReaderFolder(MediaDescriptor media)
        {
            string root = Environment.GetEnvironmentVariable("ENCORE_MEDIA");
            if (string.IsNullOrEmpty(root) || media == null || string.IsNullOrEmpty(media.ReaderName) || !Directory.Exists(Path.Combine(root, media.ReaderName)))
            {
                return null;
            }
            return Path.Combine(root, media.ReaderName);
        }

        /// <summary>The readers present, each as a USB medium named by its folder.</summary>
        public static List<MediaDescriptor> List()
        {
            string root = Environment.GetEnvironmentVariable("ENCORE_MEDIA");
            return string.IsNullOrEmpty(root) || !Directory.Exists(root) ? new List<MediaDescriptor>()
                : Directory.GetDirectories(root).OrderBy(d => d).Select(d => new MediaDescriptor { ReaderName = Path.GetFileName(d), TransportMedia = MCTransportTypes.USB }).ToList();
        }

        /// <summary>
        /// Writes a file to the medium of the descriptor's reader; NoMedia when there is no such reader.
        /// </summary>
        public static MediaControllerStatus Write(MediaDescriptor media, string fileName, byte[] content)
        {
            string folder = ReaderFolder(media);
            if (folder == null)
            {
                return MediaControllerStatus.NoMedia;
            }
            try
            {
                File.WriteAllBytes(Path.Combine(folder, fileName), content);
                return MediaControllerStatus.Succeeded;
            }
            catch (IOException)
            {
                return MediaControllerStatus.Failed;
            }
        }

        /// <summary>Reads a file of the medium; null when the reader or the file is missing.</summary>
        public static byte[] Read(MediaDescriptor media, string fileName)
        {
            string folder = ReaderFolder(media);
            return folder != null && File.Exists(Path.Combine(folder, fileName)) ? File.ReadAllBytes(Path.Combine(folder, fileName)) : null;
        }

        /// <summary>True when the medium holds no file; NoMedia when there is no such reader.</summary>
        public static MediaControllerStatus IsEmpty(MediaDescriptor media, out bool isEmpty)
        {
            string folder = ReaderFolder(media);
            isEmpty = folder == null || Directory.GetFiles(folder).Length == 0;
            return folder == null ? MediaControllerStatus.NoMedia : MediaControllerStatus.Succeeded;
        }

        /// <summary>Deletes the named files of the medium, or all of them when none are named.</summary>
        public static MediaControllerStatus Delete(MediaDescriptor media, params string[] fileNames)
        {
            string folder = ReaderFolder(media);
            if (folder == null)
            {
                return MediaControllerStatus.NoMedia;
            }
            foreach (string file in Directory.GetFiles(folder).Where(f => fileNames.Length == 0 || fileNames.Contains(Path.GetFileName(f))))
            {
                File.Delete(file);
            }
            return MediaControllerStatus.Succeeded;
        }
    }
}
