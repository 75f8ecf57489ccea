/*
 * Holds the state of one diagnostic step for display while the step runs. Status, Successful and
 * ErrorMessage raise change notifications. Start resets the per-run fields before a step begins.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using RemotingSharedLib.Business.SaveSetContent;
    using ViewModel.Common.DashboardView;

    public class DiagnosticStepViewModel : ViewModelBase
    {
        private StepStatus _status;
        private bool _successful;
        private string _errorMessage;

        public string Name { get; internal set; }

        public string Description { get; set; }

        /// <summary>
        /// The setter is internal, so only code in this assembly can supply the step's work.
        /// </summary>
        public Func<bool> StepFunc { get; internal set;  }

        public StepOperation Operation { get; set; }

        public StepGroup Group { get; set; }

        public StepStatus Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Unlike Status, changes here raise no notification, so bindings do not see updates made
        /// after Start.
        /// </summary>
        public FileState TransactionState { get; set; }

        public bool Successful
        {
            get
            {
                return this._successful;
            }
            set
            {
                this._successful = value;
                this.OnPropertyChanged("Successful");
            }
        }

        public bool Mandatory { get; internal set; }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
            }
        }

        public ReportInfoData Report { get; set; }

        public void Start()
        {
            // Marks the step running and clears its report, error text and transaction state.
            // Successful and Mandatory are left as they were.
            this.Status = StepStatus.InProgress;
            this.Report = null;
            this.ErrorMessage = string.Empty;
            this.TransactionState = FileState.Unknown;
        }
    }
}
