/*
 * Finds the numbered header files of a backup folder and reads them with HeaderContentReader, each
 * paired with the content file of the same number. A header file's place in the sorted array is
 * the Index stored in each IHeaderIndexData. InitialiseHashRepository writes those indexes into a
 * repository, and GetContentReader later uses them to reopen the same file. One reader is kept
 * open between GetContentReader calls and is released by Dispose or by a switch to another file.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Communication.BackupLocal
{
    public class ContentFinder : IDisposable
    {
        private readonly IFileSystem _filesystem;
        private HeaderContentReader _headerContentReader;
        /// <summary>
        /// Sorted header paths; an array position is the Index recorded in the entries read from
        /// that file.
        /// </summary>
        private readonly string[] _headerFiles;
        /// <summary>
        /// -1 means no file has been opened by GetContentReader yet.
        /// </summary>
        private int _currentIndex = -1;
        private byte _headerVersion;

        public ContentFinder(IFileSystem filesystem, string path, byte headerVersion)
        {
            _headerVersion = headerVersion;
            _filesystem = filesystem;
            try
            {
                // Keeps only names ending in "header_" plus digits, ignoring case, so "header_12"
                // passes and "header_12.bak" does not.
                _headerFiles = _filesystem.Directory.GetFiles(path, "header_*")
               .Where(p => Regex.IsMatch(p, "header_[0-9]+$", RegexOptions.IgnoreCase)).ToArray();
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing folder leaves the list empty, so every other method reads nothing.
                _headerFiles = new string[0];
            }
            // Shorter paths sort first, and equal lengths fall back to path comparison, giving
            // numeric order within one folder: "header_2" before "header_10".
            Array.Sort(_headerFiles, (a, b) => a.Length == b.Length ? StringExtensions.PathCompare(a, b) : a.Length < b.Length ? -1 : 1);
        }
        
        /// <summary>
        /// Opens each header file in sorted order and adds all its entries tagged with that file's
        /// array index. hashLength must equal the length used in the files, or records are split at
        /// the wrong places.
        /// </summary>
        public void InitialiseHashRepository(IHashDataRepository<IHeaderIndexData> repo,int hashLength)
        {
            for (int i = 0; i < _headerFiles.Length; i++)
            {
                using (var reader = new HeaderContentReader(_headerVersion,_filesystem))
                {
                    reader.Open( _headerFiles[i] , BackupLocalHelper.GetContentFileName(_headerFiles[i]));
                    repo.AddRange(reader.ReadHeaderValues(i, hashLength));
                }
            }
        }

        /// <summary>
        /// Reuses the open reader when the entry's file index matches the last call. Otherwise it
        /// disposes that reader and opens the file at the new index. The returned reader is
        /// positioned at the entry's offset and stays owned by this finder.
        /// </summary>
        public HeaderContentReader GetContentReader(IHeaderIndexData hdrData)
        {
            if (_currentIndex != hdrData.Index && _headerContentReader != null)
            {
                _headerContentReader.Dispose();
                _headerContentReader = null;
            }
            // Set before the null check so a newly created reader opens the requested file.
            _currentIndex = hdrData.Index;
            if ( _headerContentReader == null)
            {
                _headerContentReader = new HeaderContentReader(_headerVersion,_filesystem);
                _headerContentReader.Open(_headerFiles[_currentIndex], BackupLocalHelper.GetContentFileName(_headerFiles[_currentIndex]));
            }
            _headerContentReader.Seek(hdrData);
            return _headerContentReader;
        }

        /// <summary>
        /// Lazily yields hashes from every header file in sorted order. Each file is closed once
        /// its hashes are read or when the caller stops enumerating.
        /// </summary>
        public IEnumerable<byte[]> ReadReferential(int length)
        {
            foreach (var headerFile in _headerFiles)
            {
                using (var headerContentReader = new HeaderContentReader(_headerVersion,_filesystem))
                {
                    headerContentReader.Open(headerFile, BackupLocalHelper.GetContentFileName(headerFile));
                    foreach (var referential in headerContentReader.ReadReferential(length))
                    {
                        yield return referential;
                    }
                }
            }
        }

        /// <summary>
        /// Releases only the cached reader; the other methods close their readers in their own
        /// using blocks.
        /// </summary>
        public void Dispose()
        {
            if (_headerContentReader!=null)
            {
                _headerContentReader.Dispose();
                _headerContentReader = null;
            }
        }
    }
}
