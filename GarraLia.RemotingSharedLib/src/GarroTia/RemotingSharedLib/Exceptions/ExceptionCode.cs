/*
 * Exception category codes numbered in declaration order, with UNKNOWN as the zero default.
 */
using System.Xml.Serialization;
using GarraLia.Localization;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Service;

namespace GarroTia.RemotingSharedLib.Exceptions
{
    public enum ExceptionCode
    {
        UNKNOWN,
        FILE,

        NETWORKERROR,
    }
}
