/*
 * Keeps an encrypted XML log of user actions in the common application data folder and can upload
 * it zipped. AddUserAction loads and decrypts the existing file, or starts a new Actions document
 * stamped with a creation date. It then appends the given action, drops the oldest entries to keep
 * at most 300, and rewrites the whole file encrypted. SendUserActionsLog decrypts the same file
 * into a single zip entry held in memory and passes that stream to the HTTP provider; it leaves
 * the file in place.
 */
using System.IO;
using System.IO.Compression;
using System.Xml;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.Business.Logs
{
    public class UserActionLogHelper
    {
        /// <summary>
        /// One static cipher instance is shared by load, save and send, so all three use the same
        /// stream format.
        /// </summary>
        private static readonly EncryptionManager _cryptoManager = new EncryptionManager("KEY_PLACEHOLDER1", "IV_PLACEHOLDER01", false);
        private const int MaxUserActions = 300;

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IHttpProtocolProvider HttpProtocolProvider { get; set; }

        public string UserActionFile => Path.Combine(FileSystem.CommonApplicationData, "ual.bin");

        public void AddUserAction(string xmlAction)
        {
            var doc = new XmlDocument();
            var docAction = new XmlDocument();
            XmlDocumentFragment newItem;

            // A missing or unreadable file yields a fresh document; when the file is unreadable,
            // LoadLogFile also deletes it and replaces doc, which is why doc is passed by ref.
            if (!LoadLogFile(ref doc))
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                doc.AppendChild(doc.CreateElement("Actions"));
                var attDate = doc.CreateAttribute("CreationDate");
                attDate.InnerText = TimeService.Now.ToString("g");
                doc.DocumentElement?.Attributes.Append(attDate);
            }

            docAction.LoadXml(xmlAction);
            newItem = doc.CreateDocumentFragment();
            // Only the root element of xmlAction is copied in; taking its OuterXml leaves out any
            // XML declaration it had.
            if (doc.DocumentElement != null && docAction.DocumentElement != null)
            {
                newItem.InnerXml = docAction.DocumentElement.OuterXml;
                doc.DocumentElement.AppendChild(newItem);
                // Removing index 0 drops the oldest actions first; for example, with 300 stored
                // and one added, the count of 301 loses its first child.
                while (doc.DocumentElement.ChildNodes.Count > MaxUserActions)
                {
                    doc.DocumentElement.RemoveChild(doc.DocumentElement.ChildNodes[0]);
                }
                SaveLogFile(doc);
            }
        }

        private bool LoadLogFile(ref XmlDocument doc)
        {
            try
            {
                if (File.Exists(UserActionFile))
                {
                    using (Stream fs = File.OpenRead(UserActionFile))
                    {
                        using (var cs = _cryptoManager.GetCipherStream(fs, false, false))
                        {
                            doc.Load(cs);
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Any failure while reading or decrypting discards the file, so a corrupt log is
                // replaced rather than read again later.
                File.Delete(UserActionFile);
                doc = new XmlDocument();
            }
            return false;
        }

        private void SaveLogFile(XmlDocument doc)
        {
            // FileMode.Create truncates an existing file, so each save rewrites the whole
            // document.
            using (Stream fs = File.Open(UserActionFile, FileMode.Create))
            {
                using (var cs = _cryptoManager.GetCipherStream(fs, true, true))
                {
                    doc.Save(cs);
                }
            }
        }

        public void SendUserActionsLog()
        {
            if (File.Exists(UserActionFile))
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    // leaveOpen is true so outStream survives disposal of the archive; the archive
                    // must be disposed first so the zip is complete before the stream is rewound
                    // and sent.
                    using (var zip = new ZipArchive(outStream, ZipArchiveMode.Create, true))
                    {
                        using (Stream outPart = zip.CreateEntry("useraction.xml").Open())
                        {
                            using (Stream fs = File.OpenRead(UserActionFile))
                            {
                                using (var cs = _cryptoManager.GetCipherStream(fs, false, false))
                                {
                                    cs.CopyTo(outPart, 1048);
                                }
                            }
                        }
                    }
                    outStream.Position = 0;
                    HttpProtocolProvider.SendUserLog(outStream);
                }
            }
        }
    }
}
