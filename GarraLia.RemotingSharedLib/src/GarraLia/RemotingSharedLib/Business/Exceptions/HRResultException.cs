/*
 * Finds an HRESULT for an exception by walking its inner exceptions until it reaches a
 * SystemException, and returns -1 if none is found.
 */
using System;
namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    public static class HRResultException
    {
        public static int GetHResultForException(Exception ex)
        {
            if (ex is System.SystemException)
                return System.Runtime.InteropServices.Marshal.GetHRForException(ex);

            if (ex.InnerException != null)
                return GetHResultForException(ex.InnerException);

            return -1;
        }
    }
}
