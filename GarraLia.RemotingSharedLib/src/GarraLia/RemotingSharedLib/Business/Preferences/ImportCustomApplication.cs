/*
 * Holds an imported custom application's id and name and the long ids of its save sets. The
 * constructor starts that list empty, not null.
 */
using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class ImportCustomApplication
    {
        public ImportCustomApplication()
        {
            SaveSets = new List<long>();

        }
        public string Id { get; set; }
        public string Name { get; set; }
        public IList<long> SaveSets { get; set; }
    }
}
