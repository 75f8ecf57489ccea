/*
 * Scans a selection of files, folders and virtual machine groups into a throwaway database file,
 * then answers queries about the results. The constructor deletes any leftover database file,
 * creates a new schema and builds the repository. AnalyseSelection then runs two phases. The
 * first, in one transaction, walks every non-excluded selection item: files and folder trees
 * become folder and file rows, while group items add entries to an in-memory virtual machine list.
 * The second, in another transaction, tags each stored file with a file-group type by its
 * extension. Cancel sets a flag that the scan checks between steps, and Dispose closes connections
 * and deletes the database file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Dapper;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.DataAccess;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using Unity;

namespace GarraLia.DataAccess.DiskAnalyzer
{
    public class DiskAnalyser : IDiskAnalyser, IDisposable
    {
        protected static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        readonly string _databaseName;
        readonly IList<FileGroup> _fileGroups;
        readonly DiskAnalyserRepository _repository;
        readonly IUnityContainer _container;
        readonly IList<ISelectionItem> _selections;
        bool _cancelAnalysis;
        DbConnectionFactory _dbConnectionFactory;
        
        /// <summary>
        /// Virtual machines found by group scans are kept here in memory and are not written by
        /// Save; the list only grows during analysis.
        /// </summary>
        readonly IList<IAnalyserVirtualMachine> _analyserVirtualMachines;

        private readonly IFileSystem _filesystem;
        private readonly IPreferencesManager _manager;
        private IImpersonation _impersonation;

        /// <summary>
        /// Returns a new array on each read, so callers cannot change the internal list.
        /// </summary>
        internal IAnalyserVirtualMachine[] AnalyserVirtualMachines
        {
            get { return _analyserVirtualMachines.ToArray(); }
        }

        public DiskAnalyser(IUnityContainer container, string databaseName, IServiceConfig serviceConfig, IList<ISelectionItem> selections)
        {
            _container = container;
            _selections = selections;
            _filesystem = container.Resolve<IFileSystem>();
            _manager = container.Resolve<IPreferencesManager>();
            _impersonation = container.Resolve<IImpersonation>();
            // Only the base name is stored here; CreateDatabase and Dispose both append ".db" to
            // get the actual file.
            _databaseName = _filesystem.Path.Combine(_filesystem.CommonApplicationData, databaseName);
            _fileGroups = serviceConfig.GetFileGroups().ToList();
            // CreateDatabase sets _dbConnectionFactory, which DbConnection reads, so it has to run
            // before anything queries the database.
            CreateDatabase();
            _repository = new DiskAnalyserRepository(this);
            _analyserVirtualMachines = new List<IAnalyserVirtualMachine>();
        }

        public IDbConnection DbConnection
        {
            // AnalyseSelection begins a transaction on one read of this property and passes it to
            // statements issued through later reads, so that code relies on GetConnection handing
            // back the connection that owns the transaction.
            get { return _dbConnectionFactory.GetConnection(); }
        }

        public void CloseAllConnections()
        {
            // The null-conditional lets this run after Dispose has cleared the factory, so calling
            // Dispose twice does not throw.
            _dbConnectionFactory?.CloseAllConnections();
        }

        public void Dispose()
        {
            CloseAllConnections();
            // After this, reading DbConnection throws, so the instance cannot be queried once
            // disposed.
            _dbConnectionFactory = null;

            var databaseFile = _databaseName + ".db";
            try
            {
                if (_filesystem.File.Exists(false, databaseFile))
                {
                    _filesystem.File.Delete(databaseFile);
                }
            }
            catch (Exception ex)
            {
                // A failed delete is only logged, so Dispose does not throw.
                _logger.Error(ex, "Error while disposing disk analyser");
            }
        }

        public void Cancel()
        {
            // Only sets a flag; the scan stops at its next check (between selection items, files,
            // subfolders or extensions), not immediately.
            _cancelAnalysis = true;
        }

        public void AnalyseSelection(IList<FileFilter> fileFilters, out bool cancelled)
        {
            try
            {
                // The credential-prompt suppression covers only the scan phase; the file-type
                // update below runs outside it.
                using (_impersonation.SuppressPromptCredentials())
                {
                    using (var transaction = DbConnection.BeginTransaction())
                    {
                        // One matcher is built per analysis and shared by every file and folder
                        // test in both scan methods.
                        var filterMatcher = GetFilterMatcher(fileFilters);
                        // Excluded items are skipped at the top level here; the scan methods also
                        // check exclusions again for paths nested inside included folders.
                        foreach (var selectionItem in _selections.Where(selectionItem => !selectionItem.Excluded))
                        {
                            switch (selectionItem.Type) // select the item using its type
                            {
                                case FileAttributeType.File:
                                    // For a single file, its parent folder is always saved as a
                                    // folder row, even when the file is filtered out or the parent
                                    // is a reparse point, in which case Save gets an empty list.
                                    // For example, selecting C:\a\b.txt stores folder C:\a and, if
                                    // it matches, file b.txt.
                                    var newDirectory = GetDirectoryInfo(_filesystem.Path.GetDirectoryName(selectionItem.ItemPath));
                                    var newFiles = new List<AnalyserFile>();
                                    if (!newDirectory.IsReparsePoint)
                                    {
                                        var fi = ScanFileWin(selectionItem.ItemPath, filterMatcher);
                                        if (fi != null) // the file is not filtered
                                        {
                                            newFiles.Add(fi);
                                        }
                                    }

                                    Save(newDirectory, newFiles, transaction);
                                    break;
                                // Group scans only fill the in-memory machine list, so no
                                // transaction is passed.
                                case FileAttributeType.Group: // groups
                                    ScanGroup(selectionItem.ItemPath);
                                    break;
                                case FileAttributeType.Folder:
                                    ScanFolderWin(selectionItem.ItemPath, filterMatcher, transaction);
                                    break;
                            }

                            // Returning here skips Commit, so the rows inserted in this phase are
                            // not committed and the file-type phase never runs; the finally block
                            // still reports the cancellation.
                            if (_cancelAnalysis)
                            {
                                return;
                            }
                        }

                        transaction.Commit();
                    }
                }

                using (var transaction = DbConnection.BeginTransaction())
                {
                    // Every file's type is reset first, then assigned once per extension of each
                    // group. An extension ".pdf" becomes the LIKE pattern "%.pdf", which matches
                    // names ending in it.
                    DbConnection.Execute(DapperAnalyserRequests.UpdateFileTypeNone, null, transaction);
                    foreach (var group in _fileGroups)
                    {
                        foreach (var ext in group.Extensions)
                        {
                            // Cancelling in this phase also leaves its transaction uncommitted,
                            // while the scan data committed in phase one stays.
                            if (_cancelAnalysis)
                            {
                                return;
                            }
                            DbConnection.Execute(DapperAnalyserRequests.UpdateFileType, new { Extension = $"%{ext}", FileType = group.ResourceKey }, transaction);
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while analysing selection");
                // The error is logged and rethrown unchanged, so the caller still sees the
                // failure.
                throw;
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so the out
                // value always reflects the cancel flag.
                cancelled = _cancelAnalysis;
            }
        }

        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            return _repository.GetFilesDetails(filters, sortProperty, sortDirection).Select(detail => new AnalysisResultFileItem(detail)).ToList();
        }

        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            return _repository.GetFoldersDetails(filters, sortProperty, sortDirection).Select(detail => new AnalysisResultFolderItem(detail)).ToList();
        }

        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachineAnalysisResult(FileFilter filter)
        {
            var virtualMachines = _repository.GetVirtualMachinesDetails(filter);
            if (virtualMachines == null)
            {
                // A null from the repository is passed through as null rather than turned into an
                // empty list.
                return null;
            }
            return virtualMachines.Select(detail => new AnalysisResultVirtualMachineItem(detail)).ToList();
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

        void CreateDatabase()
        {
            // Each analyser starts from an empty file: any leftover database with the same name is
            // deleted before the schema script is applied.
            var databaseFile = _databaseName + ".db";
            if (_filesystem.File.Exists(false, databaseFile))
            {
                _filesystem.File.Delete(databaseFile);
            }

            _dbConnectionFactory = new DbConnectionFactory(databaseFile);
            _dbConnectionFactory.CreateDatabase("SchemaDiskAnalyser.sql");
        }

        void Save(AnalyserDirectory newDirectory, IEnumerable<AnalyserFile> newFiles, IDbTransaction transaction)
        {
            // The folder row is inserted first so its new id can be copied onto each file. Single
            // throws unless the insert query returns exactly one id.
            newDirectory.FolderId = DbConnection.Query<long>(DapperAnalyserRequests.AddFolder, newDirectory, transaction).Single();
            foreach (var newFile in newFiles)
            {
                newFile.FolderId = newDirectory.FolderId;
                newFile.FileId = DbConnection.Query<long>(DapperAnalyserRequests.AddFile, newFile, transaction).Single();
            }
        }

        FilterMatcher GetFilterMatcher(IEnumerable<FileFilter> fileFilters)
        {
            // Each FileFilter is turned back into text and parsed as a selection filter, together
            // with the configured file groups, so the matcher can resolve group-based filters.
            return FileFilterHelper.MakeFilterMatcher(fileFilters.Select(f => new SelectionFilter() { Filter = f.ToString() }).ToList<ISelectionFilter>(), _fileGroups);
        }

        AnalyserFile ScanFileWin(string path, FilterMatcher filterMatcher)
        {
            try
            {
                // Returns null when the file is listed as excluded, when it fails the filter, or
                // when reading it throws. That last case is only logged as a warning, so one
                // unreadable file does not stop the scan.
                var fi = _filesystem.GetFileInfo(false, path);
                var newDirectory = new AnalyserDirectory()
                {
                    Path = fi.FullName,
                    ModificationTime = fi.ModificationDate,
                };

                // Exclusion is an exact, case-sensitive string match against the file's full name.
                if (_selections.Any(p => p.Excluded && p.ItemPath == fi.FullName))
                {
                    return null;
                }
                var newFile = new AnalyserFile()
                {
                    FileName = fi.FileName,
                    Directory = newDirectory,
                    Size = fi.Size,
                    ModificationTime = fi.ModificationDate,
                    IsSystem = fi.IsSystem,
                    IsHidden = fi.IsHidden,
                    IsPathTooLong = fi.IsPathTooLong,
                    IsAccessDenied = fi.IsAccessDenied,
                    IsReparsePoint = fi.IsReparsePoint
                };

                // The matcher returns true for items to keep; a file that fails it yields null.
                if (filterMatcher(newFile))
                {
                    return newFile;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Cannot add file '" + path + "' to analyser database, " + e.Message);
            }

            return null;
        }

        void ScanFolderWin(string path, FilterMatcher filterMatcher, IDbTransaction transaction)
        {
            // A path listed as excluded stops the whole subtree here, because recursion never goes
            // below it.
            if (_selections.Any(s => s.ItemPath == path && s.Excluded))
            {
                return;
            }

            AnalyserDirectory newDirectory;
            var newFiles = new List<AnalyserFile>();

            // get directory info
            try
            {
                newDirectory = GetDirectoryInfo(path);
                if (newDirectory == null)
                {
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A folder that cannot be read is still recorded, flagged as access denied, so it
                // appears in the results instead of vanishing.
                newDirectory = new AnalyserDirectory()
                {
                    Path = path,
                    IsAccessDenied = true
                };
            }
            catch (Exception e)
            {
                _logger.Warn("Cannot analyse folder '" + path + "', " + e.Message);
                return;
            }

            // check filter
            if (!filterMatcher(newDirectory))
            {
                // A folder rejected by the filter drops its whole subtree, not just its own row,
                // since neither its files nor its subfolders are visited.
                return;
            }

            // Reparse points are saved but not descended into, so linked trees are not followed.
            if (!newDirectory.IsReparsePoint)
            {
                // get files in the current folder

                try
                {
                    var files = _filesystem.Directory.GetFiles(path);
                    // FilesCount is taken before filtering, so it can be larger than the number of
                    // file rows saved. For example, 10 files of which 3 match give FilesCount 10
                    // and 3 file rows.
                    newDirectory.FilesCount = files.Length;
                    foreach (var itemPath in files)
                    {
                        if (_cancelAnalysis)
                        {
                            // Returning here skips Save for this folder; the transaction is not
                            // committed in that case either.
                            return;
                        }

                        var fi = ScanFileWin(itemPath, filterMatcher);
                        if (fi != null) // the file is not filtered
                        {
                            newFiles.Add(fi);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // A denied file listing only flags the folder; the subfolder pass below still
                    // runs.
                    newDirectory.IsAccessDenied = true;
                }
                catch (Exception e)
                {
                    _logger.Warn("Cannot get file list for '" + path + "', " + e.Message);
                }

                // get the all sub folders of the current folder	
                try
                {
                    foreach (var itemPath in _filesystem.Directory.GetDirectories(false, path, "*"))
                    {
                        if (_cancelAnalysis)
                        {
                            return;
                        }

                        // Recursion is depth-first and Save runs after it, so each subfolder's
                        // rows are inserted before its parent's row.
                        ScanFolderWin(itemPath, filterMatcher, transaction);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    newDirectory.IsAccessDenied = true;
                }
                catch (Exception e)
                {
                    _logger.Warn("Cannot get sub folder for '" + path + "', " + e.Message);
                }
            }

            // add the current folder to the analyser
            Save(newDirectory, newFiles, transaction);
        }

        AnalyserDirectory GetDirectoryInfo(string path)
        {
            // The folder's flags are copied straight from the filesystem info; this method always
            // returns a new object.
            var di = _filesystem.GetFolderInfo(false, path);
            return new AnalyserDirectory()
            {
                Path = di.FullName,
                ModificationTime = di.ModificationDate,
                IsPathTooLong = di.IsPathTooLong,
                IsAccessDenied = di.IsAccessDenied,
                IsSystem = di.IsSystem,
                IsHidden = di.IsHidden,
                IsReparsePoint = di.IsReparsePoint
            };
        }

        void ScanGroup(string path)
        {
            // The path is split on the directory separator with empty parts dropped. The first
            // part picks the group kind and the part count picks the depth. For example, "Custom
            // Applications\<id>\<uuid>" has 3 parts and is treated as a single VMware machine,
            // while "Hyper-V\VM1" has 2 parts and is treated as a single Hyper-V machine. Other
            // roots and other depths do nothing.
            var splittedPath = path.Split(new[] {System.IO.Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);
            var root = splittedPath[0];
            switch (root)
            {
                case "Custom Applications":
                    switch (splittedPath.Length)
                    {
                        case 1: // root folder case: scan all VMs
                            ScanCustomApplis();
                            break;
                        case 2: // application folder
                            // Applications of any type other than VMware hypervisor are ignored at
                            // this depth and at the next.
                            var app = _manager.GetCustomApplication(CustomApplicationPathHelper.GetCustomApplicationId(path));
                            if (app.Type == GroupApplicationType.VMwareHypervisor)
                            {
                                ScanVMwareAppli(app);
                            }
                            break;
                        case 3: // single VM
                            var application = _manager.GetCustomApplication(CustomApplicationPathHelper.GetCustomApplicationId(path));
                            if (application.Type == GroupApplicationType.VMwareHypervisor)
                            {
                                var vmWareConfig = application.GetParameters<VMwareHypervisorItem>();
                                var host = _container.Resolve<IVmHost>();
                                // Connects with the application's stored settings. A null machine
                                // from the lookup is skipped by AddVMwareMachineToAnalyser.
                                host.Connect(vmWareConfig.Server, vmWareConfig.User, vmWareConfig.Password, vmWareConfig.Port, vmWareConfig.NfcHostPort);
                                var vm = host.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmUuid(path));
                                AddVMwareMachineToAnalyser(vm, application.Name);
                            }
                            break;
                    }
                    break;
                case "Hyper-V":
                    var environment = _container.Resolve<ServiceCommon.Environment.IEnvironment>();
                    switch (splittedPath.Length)
                    {
                        case 1: // root folder case: scan virtual machine
                            ScanHyperVMachines(environment, path);
                            break;
                        case 2: // single virtual machine
                            AddHyperVMachineToAnalyser(environment, path);
                            break;
                    }

                    break;
            }
        }

        void ScanHyperVMachines(ServiceCommon.Environment.IEnvironment environment, string path)
        {
            var groupBrowserManager = _container.Resolve<IGroupBrowserManager>();
            // StartLoadingGroup returns an id that must be passed to StopLoadingGroup; the finally
            // block ends loading even if enumeration throws.
            var groupId = groupBrowserManager.StartLoadingGroup(path);
            try
            {
                foreach (var group in groupBrowserManager.GetNextGroupItems(groupId, 0))
                {
                    // Machines that have their own Included selection are skipped here, so this
                    // root scan does not add an entry for them.
                    if (!_selections.Any(s => s.ItemPath == group.VirtualPath && s.State == SelectionItemState.Included))
                    {
                        AddHyperVMachineToAnalyser(environment, group.VirtualPath);
                    }
                }
            }
            finally
            {
                groupBrowserManager.StopLoadingGroup(groupId);
            }
        }

        void AddHyperVMachineToAnalyser(ServiceCommon.Environment.IEnvironment environment, string path)
        {

            // The second path part is taken as the machine name, so "Hyper-V\VM1" gives "VM1"; a
            // path with only one part throws here.
            var name = path.Split(new[] {System.IO.Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries)[1];
            var status = environment.GetHyperVStatus(name);
            // The tools flag is true only when a status exists, VSS is enabled and VSS is reported
            // as installed.
            var vm = new AnalyserVirtualMachine
            {
                IsCBTEnabled = true, // always true for Hyper-V
                Path = path,
                Name = name,
                IsToolsInstalled = status != null && status.VssEnabled && status.VssStatus == VssStatus.Installed
            };
            _analyserVirtualMachines.Add(vm);
        }

        void ScanCustomApplis()
        {
            foreach (var app in _manager.GetCustomApplications())
            {
                // Only VMware hypervisor applications are scanned. An application is skipped when
                // "Custom Applications\" plus its id appears as an Included selection.
                if (app.Type == GroupApplicationType.VMwareHypervisor && !_selections.Any(s => s.ItemPath == "Custom Applications\\" + app.Id && s.State == SelectionItemState.Included))
                {
                    ScanVMwareAppli(app);
                }
            }
        }

        void ScanVMwareAppli(CustomApplication app)
        {
            var config = app.GetParameters<VMwareHypervisorItem>();

            var hostExplorer = _container.Resolve<IVmHost>();
            // Each scanned application resolves its own host and connects with its stored settings
            // before listing machines.
            hostExplorer.Connect(config.Server, config.User, config.Password, config.Port, config.NfcHostPort);

            foreach (var virtualMachine in hostExplorer.GetVmMachines())
            {
                string virtualPath = CustomApplicationPathHelper.CreateVMwareVirtualPath(app.Id, virtualMachine.Uuid);
                // The same Included-selection skip is applied per machine, using the virtual path
                // built from the application id and the machine UUID.
                if (!_selections.Any(s => s.ItemPath == virtualPath && s.State == SelectionItemState.Included))
                {
                    AddVMwareMachineToAnalyser(virtualMachine, app.Name);
                }
            }
        }

        void AddVMwareMachineToAnalyser(IVmMachine vm, string appName)
        {
            // A null machine is ignored, so a failed lookup adds nothing rather than throwing.
            if (vm == null)
            {
                return;
            }

            var customAppService = _container.Resolve<ICustomApplications>();
            var analyserVm = new AnalyserVirtualMachine()
            {
                IsCBTEnabled = vm.IsChangeBlockTrackingEnabled,
                IsToolsInstalled = customAppService.CheckVMIntegrationToolsOK(vm),
                Path = appName + "\\" + vm.Uuid,
                Name = vm.Name
            };
            _analyserVirtualMachines.Add(analyserVm);
        }
    }
}
