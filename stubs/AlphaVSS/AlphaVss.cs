// Stand-in for AlphaVSS (Alphaleonis.Win32.Vss), the .NET wrapper of the Windows Volume Shadow Copy
// Service. AlphaVSS is not served and VSS does not exist outside Windows. Only the interfaces and
// members the code names are declared; nothing here is ever filled, because the VssClient stand-in
// (VssClient.cs) refuses to initialise, so no shadow copy is made and files are read in place.
using System;
using System.Collections.Generic;

namespace Alphaleonis.Win32.Vss
{
    [Flags]
    public enum VssVolumeSnapshotAttributes
    {
        None = 0
    }

    public interface IVssBackupComponents : IDisposable
    {
        IList<IVssExamineWriterMetadata> WriterMetadata { get; }

        void DisableWriterClasses(Guid[] writerClassIds);
    }

    public interface IVssExamineWriterMetadata
    {
        Guid WriterId { get; }

        IList<IVssWMComponent> Components { get; }
    }

    public interface IVssWMComponent
    {
        string Caption { get; }

        string ComponentName { get; }

        string LogicalPath { get; }

        bool Selectable { get; }

        IList<VssWMFileDescriptor> Files { get; }

        IList<VssWMDependency> Dependencies { get; }

        byte[] GetIcon();
    }

    public interface IVssComponent
    {
        string ComponentName { get; }

        string LogicalPath { get; }
    }

    public class VssWMFileDescriptor
    {
        public string Path { get; set; }

        public string FileSpecification { get; set; }
    }

    public class VssWMDependency
    {
        public Guid WriterId { get; set; }
    }
}
