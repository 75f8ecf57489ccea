/*
 * Wraps one VolumeInformations for a volume list, exposing its label, drive letter, icon and size
 * figures, plus a selection flag that raises SelectionChanged when it changes.
 */
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.Utils.IO;
using System.Windows.Media;
using GarraLia.Common.Service;
using GarraLia.Common.Utils;

namespace GarraLia.ViewModel.Common
{
	public class VolumeItemViewModel : ViewModelBase
	{
		public VolumeItemViewModel(VolumeInformations volumeInformations)
		{
			VolumeInfos = volumeInformations;
			// Unselectable volumes start selected; no handler is attached yet, so nothing is
			// raised.
			IsSelected = IsUnselectable;
		}

		public VolumeInformations VolumeInfos { get; private set; }

		public ImageSource VolumeIcon
		{
			get
			{
                var fileIconService = GetService<IFileIconService>();
                // With no drive letter, a built-in hard disk image is used instead of the icon
                // service.
                if (string.IsNullOrEmpty(VolumePath))
                    return ResourceHelper.GetImageSource("Hard_disk_icon");
                return fileIconService.GetExtraLargeIcon(VolumePath);
			}
		}

		public double UsedPercentage { 
			// Zero size gives 0 instead of dividing by zero; otherwise truncated, e.g. UsedSpace
			// 999, Size 1000 gives 99.
			get{ return VolumeInfos.Size > 0 ? (int)(100 * VolumeInfos.UsedSpace / VolumeInfos.Size) : 0;}
		}

		public double FreeSpace { 
			get{ return (double)(VolumeInfos.Size - VolumeInfos.UsedSpace);}
		}

		public double TotalSize { 
			get{ return VolumeInfos.Size;}
		}

		public string VolumeLabel
		{
			get
			{
				return VolumeInfos.Label;
			}
		}

		public string VolumePath
		{
			get
			{
				return VolumeInfos.DriveLetter;
			}
		}

		public bool IsUnselectable
		{
			get { return VolumeInfos.IsUnselectable; }
		}

		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// Raised only when SetProperty returns true, so setting the current value again
				// raises nothing.
				if (SetProperty(ref _isSelected, value) && SelectionChanged != null)
					SelectionChanged(this);
			}
		}

		public event SelectionChangedHandler SelectionChanged;
		public delegate void SelectionChangedHandler(VolumeItemViewModel sender);
	}
}
