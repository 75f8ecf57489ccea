/*
 * Runs a script as a temporary batch file and shows its standard output and error line by line
 * inside a dialog. OnShow starts the process, and the process then raises line and exit events on
 * background threads. Each handler re-invokes itself on the dispatcher captured at construction
 * before touching the collections or the status. Abort kills a running process and reports the
 * elapsed time. A normal exit reports the exit code and sets Success from it. PropertyChanged for
 * AbortCommand is raised on each start, abort and exit so its can-execute state, which tracks
 * whether the process is still running, gets re-queried.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.IO;

namespace GarraLia.ViewModel.Common.SaveSetOptionsModel
{
    public class RunScriptViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly Dispatcher _dispatcher;
        private readonly String _script;
        private readonly DialogButton[] _buttons;
        private Process _process;
        private Stopwatch _stopwatch;

        public RunScriptViewModel(String script)
        {
            // Capture the constructing thread's dispatcher. All later collection and status
            // updates are marshalled back to this thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _script = script;
            // The dialog has a single OK button, which closes it with result true.
            _buttons = new[]
            {
                new DialogButton {DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok}
            };
        }

        /// <summary>
        /// Text can be null, because the process raises the data events with null Data when a
        /// stream closes and the handlers wrap that value unchanged.
        /// </summary>
        public class OutputLine
        {
            public OutputLine(String text)
            {
                Text = text;
            }

            public String Text { get; private set; }
        }

        public ObservableCollection<OutputLine> Output
        {
            get => _output;
            set
            {
                _output = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<OutputLine> Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged();
            }
        }

        public String StatusText
        {
            get => _statutText;
            set
            {
                _statutText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null before the process finishes. False after a start failure, an abort or a nonzero
        /// exit code. True only for exit code 0.
        /// </summary>
        public Boolean? Success
        {
            get => _success;
            set
            {
                _success = value;
                OnPropertyChanged();
            }
        }

        #region Commands

        private GarroTiaCommandDelegate _abortCommand;
        private ObservableCollection<OutputLine> _output;
        private ObservableCollection<OutputLine> _error;
        private String _statutText;
        private Boolean? _success;

        public ICommand AbortCommand
        {
            get
            {
                if (_abortCommand != null) return _abortCommand;
                _abortCommand = new GarroTiaCommandDelegate(HistoryCommand.SaveSetOption_BeforeAfter_Abort.ToString());
                _abortCommand.ExecuteTargets += Abort;
                // Can-execute follows IsRunning, so Abort is available only while the process
                // exists and has not exited.
                _abortCommand.CanExecuteTargets += IsRunning;
                return _abortCommand;
            }
        }

        private Boolean IsRunning()
        {
            return _process != null && !_process.HasExited;
        }

        private void Abort()
        {
            if (_process != null && !_process.HasExited)
            {
                // Stop the asynchronous line reads before killing the process, so no further line
                // events are queued for this run.
                _process.CancelErrorRead();
                _process.CancelOutputRead();
                _process.Kill();
                _stopwatch.Stop();
                StatusText = String.Format(Strings.script_aborted_format, _stopwatch.Elapsed);
                Success = false;
                OnPropertyChanged(nameof(AbortCommand));
                // The field is nulled on the dispatcher thread. A pending Exited callback then
                // finds it null and keeps the aborted status.
                _process.Dispose();
                _process = null;
            }
        }
        #endregion

        private void RunScript(String script)
        {
            // The script is written in the current culture's OEM code page, and its output is read
            // back in that same code page, so the encoding matches in both directions.
            var oemEnc = Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            var tempFileName = PathUtil.GetTempFileName(".bat");
            // Save to a file to work around some bug in cmd.exe
            System.IO.File.WriteAllText(tempFileName, script, oemEnc);
            try
            {
                // Create new collections for each run through the setters, so bindings see the new
                // instances. They must exist before Start because the handlers lock and add to
                // them.
                Output = new ObservableCollection<OutputLine>();
                Error = new ObservableCollection<OutputLine>();
                // Redirecting the streams requires UseShellExecute to be false. Standard input is
                // redirected but never written here.
                var processStartInfo = new ProcessStartInfo(tempFileName)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    StandardErrorEncoding = oemEnc,
                    StandardOutputEncoding = oemEnc
                };
                // EnableRaisingEvents is needed for the Exited event to fire at all.
                _process = new Process { StartInfo = processStartInfo, EnableRaisingEvents = true };
                _process.ErrorDataReceived += Process_ErrorDataReceived;
                _process.OutputDataReceived += Process_OutputDataReceived;
                _process.Exited += Process_Exited;
                StatusText = Strings.script_running;
                _stopwatch = Stopwatch.StartNew();
                _process.Start();
                // Asynchronous line events begin only after these calls, which must follow Start.
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                OnPropertyChanged(nameof(AbortCommand));
            }
            catch (Exception e)
            {
                // Any failure from here on is shown in an error dialog with the exception text
                // appended. The run is then marked as failed and any half-built process is
                // released.
                var dialogService = this.GetService<IDialogService>();
                var message = $"{Strings.error_cant_start_process}\n{e.Message}";
                dialogService.ShowError(e, message, Strings.error_running_script);
                Success = false;
                _process?.Dispose();
                _process = null;
            }
        }

        private void Process_OutputDataReceived(Object sender, DataReceivedEventArgs e)
        {
            if (_dispatcher.CheckAccess())
            {
                lock (_output)
                {
                    var line = new OutputLine(e.Data);
                    _output.Add(line);
                }
            }
            else
            {
                // Invoke is synchronous, so the reader thread waits until each line is added. This
                // keeps lines from one stream in their original order.
                _dispatcher.Invoke(() => Process_OutputDataReceived(sender, e));
            }
        }

        private void Process_ErrorDataReceived(Object sender, DataReceivedEventArgs e)
        {
            if (_dispatcher.CheckAccess())
            {
                lock (_error)
                {
                    var line = new OutputLine(e.Data);
                    _error.Add(line);
                }
            }
            else
            {
                _dispatcher.Invoke(() => Process_ErrorDataReceived(sender, e));
            }
        }

        private void Process_Exited(Object sender, EventArgs e)
        {
            if (_dispatcher.CheckAccess())
            {
                // Null after Abort or OnClose. Returning here keeps a late exit event from
                // overwriting those states.
                if (_process == null) return;
                _stopwatch.Stop();
                StatusText = String.Format(Strings.script_completed_format, _process.ExitCode, _stopwatch.Elapsed);
                // For example, an exit code of 1 gives Success false, and the status text shows 1
                // with the elapsed time.
                Success = _process.ExitCode == 0;
                OnPropertyChanged(nameof(AbortCommand));
            }
            else
            {
                _dispatcher.Invoke(() => Process_Exited(sender, e));
            }
        }

        #region IDialogService
        public String DialogTitle => Strings.script_running_title;

        public IEnumerable<Object> Buttons => _buttons;

        /// <summary>
        /// The script starts only once the dialog is shown, not at construction.
        /// </summary>
        public void OnShow()
        {
            RunScript(_script);
        }

        public void OnClose(Boolean? result)
        {
            // Releases the Process object and clears the field, so a later Exited callback returns
            // early.
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }

        public void OnClosing(CancelEventArgs e, Boolean? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(Boolean? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }
        #endregion
    }
}
