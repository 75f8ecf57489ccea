/*
 * Compresses a source stream into a temporary one-entry zip file while it is being built, then
 * exposes that zip for reading and deletes it on Dispose. The entry takes the original file's name
 * and modification time, and its name is UTF-8 encoded. During the copy, a progress handler runs
 * the caller's stop callback. A DirectoryNotFoundException raised before the zip file exists is
 * turned into InvalidTempFolderException. While another error is already propagating, a failure to
 * close the zip is only logged.
 */
using System;
using System.IO;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Exceptions;
using log4net;

namespace GarroTia.IOSystem
{
	public class CompressedFileFS: IDisposableFileFS 
	{
        private static ILog _logger = LogManager.GetLogger("CompressedFileFS");
        private readonly Action _checkStopEvents;
        private readonly string _path;

		public CompressedFileFS(
            Stream inStream,
            string originalFile, 
            DateTime modificationDateUtc, 
            String tempPath,
            Action checkStopEvents)
		{
            // Set to true once the zip file has been created, so only a DirectoryNotFoundException
            // from naming or creating the temp file is wrapped as InvalidTempFolderException.
            bool invalidTempFolderError = false;
		    bool doNotMaskException = false;
		    try
			{
                _checkStopEvents = checkStopEvents;
                ProgressHandler handler = OnProgress;
				string orginalName = SystemIOHelper.GetFileName(originalFile);
                // The zip goes into the temp folder under the original name plus ".zip", e.g.
                // "report.doc" becomes "report.doc.zip" inside tempPath.
                _path = Path.Combine(tempPath, orginalName) + ".zip";
                ZipOutputStream stream = new ZipOutputStream(SystemIOHelper.Create(_path));
			    try
			    {
			        invalidTempFolderError = true;
			        ZipEntry entry = new ZipEntry(orginalName)
			        {
			            CompressionMethod = CompressionMethod.Deflated,
			            DateTime = modificationDateUtc
			        };
			        entry.Flags |= (int) GeneralBitFlags.UnicodeText;
			        // The declared size comes from inStream.Length, so the input must be a stream
			        // that can report its length.
			        entry.Size = inStream.Length;
			        stream.PutNextEntry(entry);
			        // Copies in 5120-byte chunks and raises OnProgress about once a second, which
			        // gives the stop callback a chance to run during long copies.
			        StreamUtils.Copy(inStream, stream, new byte[5*1024],
			                                 handler, TimeSpan.FromSeconds(1.0),
			                                 null, string.Empty);
			        stream.Finish();
			    }
			    catch
			    {
			        // Records that an error is already in flight, so a failing Dispose below is
			        // only logged and does not replace it.
			        doNotMaskException = true;
			        throw;
			    }
			    finally
			    {
			        try
			        {
			            stream.Dispose();
			        }
			        catch (Exception cex)
			        {
			            _logger.Error("Cannot dispose zip stream", cex);
			            if (!doNotMaskException)
			            {
			                throw;
			            }
			        }
			    }
			}
			catch (IOFileSystemException)
			{
				throw;
			}
			catch (Exception ex)
			{
				if (!invalidTempFolderError && ex is DirectoryNotFoundException)
				{
                    throw new InvalidTempFolderException(ex);
				}
				throw;
			}
		}
		
        /// <summary>
        /// Bridges the zip library's progress event to the optional stop callback passed to the
        /// constructor.
        /// </summary>
        private void OnProgress(object sender, ProgressEventArgs e)
        {
            if (_checkStopEvents != null)
            {
                _checkStopEvents();
            }
        }
        /// <summary>
        /// Removes the temporary zip written by the constructor.
        /// </summary>
        public void Dispose()
        {
            SystemIOHelper.DeleteFile(_path);
        }

		public void ProcessStream()
		{}
		public Stream OpenRead()
		{
			return SystemIOHelper.OpenRead(_path);
		}

        public Stream GetFileStream(bool b)
        {
            throw new NotSupportedException();
        }
    }
}
