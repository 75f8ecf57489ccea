using System.Collections.Generic;
using Castle.DynamicProxy;

namespace GarraLia.ServiceCommon.Tests
{
    /// <summary>
    /// An implementation of any interface whose members answer from a table by member name
    /// (getters as "get_X"); every other member returns the default value.
    /// </summary>
    internal static class Fake
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static T Of<T>(Dictionary<string, System.Func<object[], object>> answers) where T : class
        {
            return Generator.CreateInterfaceProxyWithoutTarget<T>(new Answers(answers));
        }

        private class Answers : IInterceptor
        {
            private readonly Dictionary<string, System.Func<object[], object>> _answers;

            public Answers(Dictionary<string, System.Func<object[], object>> answers)
            {
                _answers = answers;
            }

            public void Intercept(IInvocation invocation)
            {
                if (_answers.TryGetValue(invocation.Method.Name, out var answer))
                    invocation.ReturnValue = answer(invocation.Arguments);
                else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                    invocation.ReturnValue = System.Activator.CreateInstance(invocation.Method.ReturnType);
            }
        }
    }
}
