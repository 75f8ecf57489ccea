using Castle.DynamicProxy;
using ElreLin.ViewModel.Models.ConfigurationModel;
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using Xunit;

namespace ElreLin.Tests
{
    public class ExecutionOptionsTests
    {
        /// <summary>Answers interfaces with another such stand-in, every bool with true and the rest with defaults; keeps the arguments of SetPreferencesExecutionOptions.</summary>
        class TrueInterceptor : IInterceptor
        {
            private static readonly ProxyGenerator Generator = new ProxyGenerator();
            public static object[] Saved;

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                if (invocation.Method.Name == "SetPreferencesExecutionOptions")
                    Saved = invocation.Arguments;
                else if (type.IsInterface)
                    invocation.ReturnValue = Generator.CreateInterfaceProxyWithoutTarget(type, this);
                else if (type == typeof(bool))
                    invocation.ReturnValue = true;
                else if (type.IsValueType && type != typeof(void))
                    invocation.ReturnValue = System.Activator.CreateInstance(type);
            }

            public static IViewModelSelector Selector()
            {
                return Generator.CreateInterfaceProxyWithoutTarget<IViewModelSelector>(new TrueInterceptor());
            }
        }

        [Fact]
        public void ApplyChanges_SendsTheReportFlagsBackAsTheyAre()
        {
            new ExecutionOptionsViewModel(TrueInterceptor.Selector()).ApplyChanges();

            // The last two arguments are the report flags, which the alerts screen owns.
            Assert.Equal(new object[] { true, true }, new[] { TrueInterceptor.Saved[10], TrueInterceptor.Saved[11] });
        }
    }
}
