// Stand-in for the MediaDescriptor of Encore's media controller (Encore.MediaController.Common), which no
// package registry serves: written from Encore's callers.
namespace Encore.MediaController.Common
{
    /// <summary>
    /// A medium in a reader of the workstation: how it travels and which reader holds it.
    /// </summary>
    public class MediaDescriptor
    {
        public MCTransportTypes TransportMedia { get; set; }

        /// <summary>The reader (a sub-folder of ENCORE_MEDIA) that holds the medium.</summary>
        public string ReaderName { get; set; }
    }
}
