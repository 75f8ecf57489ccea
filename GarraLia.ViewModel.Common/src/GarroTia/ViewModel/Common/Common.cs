using System;
using GarroTia.Utils;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib;

namespace GarroTia.ViewModel.Common
{
    /// <summary>
    /// A configuration screen whose edits can be checked for changes, saved or discarded.
    /// </summary>
    public interface IConfigurationViewModel
    {
        bool IsDirty { get; }

        bool Save();

        void CancelChanges();
    }

    public enum OptionsPages
    {
        FileManagement,
        Script
    }

    /// <summary>
    /// Tells whether the file tree is built from the database or from the disk.
    /// </summary>
    public enum FileSystemFactoryType
    {
        DB,
        IO
    }


    /// <summary>
    /// A page of the options window. Each page validates and saves its own part of the saveset.
    /// </summary>
    public interface IOptionPageViewModel
    {
        // IsValid est true si les infos actuelles sont valides, dans le cas contraire renvoie false et donne dans errorMessage un message d'erreur si isWarning est false et un message d'attention sinon.
        bool IsValid(out string errorMessage, out bool isWarning);

        void Save(IRemotingSaveSet remotingSaveset);

        // Reload recharges les options en sauvegardant les valeurs courantes et restaure la sauvegarde sur l'ihm
        void Reload();

    }

    // Interface permettant au viewModel du ConfigurationWindow de demander la fermeture de la messageBox
    public interface IHolderWindowViewModel
    {
        // demande à fermer la window avec l'action correspondant au clique choisi par l'utilisateur ('yes', 'ok', 'no', 'cancel')
        void CloseMessageBox(WindowCloseAction closeAction);
    }

    #region User Action Tracking

    /// <summary>
    /// Action kinds logged by UserActionSerializer under their names. The members before None take
    /// the implicit values 0 to 26.
    /// </summary>
    public enum UserActionType
    {
        SetEncryptionMode,
        ResetEncryptionMode,

        ConfigConnection,
        ConfigFileGroup,
        ConfigGeneral,
        ConfigProtection,
        ConfigPerformance,
        ConfigExecutionOptions,

        Diagnostic,

        StartTransfer,
        CancelTransfer,
        DeleteReport,

        SavesetCreation,
        SavesetOption,
        SavesetSelection,
        SavesetPlanif,
        SavesetDelete,
        SavesetPriority,
        SavesetRestore,
        SavesetRestoreLocation,
        SavesetRestoreVersion,
        CreateFolder,
        RenameFolder,
        TransferePause,
        TransfereContinue,
        SavesetRenamed,
        ConfigAlertsOptions,

        /// <summary>
        /// None is pinned to 27, right after the last implicit value. A member added above it would
        /// take 27 as well.
        /// </summary>
        None = 27
    }

    #endregion
}
