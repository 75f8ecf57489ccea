/*
 * Exposes configured custom applications, which are remote SQL Server databases and VMware
 * hypervisors, as group items that can be browsed and selected. GetApplications builds the browse
 * tree from preferences and, for a hypervisor, from its live VM list. PrepareSelection then turns
 * a chosen item into real files: a fresh SMO backup file for SQL Server, or per-VM file info for
 * VMware. CleanSelection deletes SQL dump files afterwards. Preferences, the Unity container and
 * impersonation are set through property injection, so they are null until the container has
 * filled the object.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Core;
using GarraLia.VMwareLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using NLog;
using Unity;

namespace GarraLia.IOSystem.GroupSystem.CustomApplications
{
    public class CustomApplicationsService : ICustomApplications
    {
        #region Fields

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IImpersonation Impersonation { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// An iterator, so nothing runs until it is enumerated; a VMware connection is made only
        /// when the caller starts reading items. One path segment lists every configured
        /// application, two segments expand the application whose id is paths[1], and any other
        /// count yields nothing.
        /// </summary>
        public IEnumerable<GroupItem> GetApplications(IList<string> paths)
        {
            if (paths.Count == 1)
            {
                foreach (var customApplicationItem in PreferencesManager.GetCustomApplications())
                {
                    // For example, an application with id "A1" gets the virtual path "Custom
                    // Applications\A1".
                    string virtualPath = "Custom Applications\\" + customApplicationItem.Id;
                    var groupItem = new CustomGroupItem(customApplicationItem.Name, virtualPath, customApplicationItem.Type)
                    {
                        ApplicationId = customApplicationItem.Id,
                        Selection = customApplicationItem.Type == GroupApplicationType.RemoteSqlServer
                                                ? new List<ISelectionItem>()
                                                {
                                                    new SelectionItem(virtualPath, FileAttributeType.Directory)
                                                }
                                                : null
                    };

                    yield return groupItem;
                }
            }
            else if (paths.Count == 2)
            {
                CustomApplication app = PreferencesManager.GetCustomApplication(paths[1]);
                // Only hypervisors are expanded at the second level; any other application type
                // yields no children.
                if (app.Type == GroupApplicationType.VMwareHypervisor)
                {
                    var hypervisor = app.GetParameters<VMwareHypervisorItem>();
                    var vmHost = Container.Resolve<VmWareHost>();

                    vmHost.Connect(hypervisor.Server, hypervisor.User, hypervisor.Password, hypervisor.Port, hypervisor.NfcHostPort);
                    IVmMachine[] vmMachines = vmHost.GetVmMachines();
                    foreach (var vm in vmMachines)
                    {
                        // Declared outside the try because C# does not allow yield return inside a
                        // try that has a catch; the item is built inside and yielded after it.
                        CustomGroupItem groupItem;
                        try
                        {
                            var files = new List<ISelectionItem>();
                            SelectionItemState state = SelectionItemState.NotSelected;
                            string name = vm.Name;
                            // A VM without a name is still listed, under a placeholder built from
                            // its UUID and in the Error state; the same state is copied onto each
                            // of its file entries.
                            if (vm.Name.IsNullOrEmpty())
                            {
                                state = SelectionItemState.Error;
                                name = "*** " + vm.Uuid + " ***";
                                _logger.Warn("Name is empty for Virtual Machine UUID " + vm.Uuid);
                            }

                            foreach (var filename in vm.Files)
                            {
                                files.Add(new SelectionItem(filename, FileAttributeType.Directory) { State = state });
                            }

                            groupItem = new CustomGroupItem(name, CustomApplicationPathHelper.CreateVMwareVirtualPath(app.Id, vm.Uuid), GroupApplicationType.VMwareHypervisor, state)
                            {
                                ApplicationId = app.Id,
                                Selection = files
                            };
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "GetApplication for custom application " + vm.Name + " - "+ vm.Uuid + " has failed");
                            // A failure on one VM is logged and that VM is skipped, so the
                            // remaining machines are still listed.
                            continue;
                        }

                        yield return groupItem;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false while the preferences manager has not been injected, instead of throwing.
        /// </summary>
        public bool HasGroupItems()
        {
            if (PreferencesManager == null)
            {
                return false;
            }
            return PreferencesManager.GetCustomApplications().Any();
        }

        /// <summary>
        /// Failures during preparation come back as the returned exception instead of being thrown;
        /// item.Selection is replaced with the prepared entries in both cases.
        /// </summary>
        public Exception PrepareSelection(CustomGroupItem item)
        {
            CustomApplication customApplication = PreferencesManager.GetCustomApplication(item.ApplicationId);
            CustomApplicationInfo customApplicationInfo = PrepareSelectionForApplication(customApplication, item);

            item.Selection = customApplicationInfo.Selection.ToList<ISelectionItem>();
            return customApplicationInfo.PrepareException;
        }

        private CustomApplicationInfo PrepareSelectionForApplication(CustomApplication customApplication, CustomGroupItem groupItem)
        {
            var customApplicationInfo = new CustomApplicationInfo
            {
                Guid = customApplication.Id
            };
            switch (customApplication.Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    var remoteSqlServer = RemoteSqlServerItem.Create(customApplication.Parameters);
                    // The dump name joins the database name with the current local time in
                    // yy_MM_dd_HH_mm_ss form, so each preparation writes to a new file.
                    string dumpFile = string.Format("{0}_Full_Backup_{1:yy_MM_dd_HH_mm_ss}.bak", remoteSqlServer.DatabaseName, DateTime.Now);
                    try
                    {
                        CreateDump(remoteSqlServer, dumpFile);
                        _logger.Info("Preparation for custom application " + customApplication.Name + " has succeed, database dumped in file " + dumpFile);
                    }
                    catch (Exception ex)
                    {
                        customApplicationInfo.PrepareException = ex;
                        _logger.Error(ex, "Preparation for custom application " + customApplication.Name + " has failed");
                    }
                    finally
                    {
                        // Assigned in finally, so even a failed dump leaves a selection naming the
                        // expected file. The backup is written under LocalDumpPath while this
                        // entry points under RemoteDumpPath, both with the same file name.
                        customApplicationInfo.Selection = new List<CustomApplicationItem>
                                                                  {
                                                                      new CustomApplicationItem(Path.Combine(remoteSqlServer.RemoteDumpPath, dumpFile), FileAttributeType.File)
                                                                  };
                    }

                    break;
                case GroupApplicationType.VMwareHypervisor:
                    var files = new List<CustomApplicationItem>();
                    try
                    {
                        // The list is attached before any work, so the early return for a virtual
                        // path without a UUID gives an empty selection instead of none.
                        customApplicationInfo.Selection = files;

                        string uuid = CustomApplicationPathHelper.GetVMwareVmUuid(groupItem.VirtualPath);
                        if (uuid == null)
                        {
                            return customApplicationInfo;
                        }

                        var hypervisor = customApplication.GetParameters<VMwareHypervisorItem>();

                        var vmHost = Container.Resolve<VmWareHost>();

                        vmHost.Connect(hypervisor.Server, hypervisor.User, hypervisor.Password, hypervisor.Port, hypervisor.NfcHostPort);
                        IVmMachine vm = vmHost.GetVmMachine(uuid);

                        // Each path already chosen on the group item is replaced by the file info
                        // the host reports for that path on the VM.
                        files.AddRange(groupItem.Selection.Select(sel => new CustomApplicationItem(vmHost.GetFileInfoFromMachine(vm, sel.ItemPath), FileAttributeType.Directory)));

                        _logger.Info("Preparation for VMWare custom application " + customApplication.Name + " has succeed");
                    }
                    catch (Exception ex)
                    {
                        customApplicationInfo.PrepareException = ex;
                        _logger.Error(ex, "Preparation for VMWare custom application " + customApplication.Name + " has failed");
                    }
                    finally
                    {
                        customApplicationInfo.Selection = files;
                    }

                    break;
            }
            return customApplicationInfo;
        }

        /// <summary>
        /// Any failure (bad parameters, connection or lookup) is logged and reported as false.
        /// </summary>
        public bool CheckVMIntegrationToolsOK(CustomGroupItem item)
        {
            CustomApplication customApplication = PreferencesManager.GetCustomApplication(item.ApplicationId);
            try
            {
                var hypervisor = customApplication.GetParameters<VMwareHypervisorItem>();
                var vmHost = Container.Resolve<VmWareHost>();

                vmHost.Connect(hypervisor.Server, hypervisor.User, hypervisor.Password, hypervisor.Port, hypervisor.NfcHostPort);
                IVmMachine vm = vmHost.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmUuid(item.VirtualPath));
                return CheckVMIntegrationToolsOK(vm);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "checking for VMWare custom application " + customApplication.Name + " has failed");
            }

            return false;
        }

        public bool CheckVMIntegrationToolsOK(IVmMachine vm)
        {
            // A powered-off VM passes whatever its tools status is; a VM in any other power state
            // needs ToolsOk.
            return vm.PowerState == PowerState.Off || vm.ToolsStatus == VmToolsStatus.ToolsOk;
        }

        /// <summary>
        /// Only remote SQL Server groups hold generated files, their dump files, so every other
        /// group type is left untouched.
        /// </summary>
        public void CleanSelection(IGroupItem group, IFileSystem fileSystem)
        {
            if (group.GroupType != GroupApplicationType.RemoteSqlServer)
            {
                return;
            }

            var customGroupItem = group as CustomGroupItem;

            foreach (ISelectionItem selectionItem in customGroupItem.Selection)
            {
                // Each file is deleted on its own; a failure is logged as a warning and the loop
                // goes on with the next entry.
                try
                {
                    fileSystem.File.Delete(selectionItem.ItemPath);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error while deleting file " + selectionItem.ItemPath);
                }
            }

            _logger.Info("Custom application " + customGroupItem.ApplicationId + " has been cleaned.");
        }

        #endregion

        #region Private Methods

        private void CreateDump(RemoteSqlServerItem remoteSqlServerItem, string dumpFile)
        {
            // With Windows authentication the whole connection and backup run inside an
            // impersonation context for the stored credential; otherwise the using statement
            // receives null, which C# accepts and simply does not dispose.
            using (remoteSqlServerItem.WindowsAuthentication ? Impersonation.CreateWindowsImpersonationContext(remoteSqlServerItem.ImpersonationCredentialId) : null)
            {
                Server server = CreateConnection(remoteSqlServerItem);
                // A full, non-incremental database backup, with log truncation set to
                // TruncateOnly.
                var backup = new Backup
                {
                    Action = BackupActionType.Database,
                    BackupSetDescription = "Full backup of " + remoteSqlServerItem.DatabaseName,
                    BackupSetName = remoteSqlServerItem.DatabaseName + " Backup",
                    Database = remoteSqlServerItem.DatabaseName,
                    Incremental = false,
                    LogTruncation = BackupTruncateLogType.TruncateOnly
                };

                var device = new BackupDeviceItem(Path.Combine(remoteSqlServerItem.LocalDumpPath, dumpFile), DeviceType.File);
                backup.Devices.Add(device);
                backup.SqlBackup(server);
                // The device is detached after the backup so the Backup object no longer refers to
                // the dump file.
                backup.Devices.Remove(device);
            }
        }

        private Server CreateConnection(RemoteSqlServerItem remoteSqlServerItem)
        {
            // For example, instance "db01" on port 1433 gives "tcp:db01,1433", which forces TCP to
            // that exact port.
            var connectionString = string.Format("tcp:{0},{1}", remoteSqlServerItem.InstanceName, remoteSqlServerItem.Port);
            if (!remoteSqlServerItem.WindowsAuthentication)
            {
                return CreateServerConnection(connectionString, remoteSqlServerItem.Login, remoteSqlServerItem.Password);
            }
            else
            {
                // The caller holds the impersonation context under the stored credential for the
                // whole use of the connection.
                return CreateServerConnection(connectionString);
            }
        }

        private Server CreateServerConnection(string instance, string login = null, string password = null)
        {
            try
            {
                // A null login selects the single-argument ServerConnection constructor, so the
                // current (possibly impersonated) Windows identity is used.
                ServerConnection serverConnection = login == null ? new ServerConnection(instance) : new ServerConnection(instance, login, password);
                var server = new Server(serverConnection);

                // Reading server.Version makes SMO actually contact the server, so a connection
                // failure is raised inside this try.
                _logger.Info(string.Format("Connected to remote Sql server {0}, version : {1}", instance, server.Version));

                return server;
            }
            catch (ConnectionFailureException ex)
            {
                _logger.Error("Cannot connect to remote SQL server " + instance, ex);
                // When SMO wraps the cause, the inner exception is thrown in place of the wrapper,
                // so callers see the underlying error.
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                throw;
            }
        }

        private bool CheckVMwareConnection(VMwareHypervisorItem vmWareHypervisorItem)
        {
            try
            {
                var vmHost = Container.Resolve<VmWareHost>();
                vmHost.Connect(vmWareHypervisorItem.Server, vmWareHypervisorItem.User, vmWareHypervisorItem.Password, vmWareHypervisorItem.Port, vmWareHypervisorItem.NfcHostPort);
                // Listing the hosts serves as a probe that the connection and credentials work.
                // This method either returns true or throws; it never returns false.
                vmHost.GetVmHosts();

                _logger.Info("Connected to vSphere " + vmWareHypervisorItem.Server);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot connect to vSphere " + vmWareHypervisorItem.Server);
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Succeeds silently or throws: SQL Server needs a reachable instance that holds the
        /// configured database, and VMware needs a working hypervisor connection. Other application
        /// types are not checked.
        /// </summary>
        public void TestCustomApplication(CustomApplication customApplication)
        {
            switch (customApplication.Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    var remoteSqlServer = customApplication.GetParameters<RemoteSqlServerItem>();
                    using (remoteSqlServer.WindowsAuthentication ? Impersonation.CreateWindowsImpersonationContext(remoteSqlServer.ImpersonationCredentialId) : null)
                    {
                        Server server = CreateConnection(remoteSqlServer);
                        // Database names are compared with PathEquals, and the existence check
                        // runs under the same impersonation context as the connection.
                        bool dataBaseExists = server.Databases.Cast<object>().Select(database => database as Database).Any(db => db.Name.PathEquals(remoteSqlServer.DatabaseName));
                        if (!dataBaseExists)
                        {
                            throw new ConnectionFailureException("The database " + remoteSqlServer.DatabaseName + " does not exist or is invalid");
                        }
                    }
                    break;
                case GroupApplicationType.VMwareHypervisor:
                    var hypervisor = customApplication.GetParameters<VMwareHypervisorItem>();
                    if (!CheckVMwareConnection(hypervisor))
                    {
                        throw new ConnectionFailureException("The hypervisor " + hypervisor.Server + " does not exist or is invalid");
                    }
                    break;
            }
        }
    }
}
