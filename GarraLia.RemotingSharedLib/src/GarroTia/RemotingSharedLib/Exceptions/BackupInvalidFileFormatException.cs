/*
 * Exception for an invalid backup file format that carries a SuggestedFormat, read-only after
 * construction, naming a format value for the caller to act on.
 */
using System;

namespace GarroTia.RemotingSharedLib.Exceptions
{
    public enum SuggestedFormat
    {
        ZipOnly = 0,
        Normal = 1, //Format Normal
        Cypher = 2 //Format Chiffré, Dois dechiffrer le fichier 
    }

    public class BackupInvalidFileFormatException : Exception
    {
        private readonly SuggestedFormat _suggestedFormat;

        /// <summary>
        /// No message is passed to the base Exception, so Message holds the default system text.
        /// </summary>
        public BackupInvalidFileFormatException(SuggestedFormat suggestedFormat)
        {
            _suggestedFormat = suggestedFormat;
        }

        public SuggestedFormat SuggestedFormat
        {
            get { return _suggestedFormat; }
        }
    }
}
