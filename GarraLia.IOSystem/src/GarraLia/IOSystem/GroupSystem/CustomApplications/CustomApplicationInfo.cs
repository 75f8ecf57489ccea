/*
 * Holds a custom application's Guid string, its selected items and any exception recorded while
 * preparing it.
 */
using System;
using GarraLia.ServiceCommon.SystemIO;
using System.Collections.Generic;

namespace GarraLia.IOSystem.GroupSystem.CustomApplications
{
    public class CustomApplicationInfo
    {
        public string Guid { get; set; }
        public List<CustomApplicationItem> Selection { get; set; }
        public Exception PrepareException { get; set; }
    }
}
