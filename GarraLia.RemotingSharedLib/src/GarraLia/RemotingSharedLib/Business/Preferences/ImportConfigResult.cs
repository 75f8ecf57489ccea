/*
 * Carries what a configuration import produced: a config flag, the imported save sets and the
 * imported custom applications.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class ImportConfigResult : IImportConfigResult
    {
        public bool Config { get; set; }
        public IList<SaveSetElement> SaveSets { get; set; }
        public IList<ImportCustomApplication> CustomApplications { get; set; }
    }
}
