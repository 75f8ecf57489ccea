// Stand-in for Unity.ServiceLocation's UnityServiceLocator (the Unity.ServiceLocation package is not
// served): the CommonServiceLocator 2.0.5 IServiceLocator over an IUnityContainer, as the service start
// sets it as ServiceLocator's provider. Instances come from the container, as the original does.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Unity.ServiceLocation
{
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
