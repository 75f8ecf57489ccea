/*
 * Base for a volume-picking dialog that keeps a selection list and file statistics in step with
 * one item view model per volume. Init loads disks and volumes from the remoting client,
 * preselects items already in the selections or unselectable, and adds a placeholder item for each
 * selection that matches no volume. Item selection changes add or remove selections and adjust
 * TotalCount and TotalSize by used space. On a confirmed close, selections matching no known
 * volume can be removed and the change is logged. Init must run before ConfirmClose, which reads
 * the volume list and items it builds.
 */
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.Utils.Extensions.Core;
using GarraLia.Utils.IO;
using GarraLia.ViewModel.Common.Explorer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GarraLia.ViewModel.Common
{
	public abstract class VolumesViewModelBase : ViewModelBase, IDisposable
	{
		/// <summary>
		/// A selection list passed in is kept by reference, so the caller's collection sees every
		/// add and remove made here.
		/// </summary>
		private readonly RangeObservableCollection<ISelectionItem> _selections;
		private readonly IRemotingSaveSet _remotingSaveSet;
		private readonly IViewModelSelector _modelSelector;
		/// <summary>
		/// Null until Init runs; IsUnreachable enumerates it.
		/// </summary>
		private IEnumerable<GarraLia.RemotingSharedLib.Business.IOSystem.VolumeInformations> _volumesInfo;
		#region file statistics

		private readonly FileStatisticsModel _fileStatisticsModel;

		#endregion

		private ObservableCollection<VolumeItemViewModel> _volumeItemViewModels;

		public void Init()
		{
			// The wait cursor shows until the using block ends.
			using (var cursor = GetService<ICursorService>().ShowWaitCursor())
			{
				_volumesInfo = _modelSelector.RemotingClientInstance.GetDisksAndVolumes();
				VolumeItemViewModels = new ObservableCollection<VolumeItemViewModel>();
				foreach (var volume in _volumesInfo)
				{
					var isVolumeSelected = _selections.Any(selection => selection.ItemPath == volume.Name);
					// This IsSelected is set before the handler at 375 is attached, so it adds
					// nothing to the selections; the check below does that. Example: an
					// unselectable volume absent from the selections is added and counted, while a
					// volume already selected is neither re-added nor re-counted.
					var volumeItemViewModel = new VolumeItemViewModel(volume)
					{
						IsSelected = isVolumeSelected || volume.IsUnselectable
					};
					volumeItemViewModel.SelectionChanged += VolumeItemViewModelSelectionChanged;
					VolumeItemViewModels.Add(volumeItemViewModel);
					if (volumeItemViewModel.IsSelected && !_selections.Any(s => s.ItemPath.PathEquals(volumeItemViewModel.VolumeInfos.Name)))
					{
						_selections.Add(new SelectionItem { ItemPath = volumeItemViewModel.VolumeInfos.Name, Type = FileAttributeType.Volume, State = SelectionItemState.None });
						_fileStatisticsModel.TotalCount++;
						_fileStatisticsModel.TotalSize += (long) volume.UsedSpace;
					}
				}

				// Each selection with no matching volume gets an unselected, unselectable item
				// labelled with its path, so it still appears in the list.
				foreach (var slection in _selections)
				{
					if (VolumeItemViewModels.All(volume => volume.VolumeInfos.Name != slection.ItemPath))
					{
						var item = new VolumeItemViewModel(new GarraLia.RemotingSharedLib.Business.IOSystem.VolumeInformations
						{
							Label = slection.ItemPath,
							IsUnselectable = true,
							Name = slection.ItemPath,
						})
						{
							IsSelected = false
						};
						item.SelectionChanged += VolumeItemViewModelSelectionChanged;
						VolumeItemViewModels.Add(item);
					}
				}
			}
		}
		protected VolumesViewModelBase(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet, FileStatisticsModel fileStatisticsModel)
		{
			// Null statistics or selections are replaced with fresh empty instances; the selector
			// is stored as given.
			_fileStatisticsModel = fileStatisticsModel ?? new FileStatisticsModel();
			_selections = selections ?? new RangeObservableCollection<ISelectionItem>();
			_modelSelector = modelSelector;
			_remotingSaveSet = remotingSaveSet;
		}

		/// <summary>
		/// Example: selecting a volume whose UsedSpace is 40 adds one selection, raises TotalCount
		/// by 1 and TotalSize by 40. Deselecting removes every selection with that path, but lowers
		/// the count by just 1.
		/// </summary>
		private void VolumeItemViewModelSelectionChanged(VolumeItemViewModel sender)
		{
			if (sender.IsSelected)
			{
				_selections.Add(new SelectionItem {ItemPath = sender.VolumeInfos.Name, Type = FileAttributeType.Volume, State = SelectionItemState.None});
				_fileStatisticsModel.TotalCount++;
				_fileStatisticsModel.TotalSize += (long)sender.VolumeInfos.UsedSpace;
			}
			else
			{
				_selections.RemoveAll(selection => selection.ItemPath == sender.VolumeInfos.Name);
				_fileStatisticsModel.TotalCount--;
				_fileStatisticsModel.TotalSize -= (long)sender.VolumeInfos.UsedSpace;
			}
		}

		public ObservableCollection<VolumeItemViewModel> VolumeItemViewModels
		{
			get { return _volumeItemViewModels; }
			set { SetProperty(ref _volumeItemViewModels, value); }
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

		public abstract void Close(bool? dialogResult);

		public void Dispose()
		{
			
		}

		/// <summary>
		/// Only a true result runs the check and marks the count complete; false or null leave
		/// selections and statistics unchanged.
		/// </summary>
		public void ConfirmClose(CancelEventArgs e, bool? result)
		{
			if (result == true)
			{
				CheckUnreachablePaths();
				_fileStatisticsModel.IsCountComplete = true;
			}
		}

		private void CheckUnreachablePaths()
		{
			// A selection is unreachable when its path equals no volume Name loaded in Init, which
			// includes every placeholder item's path.
			var invalidPaths = _selections.Where(IsUnreachable).ToArray();
			if (invalidPaths.Any())
			{
				var viewModel = new UnreachableSelectionViewModel(invalidPaths);
				var dialogResult = GetService<IDialogService>().Show(viewModel);
				// Only on confirmation are the returned selections removed and a
				// ModificationsApplied action recorded, listing the remaining selections and the
				// removed paths; the save set name is null without a save set.
				if (dialogResult == true)
				{
																																				var selectionsToRemove = viewModel.GetSelectionsToRemove().ToArray();
					foreach (var selection in selectionsToRemove)
					{
						_selections.Remove(selection);
					}
																																				var modificationsArgs = new
																																				{
																																					savesetname = _remotingSaveSet?.SaveSetName,
																																					operation = OperationType.Update,
																																					modifications = _selections.Select(s => new { excluded = s.Excluded, path = s.ItemPath }).ToArray(),
																																					unreachablepathes = selectionsToRemove.Select(
																																						s => new { excluded = s.Excluded, path = s.ItemPath, reason = "Unreachable" }).ToArray()
																																				};
																																				UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ModificationsApplied, modificationsArgs);
				}
			}
			// Runs whether or not the dialog was shown: every selected item whose Name has no
			// selection gets one again, with no change to the statistics.
			foreach (var volumeItem in VolumeItemViewModels.Where(volumeItem => volumeItem.IsSelected)
																													 .Where(volumeItem =>_selections.All(selection => selection.ItemPath != volumeItem.VolumeInfos.Name)))
			{
				_selections.Add(new SelectionItem { ItemPath = volumeItem.VolumeInfos.Name, Type = FileAttributeType.Volume, State = SelectionItemState.None });
			}
		}

		private bool IsUnreachable(ISelectionItem selectionItem)
		{
			// An UnauthorizedAccessException while comparing counts as unreachable.
			try
			{
				//try local volumes
				return _volumesInfo.All(volume => volume.Name != selectionItem.ItemPath);
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
		}
	}
}
