/*
 * Serializable bag of a key, a caption, an icon string and a string-keyed dictionary of paths,
 * with no behavior.
 */
using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class GroupItem
    {
        public string Key { get; set; }
        public string Caption { get; set; }
        public string Icon { get; set; }
        public Dictionary<string, string> Paths { get; set; } 
    }
}
