/*
 * Wraps one disk or volume for display and selection, showing its size, free and used space, and
 * icon from its VolumeInformations. Unselectable volumes start selected. SelectionChanged is
 * raised only when IsSelected actually changes value, so the owner can keep its selection list in
 * step.
 */
using System;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.Common.Utils;
using GarroTia.RemotingSharedLib.Business.IOSystem;

namespace GarroTia.ViewModel.Common
{
    public class VolumeItemViewModel : ViewModelBase
    { 
        public delegate void SelectionChangedHandler(VolumeItemViewModel sender);
        public event SelectionChangedHandler SelectionChanged;

        private bool _isSelected;

        public VolumeItemViewModel(VolumeInformations volumeInformations)
        {
            VolumeInfos   = volumeInformations;
            // Runs while no handler can be attached yet, so this first value never raises
            // SelectionChanged.
            IsSelected = IsUnselectable;
        }
        public VolumeInformations VolumeInfos { get; private set; }

        public ImageSource VolumeIcon
        {
            get
            {
                IFileIconService service = GetService<IFileIconService>();

                // A disk with no drive letter gets the built-in hard disk image; otherwise the
                // shell icon for the drive path is used.
                if (String.IsNullOrEmpty(VolumePath))
                {
                    //Hard drive with no volume. Just show the hard drive icon big.
                    return ResourceHelper.GetImageSource("Hard_disk_icon");
                }
                
                return service.GetExtraLargeIcon(VolumePath);
            }
        }

        public Double UsedPercentage
        {
            // A zero size gives 0 instead of dividing by zero; Size 200 with UsedSpace 50 gives
            // 25.
            get { return VolumeInfos.Size == 0 ? 0 : (100*VolumeInfos.UsedSpace)/VolumeInfos.Size; }
        }

        public Double FreeSpace
        {
            get
            {
                return VolumeInfos.Size - VolumeInfos.UsedSpace;
            }
        }

        public Double TotalSize
        {
            get { return VolumeInfos.Size; }
        }

        public String VolumeLabel
        {
            get { return VolumeInfos.Label; }
        }

        public String VolumePath
        {
            get { return VolumeInfos.DriveLetter; }
        }

        public bool IsUnselectable
        {
            get { return VolumeInfos.IsUnselectable; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // SetProperty returns whether the value changed, so setting the same value again
                // raises no event.
                var valueChanged = SetProperty(ref _isSelected, value, "IsSelected");
                if (valueChanged && SelectionChanged != null)
                {
                    SelectionChanged(this);
                }
            }
        }
    }
}
