/*
 * Wraps one file entry of a report for display. Each property reads the underlying detail on
 * demand and turns raw values into what the view shows: an icon from the path, a placeholder name,
 * a local time, and a state text with a deletion reason. Two lazily created commands open the
 * file's folder in Explorer or the help page for its state.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using GarroTia.Common.Service;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Preferences;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Utils;

    public class ReportDetailViewModel : ViewModelBase
    {
        private readonly ReportDetail _detail;
        private readonly ISaveSetPreferences _prefs;
        private readonly IViewModelSelector _modelSelector;

        public ReportDetailViewModel(IViewModelSelector modelSelector, ReportDetail detail, ISaveSetPreferences prefs)
            : base()
        {
            _modelSelector = modelSelector;
            _detail = detail;
            _prefs = prefs;
        }

        public string Path
        {
            get { return _detail.Path; }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                // An empty path gives no icon and skips the icon service lookup.
                if (!String.IsNullOrEmpty(_detail.Path))
                {
                    var fileIconService = GetService<IFileIconService>();
                    return fileIconService.GetSmallIcon(_detail.Path);
                }

                return null;
            }
        }

        public string FileName
        {
            get
            {
                string filename = _detail.FileName;
                if (String.IsNullOrEmpty(filename))
                {
                    // Example: a null or empty name shows as the none text wrapped in parentheses.
                    filename = String.Format("({0})", Strings.txt_none);
                }

                return filename;
            }
        }

        public string DirectoryName
        {
            get { return _detail.DirectoryName; }
        }

        public DateTime? Time
        {
            get
            {
                // Time holds ticks, and 0 means no time was recorded, so the view gets null rather
                // than year 1; other values are read as UTC and shown in local time.
                if (_detail.Time == 0)
                {
                    return null;
                }

                return new DateTime(_detail.Time, DateTimeKind.Utc).ToLocalTime();
            }
        }

        public long Size
        {
            get { return _detail.Size; }
        }

        public string State
        {
            get
            {
                string reason = "";
                // Only Exclusion and Unselection append a suffix to the formatted state; any other
                // reason leaves the state text unchanged.
                switch (_detail.DeletionReason)
                {
                    case FileDeletionReason.Exclusion: reason = Strings.FullReport_FileDeletionReason_exclusion; break;
                    case FileDeletionReason.Unselection: reason = Strings.FullReport_FileDeletionReason_unselection; break;
                }

                return FormatHelper.GetFormattedFileState(_detail.State) + reason;
            }
        }

        public string Memo
        {
            get { return _detail.Memo; }
        }

        public bool ShowTransferedSize
        {
            get { return false; }
        }

        public bool IsError
        {
            get { return _detail.IsError; }
        }

        public bool IsWarning
        {
            get { return FileStateHelper.IsWarning(_detail.State); }
        }
        #region Commands

        private GarroTiaCommandDelegate _showInExplorerCommand;
        public ICommand ShowInExplorerCommand
        {
            get
            {
                // Created on first read and reused, so the view binds to a single command
                // instance.
                if (_showInExplorerCommand == null)
                {
                    _showInExplorerCommand = new GarroTiaCommandDelegate();
                    _showInExplorerCommand.ExecuteTargets += ShowInExplorer;
                }

                return _showInExplorerCommand;
            }
        }

        private GarroTiaCommandDelegate _showHowToFixCommand;
        public System.Windows.Input.ICommand ShowHowToFixCommand
        {
            get
            {
                if (_showHowToFixCommand == null)
                {
                    _showHowToFixCommand = new GarroTiaCommandDelegate();
                    _showHowToFixCommand.ExecuteTargets += HowToFix;
                }

                return _showHowToFixCommand;
            }
        }
        
        #endregion

        #region Private methods
        private void ShowInExplorer()
        {
            // The /select switch makes Explorer open the containing folder with the file
            // highlighted; the quotes keep a path with spaces as one argument.
            string arg = String.Format("/select,\"{0}\"", Path);
            Process.Start("explorer.exe", arg);
        }

        private void HowToFix()
        {
            // Passes the file's state so the help page matches this entry's outcome.
            _modelSelector.OpenFaqUrl(_detail.State);
        }
        #endregion
    }
}
