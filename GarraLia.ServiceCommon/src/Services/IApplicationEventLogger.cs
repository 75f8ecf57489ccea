/*
 * Keeps ApplicationEvents, returns those from a given date for the listed save sets, and exposes
 * an EventAdded event.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Business;

namespace GarraLia.ServiceCommon.Services
{
    public interface IApplicationEventLogger
    {
        IList<ApplicationEvent> GetEvents(DateTime fromDate, IList<ISaveSet> include);

        void AddEvent(ApplicationEvent appEvent, bool notify = true);

        event EventHandler EventAdded;
    }
}
