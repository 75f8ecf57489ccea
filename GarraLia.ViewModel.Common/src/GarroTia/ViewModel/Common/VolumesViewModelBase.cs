/*
 * Builds the list of volumes a save set can select and keeps it in step with a shared selection
 * list and its file statistics. Init must run first: it loads the volumes from the remoting
 * client, marks those already selected or unselectable, and adds placeholder items for selections
 * that match no current volume. After that, each selection toggle adds or removes a selection
 * entry and adjusts the count and total used space. On an OK close, ConfirmClose lets the user
 * drop selections that point at no known volume, logs that choice, makes sure every selected
 * volume has an entry, and marks the count as complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GarroTia.Common.Service;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Common.Utils.Collections;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.ViewModel.Common.Explorer;

namespace GarroTia.ViewModel.Common
{
    public abstract class VolumesViewModelBase : ViewModelBase, IDisposable
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly RangeObservableCollection<ISelectionItem> _selections;
        private readonly IRemotingSaveSet _remotingSaveSet; 
        private IEnumerable<GarroTia.RemotingSharedLib.Business.IOSystem.VolumeInformations> _volumesInfo;
        private ObservableCollection<VolumeItemViewModel> _volumeItemViewModels; 

        private readonly FileStatisticsModel _fileStatisticsModel;

        protected VolumesViewModelBase(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet,
            FileStatisticsModel fileStatisticsModel)
        {
            // Missing statistics or selections are replaced with empty ones, so later code never
            // checks for null.
            _fileStatisticsModel = fileStatisticsModel != null ? fileStatisticsModel : new FileStatisticsModel();

            _selections = selections != null ? selections : new RangeObservableCollection<ISelectionItem>();
            _modelSelector = modelSelector;
            _remotingSaveSet = remotingSaveSet;
        } 

        public void Init()
        {
            // The wait cursor stays up until the using block ends, covering the remote call and
            // the list build.
            using (GetService<ICursorService>().ShowWaitCursor())
            {
                _volumesInfo = _modelSelector.RemotingClientInstance.GetDisksAndVolumes();

                VolumeItemViewModels = new ObservableCollection<VolumeItemViewModel>();

                foreach (var volume in _volumesInfo)
                {
                    var checkSelection = _selections.Any(selection => selection.ItemPath == volume.Name);
                    // IsSelected is set in the initializer before the handler is attached, so this
                    // initial state does not go through VolumeItemViewModelSelectionChanged.
                    var volumeItemViewModel = new VolumeItemViewModel(volume)
                        {
                            IsSelected = checkSelection || volume.IsUnselectable
                        };

                    volumeItemViewModel.SelectionChanged += VolumeItemViewModelSelectionChanged;
                    VolumeItemViewModels.Add(volumeItemViewModel);
                
                    // The lookup above compares names exactly, while this one uses
                    // IsIdenticalPath, so a volume matched only by the looser comparison is not
                    // added again. Only entries added here update the statistics.
                    if (volumeItemViewModel.IsSelected && !_selections.Any(s => s.ItemPath.IsIdenticalPath(volumeItemViewModel.VolumeInfos.Name)))
                    {
                        _selections.Add(new SelectionItem { ItemPath = volumeItemViewModel.VolumeInfos.Name, Type = GarroTia.RemotingSharedLib.Business.FileAttributeType.Volume, State = GarroTia.RemotingSharedLib.Business.SelectionItemState.Selected });
                        _fileStatisticsModel.TotalCount++;
                        _fileStatisticsModel.TotalSize = _fileStatisticsModel.TotalSize+ (long) volume.UsedSpace;
                    }
                }

                // A selection with no matching volume gets an unselectable placeholder labelled
                // with its path, so it still appears in the list.
                foreach (ISelectionItem slection in _selections)
                {
                    if (VolumeItemViewModels.All(volume => volume.VolumeInfos.Name != slection.ItemPath))
                    {
                        // The constructor first sets IsSelected to true because the placeholder is
                        // unselectable; the initializer then sets it to false while no handler is
                        // attached.
                        VolumeItemViewModel volumeItemViewModel =
                            new VolumeItemViewModel (new RemotingSharedLib.Business.IOSystem.VolumeInformations
                                {
                                    Label=slection.ItemPath, IsUnselectable = true, Name = slection.ItemPath
                                })
                                { IsSelected = false };

                        volumeItemViewModel.SelectionChanged += VolumeItemViewModelSelectionChanged;
                        VolumeItemViewModels.Add(volumeItemViewModel);
                    }
                }
            }
        }

        private void VolumeItemViewModelSelectionChanged(VolumeItemViewModel sender)
        {
            if (sender.IsSelected)
            {
                // Example: selecting a volume with 40 used bytes adds one entry, adds 1 to
                // TotalCount and adds 40 to TotalSize.
                _selections.Add(new SelectionItem { ItemPath = sender.VolumeInfos.Name, Type = GarroTia.RemotingSharedLib.Business.FileAttributeType.Volume, State = GarroTia.RemotingSharedLib.Business.SelectionItemState.Selected });
                _fileStatisticsModel.TotalCount++;
                _fileStatisticsModel.TotalSize = _fileStatisticsModel.TotalSize + (long)sender.VolumeInfos.UsedSpace;
            }
            else
            {
                // Removes every entry with this exact name but lowers the count by exactly one.
                _selections.RemoveAll(selection => selection.ItemPath == sender.VolumeInfos.Name);
                _fileStatisticsModel.TotalCount--;
                _fileStatisticsModel.TotalSize = _fileStatisticsModel.TotalSize - (long)sender.VolumeInfos.UsedSpace;
            }
        }

        public ObservableCollection<VolumeItemViewModel> VolumeItemViewModels
        {
            get { return _volumeItemViewModels; }
            set
            {
                SetProperty(ref _volumeItemViewModels, value, "VolumeItemViewModels");
                
            }
        }

        public IViewModelSelector ModelSelector
        {
            get { return _modelSelector; }
        }

        public ObservableCollection<ISelectionItem> Selections
        {
            get { return _selections; }
        }

        public FileStatisticsModel FileStatistics
        {
            get { return _fileStatisticsModel; }
        }

        public void Dispose()
        {
        }

        public void ConfirmClose(CancelEventArgs e, bool? result)
        {
            if (result == true)
            {
                // Runs before the count is marked complete, so the statistics flag is set only
                // after the selection list is final.
                CheckUnreachablePaths();
                _fileStatisticsModel.IsCountComplete = true;
            }
        }

        private void CheckUnreachablePaths()
        {
            // A selection counts as unreachable when no volume loaded by Init has its exact path
            // as its name.
            ISelectionItem[] unreachableItems = _selections.Where(IsUnreachable).ToArray();
            if (unreachableItems.Any())
            {
                UnreachableSelectionViewModel viewModel = new UnreachableSelectionViewModel(unreachableItems);
                bool? dialogResult = GetService<IDialogService>().Show(viewModel);

                if (dialogResult == true)
                {
                    // Copied to an array so that removing from _selections does not affect the
                    // sequence being read.
                    var selectionsToRemove = viewModel.GetSelectionsToRemove().ToArray();
                    foreach (var selection in selectionsToRemove)
                    {
                        _selections.Remove(selection);
                    }

                    // InitialSelections is read after the removal, so it holds the selections that
                    // remain, while RemovedSelections lists the dropped ones with the reason
                    // "Unreachable".
                    var data = new {  SaveSetName = _remotingSaveSet?.SaveSetName, OperationType = OperationType.ShowPath, InitialSelections = _selections.Select(s => new { Excluded = s.Excluded, Path =s.ItemPath}).ToArray(), RemovedSelections = selectionsToRemove.Select(s => new { Excluded = s.Excluded, Path = s.ItemPath, Reason = "Unreachable" }).ToArray() };
                    UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ExplorerLogging, data);
                }
            }

            // Each volume still shown as selected gets an entry again if it has none; the
            // statistics are not changed here.
            foreach (VolumeItemViewModel volumeItem in VolumeItemViewModels.Where(volumeItem => volumeItem.IsSelected).Where(volumeItem => _selections.All(selection => selection.ItemPath != volumeItem.VolumeInfos.Name)))
            {
                _selections.Add(new SelectionItem { ItemPath = volumeItem.VolumeInfos.Name, Type = GarroTia.RemotingSharedLib.Business.FileAttributeType.Volume, State = GarroTia.RemotingSharedLib.Business.SelectionItemState.Selected });
            }
        }

        private bool IsUnreachable(ISelectionItem selectionItem)
        {
            try
            {
                return _volumesInfo.All(volume => volume.Name != selectionItem.ItemPath);
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        public abstract void Close(bool? dialogResult);
    }
}
