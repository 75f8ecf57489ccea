/*
 * Keeps an encrypted XML log of user actions in a file under the common application data folder.
 * AddUserAction loads the file or starts a new document, appends one action, trims the log to the
 * newest 300 and rewrites the file. SendUserActionsLog decrypts the file into a single zip entry
 * and hands the zip stream to the HTTP provider.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.Utils.Tools;

namespace GarroTia.Business
{
    public static class UserActionLogHelper
    {
        /// <summary>
        /// The one manager used to decrypt on load and send and to encrypt on save, so all three
        /// stay consistent.
        /// </summary>
        private static readonly EncryptionManager _cryptoManager = new EncryptionManager("KEY_PLACEHOLDER_", "SALT_PLACEHOLDER", false);

        private const int MaxUserActions = 300;

        public static string UserActionFile { get { return Path.Combine(SpecialFolder.CommonApplicationData, "ual.bin"); } }

        public static void AddUserAction(string xmlAction)
        {
            // A null XmlResolver keeps the documents from fetching external resources while they
            // load.
            var doc = new XmlDocument { XmlResolver = null };
            var userAction = new XmlDocument { XmlResolver = null };

            // False means the file was missing or could not be read, so a new document is built
            // with an Actions root and a CreationDate attribute in the general short "g" format.
            if (!LoadLogFile(ref doc))
            {
                // do something special the first time the log is created [if needed]
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                doc.AppendChild(doc.CreateElement("Actions"));
                var attrCreationDate = doc.CreateAttribute("CreationDate");
                attrCreationDate.InnerText = TimeService.Now.ToString("g");
                if (doc.DocumentElement != null)
                {
                    _ = doc.DocumentElement.Attributes.Append(attrCreationDate);
                }
            }

            // Malformed action XML throws here, before anything is written.
            userAction.LoadXml(xmlAction);
            var docFragment = doc.CreateDocumentFragment();
            if (doc.DocumentElement != null && userAction.DocumentElement != null)
            {
                // The action is copied as markup, since a node from another document cannot be
                // appended directly.
                docFragment.InnerXml = userAction.DocumentElement.OuterXml;
                _ = doc.DocumentElement.AppendChild(docFragment);
                // The oldest entries go first; e.g. 301 children leaves 300 after one removal.
                while (doc.DocumentElement.ChildNodes.Count > MaxUserActions)
                {
                    _ = doc.DocumentElement.RemoveChild(doc.DocumentElement.ChildNodes[0]);
                }

                SaveLogFile(doc);
            }

        }

        /// <summary>
        /// ref lets the failure path hand back a fresh document, dropping any partly loaded
        /// content. On failure the file is deleted, so the next save starts a new log.
        /// </summary>
        private static bool LoadLogFile(ref XmlDocument doc)
        {
            try
            {
                if (File.Exists(UserActionFile))
                {
                    using (var stream = File.OpenRead(UserActionFile))
                    {
                        using (var decStream = _cryptoManager.GetCipherStream(stream, false, false))
                        {
                            doc.Load(decStream);
                        }
                    }

                    return true;
                }
            }
            catch
            {
                // QA #10307 : need this code to remove file if is crypted with unused crypto key because QA security update
                File.Delete(UserActionFile);
                doc = new XmlDocument();
            }

            return false;
        }

        private static void SaveLogFile(XmlDocument doc)
        {
            // FileMode.Create truncates an existing file, so the whole document is rewritten.
            using (var stream = File.Open(UserActionFile, FileMode.Create))
            {
                using (var encStream = _cryptoManager.GetCipherStream(stream, true, true))
                {
                    doc.Save(encStream);
                }
            }
        }

        public static void SendUserActionsLog(IHttpProtocolProvider httpProtocolProvider)
        {
            // Send file content
            if (File.Exists(UserActionFile))
            {
                using (var ms = new MemoryStream())
                {
                    // leaveOpen keeps ms usable after the archive is disposed, and that disposal
                    // writes the zip's directory before the stream is rewound.
                    using (var altZipArc = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        using (var entryStream = altZipArc.CreateEntry("useraction.xml").Open())
                        {
                            using (var srcStream = File.OpenRead(UserActionFile))
                            {
                                using (var decStream = _cryptoManager.GetCipherStream(srcStream, false, false))
                                {
                                    // The decrypted XML is copied in chunks of 1048 bytes.
                                    decStream.CopyTo(entryStream, 1048);
                                }
                            }
                        }
                    }
                    // The stream is rewound so the provider reads the zip from its start.
                    ms.Position = 0;
                    httpProtocolProvider.SendUserLog(ms);
                }
            }
        }
        public static void SendUserActionsLog(string tempFolder, IHttpProtocolProvider httpProtocolProvider)
        {
            SendUserActionsLog(httpProtocolProvider);
        }
    }
}
