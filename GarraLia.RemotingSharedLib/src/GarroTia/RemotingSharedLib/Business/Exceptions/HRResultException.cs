/*
 * Finds an HRESULT for an exception by walking the InnerException chain to the first
 * SystemException. For example, an Exception that wraps an IOException yields the IOException's
 * code, and a chain with no SystemException yields -1.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    public static class HRResultException
    {
        public static int GetHResultForException(Exception ex)
        {
            if (ex is SystemException)
            {
                return Marshal.GetHRForException(ex);
            }
            if (ex.InnerException != null)
            {
                return GetHResultForException(ex.InnerException);
            }
            return -1;
        }
    }
}
