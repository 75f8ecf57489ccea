using System.Collections.ObjectModel;
using System.Linq;
using Castle.DynamicProxy;
using ElreLin.ViewModel.Models;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common;
using Xunit;

namespace ElreLin.Tests
{
    public class DashboardTests
    {
        /// <summary>Answers every call with the default value; RemotingClientInstance is a client that does nothing.</summary>
        class SelectorInterceptor : IInterceptor
        {
            private static readonly ProxyGenerator Generator = new ProxyGenerator();

            public void Intercept(IInvocation invocation)
            {
                if (invocation.Method.Name == "get_RemotingClientInstance")
                    invocation.ReturnValue = Generator.CreateInterfaceProxyWithoutTarget<IRemotingClient>(new SelectorInterceptor());
                else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                    invocation.ReturnValue = System.Activator.CreateInstance(invocation.Method.ReturnType);
            }

            public static IViewModelSelector Selector()
            {
                return Generator.CreateInterfaceProxyWithoutTarget<IViewModelSelector>(new SelectorInterceptor());
            }
        }

        class Dashboard : DashboardViewModel
        {
            public Dashboard(IViewModelSelector selector) : base(selector) { }
            public void Filters() => RefreshEventFilters();
        }

        [Fact]
        public void EventFilters_OfferAllThenEachSaveSetAndEachEventTypeOnce()
        {
            var selector = SelectorInterceptor.Selector();
            var dashboard = new Dashboard(selector);
            var events = new[]
            {
                new ApplicationEvent { SaveSetName = "Docs", EventType = ApplicationEventType.Backup },
                new ApplicationEvent { SaveSetName = "Photos", EventType = ApplicationEventType.Restore },
                new ApplicationEvent { SaveSetName = "Docs", EventType = ApplicationEventType.Backup },
                new ApplicationEvent { SaveSetName = null, EventType = ApplicationEventType.Update },
            };
            dashboard.ApplicationEvents = new ObservableCollection<ApplicationEventViewModel>(events.Select(e => new ApplicationEventViewModel(selector, e)));

            dashboard.Filters();

            Assert.Equal(new object[] { null, "Docs", "Photos", ApplicationEventType.Backup, ApplicationEventType.Restore, ApplicationEventType.Update },
                dashboard.EventFilters.Select(f => f.Value));
        }
    }
}
