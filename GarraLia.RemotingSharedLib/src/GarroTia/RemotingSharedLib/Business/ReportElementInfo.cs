/*
 * Serializable record pairing an element's Uuid with its ReportElementState and a Count.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public class ReportElementInfo
    {
        public string Uuid { get; set; }
        public ReportElementState ReportState { get; set; }

        public long Count { get; set; }
    }
}
