/*
 * The shape of an embedded JSON selection resource: a name and the template items to select.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;

namespace GarraLia.IOSystem.GroupSystem.Sage
{
    internal class SageSelection
    {
        public string Name { get; set; }
        public List<SelectionItem> SelectionItems { get; set; }
    }
}
