/*
 * Stores, loads and deletes serialized card games in the application's isolated user store, one
 * file per save name. Each public method opens its own store handle and disposes it when done.
 * Every save name maps to a file name ending in the save extension, so a game saved under a name
 * is read and removed under that same name. Reads catch and trace any exception and report
 * failure, while writes and deletes let exceptions reach the caller.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using NorreTo.Diagnostics;
using NorreTo.Serialization.PortableBinary;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Class SaveManager.
    /// </summary>
    public sealed class SaveManager
    {
        /// <summary>
        /// The one-and-only instance of <see cref="SaveManager"/>.
        /// </summary>
        public static readonly SaveManager Instance = new SaveManager();

        /// <summary>
        /// Appended to save names that lack it, and used as the wildcard in RemoveAll, so only
        /// files with this ending are deleted there.
        /// </summary>
        private const string SaveExtension = ".save";

        private SaveManager()
        {
        }

        private IsolatedStorageFile GetIsolatedStorageFile()
        {
            // Each call returns a new store object, which every caller wraps in a using block.
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        /// <summary>
        /// Tries to read game from storage.
        /// </summary>
        /// <param name="saveName">The save name.</param>
        /// <param name="game">The game.</param>
        /// <returns><c>true</c> if there was game stored under the save name, <c>false</c> otherwise.</returns>
        public bool TryReadGame(string saveName, out CardGame game)
        {
            // The result stays false and the game null unless a non-null game is read. Any
            // exception also leaves both at these values.
            bool read = false;
            game = null;
            try
            {
                var filename = GetSaveFilename(saveName);

                using (var storage = GetIsolatedStorageFile())
                {
                    if (storage.FileExists(filename))
                    {
                        // Open mode is enough because the file's existence was checked just above.
                        using (var stream = storage.OpenFile(filename, FileMode.Open))
                        {
                            var reader = new PortableBinaryObjectReader(stream);
                            var gameReader = new CardGameReaderWriter { };
                            game = gameReader.ReadFrom(reader);
                            if (game != null)
                                read = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so the caller only sees false.
                Trace.Write(TraceFilter.Instance.GetFilterId("CFG", "ERR"), ex);
            }
            return read;
        }

        /// <summary>
        /// Saves the game.
        /// </summary>
        /// <param name="saveName">The save name.</param>
        /// <param name="game">The game.</param>
        public void SaveGame(string saveName, CardGame game)
        {
            var filename = GetSaveFilename(saveName);
            using (var storage = GetIsolatedStorageFile())
            {
                // Create mode truncates an existing save of the same name, so the earlier game is
                // fully replaced.
                using (var stream = storage.OpenFile(filename, FileMode.Create))
                {
                    var gameWriter = new CardGameReaderWriter();
                    var writer = new PortableBinaryObjectWriter(stream);
                    gameWriter.WriteTo(game, writer, true);
                }
            }
        }

        /// <summary>
        /// Removes the game.
        /// </summary>
        /// <param name="saveName">The save name.</param>
        public void RemoveGame(string saveName)
        {
            var filename = GetSaveFilename(saveName);

            using (var storage = GetIsolatedStorageFile())
            {
                // Removing a name that has no file does nothing.
                if (storage.FileExists(filename))
                    storage.DeleteFile(filename);
            }
        }

        /// <summary>
        /// Removes all saves.
        /// </summary>
        public void RemoveAll()
        {
            using (var storage = GetIsolatedStorageFile())
            {
                // Only file names matching the extension pattern are listed, so other files in the
                // store are kept.
                foreach (var filename in storage.GetFileNames($"*{SaveExtension}"))
                    storage.DeleteFile(filename);
            }
        }

        private static string GetSaveFilename(string saveName)
        {
            var filename = saveName;
            // For example, "daily" becomes "daily.save", while "Daily.SAVE" is kept as is because
            // the comparison ignores case.
            if (!filename.EndsWith(SaveExtension, StringComparison.OrdinalIgnoreCase))
                filename += SaveExtension;
            return filename;
        }
    }
}
