/*
 * Two-step upload: write the body to the stream from GetRequestStream, then call GetResponse.
 */
using System.IO;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public interface IReportUpload
    {
        Stream GetRequestStream();
        void GetResponse();
    }
}
