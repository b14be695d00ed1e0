using System.IO;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>Creates an empty temporary file on the server and returns its name.</summary>
        string CreateTemporaryFile();

        void SaveFileFromStreamAppend(MemoryStream stream, string folder, string fileName);

        long GetFileLength(string fileName);

        /// <summary>Moves a resource saved to a temporary file into the server's resource store.</summary>
        void SaveResourceFromFileStream(string folder, string fileName);
    }
}
