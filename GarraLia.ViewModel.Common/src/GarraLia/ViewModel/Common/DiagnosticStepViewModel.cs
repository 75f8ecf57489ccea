/*
 * Holds the observable state of one diagnostic step: its name, description, the function that runs
 * it, its group and operation, and its progress, result and error text. Start resets the per-run
 * fields before the step runs again. Name, StepFunc and Mandatory can be set only inside this
 * assembly.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ViewModel.Common.DashboardView;
using System;
using System.Windows;

namespace GarraLia.ViewModel.Common
{
    public class DiagnosticStepViewModel : ViewModelBase
    {
        private StepStatus _status;
        private bool _successful;
        private string _errorMessage;

        public String Name { get; internal set; }
        public String Description { get; set; }
        /// <summary>
        /// The work the step performs, returning its outcome as a boolean.
        /// </summary>
        public Func<bool> StepFunc { get; internal set; }
        public StepOperation Operation { get; set; }

        public StepGroup Group { get; set; }

        public StepStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public FileState TransactionState { get; set; }

        public bool Successful
        {
            get { return _successful; }
            set
            {
                _successful = value;
                OnPropertyChanged(nameof(Successful));
            }
        }

        public Boolean Mandatory { get; internal set; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ReportInfoData Report { get; set; }

        public void Start()
        {
            // Status and ErrorMessage notify the view; Report and TransactionState are plain
            // properties and are reset without notification.
            this.Status = StepStatus.InProgress;
            this.Report = null;
            this.ErrorMessage = String.Empty;
            // Zero is the enum's default value; Successful is left as it was by the previous run.
            this.TransactionState = 0;
        }
    }
}
