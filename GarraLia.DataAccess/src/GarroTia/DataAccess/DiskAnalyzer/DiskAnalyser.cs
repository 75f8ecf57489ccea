/*
 * Runs a disk analysis over the user's selections and stores the results in a scratch database
 * file that lives only as long as the analyser. The constructor deletes any earlier file at the
 * same path and builds the schema. AnalyseSelection then works in two phases, each in its own
 * transaction. The first walks the non-excluded selections: it saves files and folders as rows,
 * and group selections only add entries to an in-memory virtual machine list. The second tags file
 * rows with file-group types by extension. Cancel sets a flag that the scan loops check between
 * items. The query methods read the finished database through DiskAnalyserRepository, and Dispose
 * closes connections and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using GarroTia.IOSystem.GroupSystem.CustomApplications;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.DataAccess;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using Dapper;
using log4net;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.VMwareLib;

namespace GarroTia.DataAccess.DiskAnalyzer
{
    public class DiskAnalyser : IDiskAnalyser, IDisposable
    {
        protected static readonly ILog _logger = LogManager.GetLogger("DiskAnalyser");

        /// <summary>
        /// Holds the full path without an extension; CreateDatabase and Dispose both append ".db",
        /// so they always target the same file.
        /// </summary>
        private readonly string _databaseName;

        /// <summary>
        /// Snapshot of the file groups taken at construction; it feeds both the filter matcher and
        /// the post-scan file-type tagging.
        /// </summary>
        private readonly IList<FileGroup> _fileGroups;

        private readonly DiskAnalyserRepository _repository;

        /// <summary>
        /// Contains excluded entries too; they are matched by exact string equality on ItemPath to
        /// prune files and folders during the scan.
        /// </summary>
        private readonly IList<ISelectionItem> _selections;

        private readonly IFileSystem _filesystem;

        private readonly IPreferencesManager _manager;

        /// <summary>
        /// Set only by Cancel and never cleared in this class, so once set, any later
        /// AnalyseSelection returns after its first selection without committing.
        /// </summary>
        private bool _cancelAnalysis;

        /// <summary>
        /// Cleared by Dispose, after which reading DbConnection throws a NullReferenceException, so
        /// the analyser must not be queried after disposal.
        /// </summary>
        private DbConnectionFactory _dbConnectionFactory;

        /// <summary>
        /// Filled only by group scans and kept in memory; virtual machines are never written to the
        /// database.
        /// </summary>
        private readonly IList<IAnalyserVirtualMachine> _analyserVirtualMachines;

        /// <summary>
        /// ToArray hands out a copy, so callers cannot add to or remove from the internal list.
        /// </summary>
        internal IAnalyserVirtualMachine[] AnalyserVirtualMachines => _analyserVirtualMachines.ToArray();

        /// <summary>
        /// The order matters: the file groups must be loaded before any scan, and CreateDatabase
        /// sets _dbConnectionFactory before the repository receives this instance.
        /// </summary>
        public DiskAnalyser(
            string databaseName,
            IRemotingConfig remotingConfig,
            IList<ISelectionItem> selections)
        {
            _selections = selections;

            _filesystem = ServiceLocator.Current.GetInstance<IFileSystem>();
            _manager = ServiceLocator.Current.GetInstance<IPreferencesManager>();

            _databaseName = _filesystem.Path.Combine(SpecialFolder.CommonApplicationData, databaseName);

            _fileGroups = remotingConfig.GetFileGroups().ToList();

            CreateDatabase();

            _repository = new DiskAnalyserRepository(this);

            _analyserVirtualMachines = new List<IAnalyserVirtualMachine>();
        }

        /// <summary>
        /// Each read asks the factory for a connection; the scan code reads it repeatedly while a
        /// transaction is open.
        /// </summary>
        public IDbConnection DbConnection => _dbConnectionFactory.GetConnection();

        public void CloseAllConnections()
        {
            // The null-conditional makes this a no-op once Dispose has cleared the factory, so
            // calling Dispose twice does not throw here.
            _dbConnectionFactory?.CloseAllConnections();
        }

        public void Dispose()
        {
            CloseAllConnections();
            _dbConnectionFactory = null;
            // Connections are closed before the file is deleted; any deletion failure is logged
            // instead of thrown, so Dispose itself never fails on it.
            var database = _databaseName + ".db";
            try
            {
                if (_filesystem.File.Exists(false, database))
                {
                    _filesystem.File.Delete(database);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while disposing disk analyser", e);
            }
        }

        public void Cancel()
        {
            _cancelAnalysis = true;
        }

        public void AnalyseSelection(IEnumerable<FileFilter> fileFilters, out bool cancelled)
        {
            try
            {
                // The suppression scope covers only the scanning phase, not the file-type tagging
                // phase below.
                using (ImpersonationProxy.SuppressPromptCredentials())
                {
                    // All scanned rows go into one transaction; a cancellation return or an
                    // exception leaves it uncommitted, so no partial scan is kept.
                    using (var transaction = DbConnection.BeginTransaction())
                    {
                        var filterMatcher = GetFilterMatcher(fileFilters);

                        // Excluded items are skipped here, but ScanFileWin and ScanFolderWin still
                        // consult them to prune paths inside included folders.
                        foreach (var selection in _selections.Where(selectionItem => !selectionItem.Excluded))
                        {
                            switch (selection.Type)
                            {
                                case FileAttributeType.File:
                                    // The parent folder row is saved even when the file itself is
                                    // filtered out and newFiles stays empty.
                                    var newDirectory = GetDirectoryInfo(_filesystem.Path.GetDirectoryName(selection.ItemPath));
                                    var newFiles = new List<AnalyserFile>();
                                    var scanFileWin = ScanFileWin(selection.ItemPath, filterMatcher);
                                    if (scanFileWin != null)
                                    {
                                        newFiles.Add(scanFileWin);
                                    }
                                    Save(newDirectory, newFiles, transaction);
                                    break;
                                case FileAttributeType.Directory:
                                    ScanFolderWin(selection.ItemPath, filterMatcher, transaction);
                                    break;
                                case FileAttributeType.Group:
                                    // Group selections never touch the transaction; they only add
                                    // to _analyserVirtualMachines.
                                    ScanGroup(selection.ItemPath);
                                    break;
                            }
                            // Cancellation is checked once per selection here and again inside the
                            // folder recursion.
                            if (_cancelAnalysis)
                            {
                                return;
                            }
                        }

                        transaction.Commit();
                    }
                }

                // Second phase: every row's type is first reset, then each extension of each group
                // is applied; for extension ".pdf" the pattern "%.pdf" is passed, with % acting as
                // an SQL wildcard so only the name's ending must match.
                using (var transaction = DbConnection.BeginTransaction())
                {
                    DbConnection.Execute(DapperAnalyserRequests.UpdateFileTypeNone, null, transaction);

                    foreach (var fileGroup in _fileGroups)
                    {
                        foreach (var filePattern in fileGroup.Extensions)
                        {
                            // Cancelling here leaves the first phase committed but the type
                            // tagging uncommitted.
                            if (_cancelAnalysis)
                            {
                                return;
                            }
                            DbConnection.Execute(DapperAnalyserRequests.UpdateFileType, new {Pattern = "%" + filePattern, SubType = fileGroup.ResourceKey}, transaction);
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while analysing selection", e);
                throw;
            }
            finally
            {
                // Runs on normal completion, early return and exception alike, so the out value is
                // always assigned; exceptions are logged and rethrown.
                cancelled = _cancelAnalysis;
            }
        }

        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            // The repository applies the filters and sorting, and each detail row is wrapped in a
            // result item.
            return _repository.GetFilesDetails(filters, sortProperty, sortDirection).Select(detail => new AnalysisResultFileItem(detail)).ToList();
        }

        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            return _repository.GetFoldersDetails(filters, sortProperty, sortDirection).Select(detail => new AnalysisResultFolderItem(detail)).ToList();
        }

        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachineAnalysisResult(FileFilter filter)
        {
            var virtualMachinesDetail = _repository.GetVirtualMachinesDetails(filter);

            // The null-conditional passes a null repository result through as null rather than an
            // empty list.
            return virtualMachinesDetail?.Select(detail => new AnalysisResultVirtualMachineItem(detail)).ToList();
        }

        public long GetFilesAnalysisCount(FileFilter[] filters)
        {
            return _repository.GetFilesDetailsCount(filters);
        }

        public long GetFoldersAnalysisCount(FileFilter[] filters)
        {
            return _repository.GetFoldersDetailsCount(filters);
        }

        public int GetFoldersFilesCount()
        {
            return _repository.GetFoldersFilesCount();
        }

        private void CreateDatabase()
        {
            var database = _databaseName + ".db";
            // Any leftover file from an earlier run is removed, so each analyser starts from an
            // empty schema.
            if (_filesystem.File.Exists(false, database))
            {
                _filesystem.File.Delete(database);
            }
            _dbConnectionFactory = new DbConnectionFactory(database);
            _dbConnectionFactory.CreateDatabase("SchemaDiskAnalyser.sql");
        }

        /// <summary>
        /// Inserts the folder and reads back its generated id with Single, which throws unless the
        /// query returns exactly one row; that id is stamped on every file before the file is
        /// inserted.
        /// </summary>
        private void Save(AnalyserDirectory newDirectory, IEnumerable<AnalyserFile> newFiles, IDbTransaction transaction)
        {
            newDirectory.FolderId = DbConnection.Query<long>(DapperAnalyserRequests.AddFolder, newDirectory, transaction, buffered:true).Single();

            foreach(var file in newFiles)
            {
                file.FolderId = newDirectory.FolderId;
                file.FileId = DbConnection.Query<long>(DapperAnalyserRequests.AddFile, file, transaction, buffered: true).Single();
            }
        }

        private FilterMatcher GetFilterMatcher(IEnumerable<FileFilter> fileFilters)
        {
            // Each FileFilter is converted through ToString into a SelectionFilter so the shared
            // helper can build the predicate together with the file groups.
            return FileFilterHelper.MakeFilterMatcher(fileFilters.Select(f => new SelectionFilter{Filter = f.ToString()}).ToList<ISelectionFilter>(), _fileGroups);
        }

        /// <summary>
        /// Returns null when the file is excluded, rejected by the matcher, or raises any
        /// exception; exceptions are logged as warnings and never propagate.
        /// </summary>
        private AnalyserFile ScanFileWin(string path, FilterMatcher filterMatcher)
        {
            try
            {
                var fileInfo = _filesystem.GetFileInfo(false, path);

                var credentialsResult = ImpersonationProxy.CheckCredentials(path, null);

                var newDirectory = new AnalyserDirectory
                {
                    Path = fileInfo.FullName,
                    ModificationTime = fileInfo.ModificationDate,
                };

                // The exclusion test is an exact, case-sensitive string comparison against the
                // resolved full name.
                if (_selections.Any(p => p.Excluded && p.ItemPath == fileInfo.FullName))
                {
                    return null;
                }

                var file = new AnalyserFile
                {
                    FileName = fileInfo.FileName,
                    Directory = newDirectory,
                    Size = fileInfo.Size,
                    ModificationTime = fileInfo.ModificationDate,
                    IsSystem = fileInfo.IsSystem,
                    IsHidden = fileInfo.IsHidden,
                    IsPathTooLong = fileInfo.IsPathTooLong,
                    IsAccessDenied = credentialsResult == false ? true : false
                };

                if (filterMatcher(file))
                {
                    return file;
                }
            }
            catch (Exception e)
            {
                _logger.Warn($"Cannot add file '{path}' to analyser database, {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Depth-first walk of a folder tree; it recurses once per subfolder, so the recursion
        /// depth equals the folder nesting depth.
        /// </summary>
        private void ScanFolderWin(string path, FilterMatcher filterMatcher, IDbTransaction transaction)
        {
            // This compares the raw path as passed in, not the resolved full name used in
            // ScanFileWin.
            if (_selections.Any(s => s.ItemPath == path && s.Excluded))
            {
                return;
            }
            var newFiles = new List<AnalyserFile>();

            AnalyserDirectory newDirectory;
            try
            {
                newDirectory = GetDirectoryInfo(path);
                // Null means a reparse point; such folders and everything under them are skipped,
                // so links are not followed.
                if (newDirectory == null)
                {
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An unreadable folder is still recorded, carrying only its path and the
                // access-denied flag.
                newDirectory = new AnalyserDirectory { Path = path, IsAccessDenied = true };
            }
            catch (Exception e)
            {
                _logger.WarnFormat($"Cannot analyse folder '{path}', {e.Message}");
                return;
            }

            // A folder rejected by the matcher prunes its whole subtree; no files or subfolders
            // below it are visited.
            if (!filterMatcher(newDirectory))
            {
                return;
            }

            try
            {
                var subFiles = _filesystem.Directory.GetFiles(path);
                // The count includes every file listed, even excluded or filtered ones: 10 files
                // with 3 matches give FilesCount 10 but only 3 file rows.
                newDirectory.FilesCount = subFiles.Length;

                foreach (var subFile in subFiles)
                {
                    // Returning here skips Save for this folder; the outer transaction is then
                    // never committed.
                    if (_cancelAnalysis)
                    {
                        return;
                    }

                    var scanFileWin = ScanFileWin(subFile, filterMatcher);
                    if (scanFileWin != null)
                    {
                        newFiles.Add(scanFileWin);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A failed file listing still lets the subfolder scan below run.
                newDirectory.IsAccessDenied = true;
            }
            catch (Exception e)
            {
                _logger.WarnFormat($"Cannot get file list for '{path}', {e.Message}");
            }

            try
            {
                foreach (var subDirectory in _filesystem.Directory.GetDirectories(false, path, "*"))
                {
                    if (_cancelAnalysis)
                    {
                        return;
                    }

                    ScanFolderWin(subDirectory, filterMatcher, transaction);
                }
            }
            catch (UnauthorizedAccessException)
            {
                newDirectory.IsAccessDenied = true;
            }
            catch (Exception e)
            {
                _logger.WarnFormat($"Cannot get sub folder for '{path}', {e.Message}");
            }
            // Saving happens after the recursion, so subfolders are inserted before their parent
            // folder, in post-order.
            Save(newDirectory, newFiles, transaction);
        }

        private AnalyserDirectory GetDirectoryInfo(string path)
        {
            var directoryInfo = _filesystem.GetFolderInfo(false, path);
            // Callers treat this null as "skip"; any other failure propagates as an exception for
            // them to handle.
            if (directoryInfo.IsReparsePoint)
            {
                return null;
            }
            return new AnalyserDirectory
            {
                Path = directoryInfo.FullName,
                ModificationTime = directoryInfo.ModificationDate,
                IsPathTooLong = directoryInfo.IsPathTooLong,
                IsAccessDenied = directoryInfo.IsAccessDenied,
                IsSystem = directoryInfo.IsSystem,
                IsHidden = directoryInfo.IsHidden
            };
        }

        private void ScanGroup(string path)
        {
            // The virtual path is split into segments; "Hyper-V\Host1" gives two segments and
            // takes the Hyper-V case 2 branch, while unknown roots or deeper paths fall through
            // and do nothing.
            var parents = path.Split(new[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var root = parents[0];

            if (root =="Custom Applications")
            {
                switch (parents.Length)
                {
                    // root is "Custom Applications"
                    case 1:
                        ScanCustomApplis();
                        break;

                    // get the custom application
                    case 2:
                        // Only VMware custom applications are scanned; other types are ignored.
                        var app = _manager.GetCustomApplication(CustomApplicationPathHelper.GetCustomApplicationId(path));
                        if (app.Type == GroupApplicationType.VMware)
                        {
                            ScanVMwareAppli(app);
                        }
                        break;

                    // custom application is a VMware ESXi host, we need VM names
                    case 3:
                        var vapp = _manager.GetCustomApplication(CustomApplicationPathHelper.GetCustomApplicationId(path));
                        if (vapp.Type == GroupApplicationType.VMware)
                        {
                            var vm = vapp.GetParameters<VMwareHypervisorItem>();
                            var host = new VmWareHost();
                            host.Connect(vm.Server, vm.User, vm.Password, vm.Port, vm.NfcHostPort);
                            // The virtual machine is looked up by name; a null result is ignored
                            // by AddVMwareMachineToAnalyser.
                            var machine = host.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmName(path));
                            AddVMwareMachineToAnalyser(machine, vapp.Name);
                        }
                        break;
                }
                return;
            }

            if (root == "Hyper-V")
            {
                // The environment is resolved only for Hyper-V paths.
                var environment = ServiceLocator.Current.GetInstance<IEnvironment>();

                switch (parents.Length)
                {
                    // root is "Hyper-V"
                    case 1:
                        ScanHyperVMachines(environment, path);
                        break;

                    // root is "Hyper-V" and we want to analyze a specific host
                    case 2:
                        AddHyperVMachineToAnalyser(environment, path);
                        break;
                }
            }
        }

        private void ScanHyperVMachines(IEnvironment environment, string path)
        {
            var groupBrowserManager = ServiceLocator.Current.GetInstance<IGroupBrowserManager>();

            // The handle is released in the finally block even if adding a machine throws.
            var groupHandle = groupBrowserManager.StartLoadingGroup(path);
            try
            {
                foreach (var group in groupBrowserManager.GetNextGroupItems(groupHandle, 0))
                {
                    // Children that are themselves Included selections are skipped to avoid adding
                    // the same machine twice when it is also selected on its own.
                    if (!_selections.Any(s => s.ItemPath == group.VirtualPath && s.State==SelectionItemState.Included))
                    {
                        AddHyperVMachineToAnalyser(environment, group.VirtualPath);
                    }
                }
            }
            finally
            {
                groupBrowserManager.StopLoadingGroup(groupHandle);
            }
        }

        private void AddHyperVMachineToAnalyser(IEnvironment environment, string path)
        {
            // The second path segment is taken as the machine name, so "Hyper-V\VM1" gives "VM1";
            // a one-segment path would throw here.
            var name = path.Split(new[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)[1];
            var hypervStatus = environment.GetHyperVStatus(name);

            var virtualMachine = new AnalyserVirtualMachine
            {
                IsCBTEnabled = true,
                Path = path,
                Name = name,
                IsToolsInstalled = (hypervStatus != null && hypervStatus.VssEnabled && hypervStatus.VssStatus == VssStatus.Supported)
            };
            _analyserVirtualMachines.Add(virtualMachine);
        }

        private void ScanCustomApplis()
        {
            foreach (var app in _manager.GetCustomApplications())
            {
                if (app.Type != GroupApplicationType.VMware)
                {
                    continue;
                }

                // The interpolation yields a single backslash, so the application with id 42 is
                // checked as "Custom Applications\42".
                if (!_selections.Any(s => s.ItemPath == $"{@"Custom Applications"}\\{app.Id}" && s.State == SelectionItemState.Included))
                {
                    ScanVMwareAppli(app);
                }
            }
        }

        private void ScanVMwareAppli(CustomApplication app)
        {
            var applicationParameters = app.GetParameters<VMwareHypervisorItem>();
            // Connects with the credentials stored in the application's parameters, then adds each
            // machine whose own virtual path is not an Included selection.
            var host = new VmWareHost();

            host.Connect(applicationParameters.Server, applicationParameters.User, applicationParameters.Password, applicationParameters.Port, applicationParameters.NfcHostPort);

            foreach (var vm in host.GetVmMachines())
            {
                var virtualPath = CustomApplicationPathHelper.CreateVMwareVirtualPath(app.Id, vm.Name);
                if (!_selections.Any(s => s.ItemPath == virtualPath && s.State == SelectionItemState.Included))
                {
                    AddVMwareMachineToAnalyser(vm, app.Name);
                }
            }
        }

        private void AddVMwareMachineToAnalyser(IVmMachine vm, string appName)
        {
            if (vm == null)
            {
                return;
            }

            var virtualMachine = new AnalyserVirtualMachine
            {
                IsCBTEnabled = vm.IsChangeBlockTrackingEnabled,
                IsToolsInstalled = CustomApplicationsHelper.CheckVMIntegrationToolsOK(vm),
                Path = $"{appName}\\{vm.Name}",
                Name = vm.Name
            };
            _analyserVirtualMachines.Add(virtualMachine);
        }
    }
}
