/*
 * Plain data holder for a custom application: a Guid string, its selected items, and any exception
 * raised while preparing it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace GarroTia.IOSystem.GroupSystem.CustomApplications
{
    public class CustomApplicationInfo
    {
        public string Guid { get; set; }
        public List<CustomApplicationItem> Selection { get; set; }
        public Exception PrepareException { get; set; }

    }
}
