using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.RemotingSharedLib.Service
{
    /// <summary>
    /// A node in a tree of writer components. Nodes that are not selectable take their selection
    /// from the nearest selectable ancestor.
    /// </summary>
    [Serializable]
    public class VssSelectedComponent
    {
        public VssSelectedComponent Parent { get; set; }

        public Guid WriterGuid { get; set; }

        public string ComponentName { get; set; }

        public string LogicalPath { get; set; }

        public List<string> Files { get; set; }

        private bool _isSelected;

        /// <summary>
        /// A non-selectable node with no parent reads as selected. Setting the value on such a node
        /// has no effect.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (Selectable)
                {
                    return _isSelected;
                }
                else
                {
                    return Parent == null || Parent.IsSelected;
                }
            }
            set
            {
                if (Selectable)
                {
                    _isSelected = value;
                }
                else
                {
                    if (Parent != null)
                        Parent.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// File path will be cleaned depend on app needs
        /// </summary>
        public string CleanPath(string path)
        {
            // Exchange writer files are matched by their containing directory, not by the file
            // path itself.
            if (WriterGuid == VssWriters.MicrosoftExchange)
                return Path.GetDirectoryName(path).NormalizePath();
            return path;
        }

        public string Caption { get; set; }

        public IList<Guid> Dependencies { get; set; }

        public byte[] Icon { get; set; }

        public bool Selectable { get; set; }

        public List<VssSelectedComponent> Children { get; set; }

        /// <summary>
        /// files must not be null. Children and Dependencies stay null until they are assigned.
        /// </summary>
        public VssSelectedComponent(IEnumerable<string> files)
        {
            Files = new List<string>();
            foreach (var file in files)
            {
                var newFile = file;

                // Format file path if file path is not a Long path because VssAdmin does not like default \\?\c:\ win long path format
                if (!file.StartsWith(@"\\?\"))
                {
                    // VssAdmin need \ after volume character - Patch original save sets
                    var directory = Path.GetDirectoryName(file);
                    // Example: "C:db.edb" has directory "C:", so it becomes "C:\db.edb".
                    // "C:\x\db.edb" is kept as is.
                    if (directory.EndsWith(Path.VolumeSeparatorChar.ToString()))
                        newFile = Path.Combine(Path.GetDirectoryName(file) + Path.DirectorySeparatorChar, Path.GetFileName(file));
                }
                Files.Add(newFile);
            }
        }

        // Called when save set selection is reinitialized
        // Used to overcome save of the same path when child file selection doesn't include parent folder
        //(Parent folder is no more saved when you save a child path).
        public void CheckSelection(IEnumerable<ISelectionItem> selection)
        {
            // This only ever sets the flag to true, never clears it. On a non-selectable node the
            // value goes to the parent.
            if (Files.Any(f => selection.Any(s => s.ItemPath.PathEquals(CleanPath(f)))))
            {
                IsSelected = true;
            }
        }
    }
}
