using System;
using System.IO;
using System.IO.Compression;

namespace TalbeRia
{
    /// <summary>
    /// A game's zip archive: its pack shot picture and the game data the engine loads.
    /// </summary>
    class GameArchive : IDisposable
    {
        private const string PackShotEntry = "packshot.bmp";
        private const string GameDataEntry = "game.dat";

        private ZipArchive zip;

        /// <summary>
        /// Where the game data is extracted for the engine.
        /// </summary>
        public string GamePath { get; private set; }

        /// <summary>
        /// Opens archivePath + ".zip"; throws when it is missing or is not a game archive.
        /// </summary>
        public GameArchive(string archivePath)
        {
            zip = ZipFile.OpenRead(archivePath + ".zip");
            string folder = Path.Combine(Path.GetTempPath(), "TalbeRia", Path.GetFileName(archivePath.Replace('\\', '/')));
            Directory.CreateDirectory(folder);
            GamePath = Path.Combine(folder, GameDataEntry);
            zip.GetEntry(GameDataEntry).ExtractToFile(GamePath, true);
        }

        /// <summary>
        /// A new stream over the pack shot picture, read into memory so the archive can close.
        /// </summary>
        public Stream GetPackShot()
        {
            MemoryStream packShot = new MemoryStream();
            using (Stream entry = zip.GetEntry(PackShotEntry).Open())
            {
                entry.CopyTo(packShot);
            }
            packShot.Position = 0;
            return packShot;
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }
}
