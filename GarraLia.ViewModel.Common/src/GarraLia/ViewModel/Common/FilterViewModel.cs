/*
 * Edits one include/exclude file filter row as a cascading form. Choosing a filter type rebuilds
 * the target choices, a target rebuilds the criteria, a criterion rebuilds the operators, and an
 * operator rebuilds the operand list. Each setter clears the choice below it and calls
 * RefreshFieldVisibility, so a field appears only once the field above it holds a known value. All
 * rows share one caller-owned list: the add and remove commands change that list, and validation
 * checks the row through FileFilterHelper before marking it valid and calling the callback.
 * GetFilter turns the current fields back into a FileFilter, taking the operand from whichever
 * operand control is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib;
using System.Diagnostics;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.Utils.Extensions.Core;
using System.Windows;
using GarraLia.ViewModel.Common.Explorer;

namespace GarraLia.ViewModel.Common
{
    public class FilterViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// These -1 casts mark "nothing chosen yet". RefreshFieldVisibility compares against them
        /// to decide which dependent fields to hide.
        /// </summary>
        protected const FilterType UnknownFilterType = (FilterType)(-1);
        protected const FilterTargetType UnknownTargetType = (FilterTargetType)(-1);
        protected const FilterCriteria UnknownCriteria = (FilterCriteria)(-1);

        protected readonly IRemotingClient _remotingClient;
        /// <summary>
        /// The shared list of every row, this one included. AddFilter appends to it, RemoveFilter
        /// removes this row, and CanAddFilter reads IsFilterValid on each entry.
        /// </summary>
        protected readonly IList<FilterViewModel> _filters;
        protected readonly Action<FilterViewModel> _filterValidatedCallback;
        /// <summary>
        /// Built once per row in the constructor. The extra "other" entry is appended after the
        /// server's groups.
        /// </summary>
        protected readonly IList<FileGroupViewModel> _fileGroups;
        private FilterType _filterType = UnknownFilterType;
        private IEnumerable<FilterTargetType> _targetTypeSource;
        private bool _isTargetTypeVisible;
        private FilterTargetType _targetType = UnknownTargetType;
        private IEnumerable<FilterCriteria> _criteriaSource;
        private bool _isCriteriaVisible;
        private FilterCriteria _criteria = UnknownCriteria;
        private IEnumerable<string> _operatorSource;
        private string _operator;
        private bool _isOperatorVisible;
        private IEnumerable<object> _operandSource;
        private bool _isListOperandVisible;
        private object _listOperand;
        private string _freeTextOperand;
        private bool _isFreeTextOperandVisible;
        private DateTime _dateOperand;
        private bool _isDateOperandVisible;
        private bool _isFilterValid;
        private bool _isInEditMode;
        private bool _hasError;
        private string _filterKey;
        private bool _isHidden;
        private string _itemPath;

        private GarroTiaCommandDelegate _addFilterCommand;
        private GarroTiaCommandDelegate _removeFilterCommand;
        private GarroTiaCommandDelegate _validateFilterCommand;
        #endregion

        #region Constructor

        public FilterViewModel(IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback)
            : this(null, remotingClient, filters, filterValidatedCallback)
        {
        }

        public FilterViewModel(FileFilter filter, IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback)
        {
            _remotingClient = remotingClient;
            _filters = filters;
            _filterValidatedCallback = filterValidatedCallback;
            // The "other" group has to exist so the Type criterion can offer it. Selecting it
            // switches the operand to a typed value, as MustShowFreeTextOperand shows.
            _fileGroups = _remotingClient.GetFileGroups()
                                         .Concat(new[] { new FileGroup { Id = "other", ResourceKey = "other" } })
                                         .Select(g => new FileGroupViewModel(g, _remotingClient))
                                         .ToArray();
            // Gives the date control a starting value of today when ModificationDate is chosen on
            // a new row.
            _dateOperand = DateTime.Today;
            if (filter == null)
            {
                _isInEditMode = true; // display fields for new Filter
            }
            else
            {
                // The order matters because each setter resets the fields below it. Criteria sets
                // Operator to null, so Operator must be assigned after Criteria or it would be
                // wiped. Likewise FilterType overwrites TargetType, and TargetType resets
                // Criteria.
                FilterType = filter.Exclude ? FilterType.Exclude : FilterType.Include;
                TargetType = filter.Target;
                // The stored criterion is an enum name written by GetFilter through ToString.
                // Enum.Parse throws if the name matches no FilterCriteria member.
                Criteria = (FilterCriteria)Enum.Parse(typeof(FilterCriteria), filter.Criteria);
                Operator = filter.Operator;
                FilterKey = filter.FilterKey;
                ItemPath = filter.ItemPath;
                // The flag is true for both typed text and dates. Dates are stored as a tick count
                // by GetActualOperand, so they are parsed back with long.Parse.
                if (filter.FreeTextOperand)
                {
                    if (_criteria == FilterCriteria.ModificationDate)
                    {
                        DateOperand = new DateTime(long.Parse(filter.Operand));
                    }
                    else
                    {
                        // A typed operand under Type means the "other" group was selected when the
                        // filter was saved. Reselecting it makes MustShowFreeTextOperand show the
                        // text box again.
                        if (_criteria == FilterCriteria.Type)
                        {
                            // ensure "other" file group is shown instead of "empty" value.
                            ListOperand = _fileGroups.FirstOrDefault(g => g.Id == "other");
                        }
                        FreeTextOperand = filter.Operand;
                    }
                }
                else if (Criteria == FilterCriteria.Type)
                {
                    // A list operand under Type stores a group Id. If the server no longer lists
                    // that Id, the lookup gives null.
                    ListOperand = _fileGroups.FirstOrDefault(g => g.Id == filter.Operand);
                    if (ListOperand == null)
                    {
                        // The row stays in edit mode, flagged with an error and not valid. This
                        // keeps CanAddFilter false for the whole list until the row is fixed and
                        // validated.
                        HasError = true;
                        IsFilterValid = false;
                        IsInEditMode = true;
                        RefreshFieldVisibility();
                        return;
                    }
                }
                // Each setter above left IsInEditMode true, so a successfully loaded filter ends
                // by marking itself valid and leaving edit mode.
                RefreshFieldVisibility();
                IsFilterValid = true;
                IsInEditMode = false;
            }
        }
        #endregion

        #region View Models
        
        /// <summary>
        /// Setting this rebuilds TargetTypeSource and then assigns TargetType. That assignment
        /// cascades through the TargetType, Criteria and Operator setters, so every later choice is
        /// cleared.
        /// </summary>
        public FilterType FilterType
        {
            get { return _filterType; }
            set
            {
                _filterType = value;
                OnPropertyChanged("FilterType");

                TargetTypeSource = GetTargetSource();
                // If only one target is possible it is picked automatically. For example, Include
                // gives just Directory, so TargetType becomes Directory; Exclude gives every enum
                // value, so TargetType goes back to unknown.
                TargetType = TargetTypeSource.Count() > 1
                                 ? UnknownTargetType
                                 : TargetTypeSource.First();
                RefreshFieldVisibility();
                IsInEditMode = true;
            }
        }

        public IEnumerable<FilterTargetType> TargetTypeSource
        {
            get { return _targetTypeSource; }
            set
            {
                _targetTypeSource = value;
                OnPropertyChanged("TargetTypeSource");
            }
        }

        /// <summary>
        /// Criteria is reset before CriteriaSource is rebuilt. Through the Criteria setter this
        /// also clears Operator and the operand list, so no stale selection survives a target
        /// change.
        /// </summary>
        public FilterTargetType TargetType
        {
            get { return _targetType; }
            set
            {
                _targetType = value;
                OnPropertyChanged("TargetType");

                Criteria = UnknownCriteria;
                CriteriaSource = GetCriteriaSource();
                RefreshFieldVisibility();
                IsInEditMode = true;
            }
        }

        public bool IsTargetTypeVisible
        {
            get { return _isTargetTypeVisible; }
            protected set
            {
                _isTargetTypeVisible = value;
                OnPropertyChanged("IsTargetTypeVisible");
                // Hiding the target also hides the criteria, and the IsCriteriaVisible setter in
                // turn hides the operator.
                if (_isTargetTypeVisible == false)
                {
                    IsCriteriaVisible = false;
                }
            }
        }

        public IEnumerable<FilterCriteria> CriteriaSource
        {
            get { return _criteriaSource; }
            set
            {
                _criteriaSource = value;
                OnPropertyChanged("CriteriaSource");
            }
        }

        public FilterCriteria Criteria
        {
            get { return _criteria; }
            set
            {
                _criteria = value;
                OnPropertyChanged("Criteria");

                // A new criterion brings its own set of operators. The current Operator value is
                // cleared first, which also rebuilds the operand list.
                Operator = null;
                OperatorSource = GetOperatorSource();
                RefreshFieldVisibility();
                IsInEditMode = true;
            }
        }

        public bool IsCriteriaVisible
        {
            get { return _isCriteriaVisible; }
            protected set
            {
                _isCriteriaVisible = value;
                OnPropertyChanged("IsCriteriaVisible");
                // This only hides the operator. The operand flags are cleared by
                // RefreshFieldVisibility, because IsOperatorVisible's setter does not cascade
                // further.
                if (_isCriteriaVisible == false)
                {
                    IsOperatorVisible = false;
                }
            }
        }

        public IEnumerable<string> OperatorSource
        {
            get { return _operatorSource; }
            protected set
            {
                _operatorSource = value;
                OnPropertyChanged("OperatorSource");
            }
        }

        /// <summary>
        /// Rebuilds the operand list for the new operator. GetOperandSource returns null unless the
        /// criterion is Type and an operator is set, so the list empties otherwise.
        /// </summary>
        public string Operator
        {
            get { return _operator; }
            set
            {
                _operator = value;
                OnPropertyChanged("Operator");

                OperandSource = GetOperandSource();
                RefreshFieldVisibility();
                IsInEditMode = true;
            }
        }

        public bool IsOperatorVisible
        {
            get { return _isOperatorVisible; }
            protected set
            {
                _isOperatorVisible = value;
                OnPropertyChanged("IsOperatorVisible");
            }
        }

        public IEnumerable<object> OperandSource
        {
            get { return _operandSource; }
            set
            {
                _operandSource = value;
                OnPropertyChanged("OperandSource");
            }
        }

        public bool IsListOperandVisible
        {
            get { return _isListOperandVisible; }
            set
            {
                _isListOperandVisible = value;
                OnPropertyChanged("IsListOperandVisible");

            }
        }

        /// <summary>
        /// Visibility is refreshed here because choosing the "other" group makes the free text box
        /// appear next to the list. The typed text is not cleared when the selection changes.
        /// </summary>
        public object ListOperand
        {
            get { return _listOperand; }
            set
            {
                _listOperand = value;
                OnPropertyChanged("ListOperand");
                RefreshFieldVisibility();
                IsInEditMode = true;
            }
        }

        /// <summary>
        /// Neither typed text nor dates affect which fields are shown, so this setter and
        /// DateOperand's only mark the row as edited.
        /// </summary>
        public string FreeTextOperand
        {
            get { return _freeTextOperand; }
            set
            {
                _freeTextOperand = value;
                OnPropertyChanged("FreeTextOperand");
                IsInEditMode = true;
            }
        }

        public bool IsFreeTextOperandVisible
        {
            get { return _isFreeTextOperandVisible; }
            protected set
            {
                _isFreeTextOperandVisible = value;
                OnPropertyChanged("IsFreeTextOperandVisible");
            }
        }

        public DateTime DateOperand
        {
            get { return _dateOperand; }
            set
            {
                _dateOperand = value;
                OnPropertyChanged("DateOperand");
                IsInEditMode = true;
            }
        }

        public bool IsDateOperandVisible
        {
            get { return _isDateOperandVisible; }
            protected set
            {
                _isDateOperandVisible = value;
                OnPropertyChanged("IsDateOperandVisible");
            }
        }

        /// <summary>
        /// Raises IsInEditMode too. Command requery is forced only on a real change, so buttons
        /// whose CanExecute reads validity, such as AddFilterCommand on every row, get reevaluated.
        /// </summary>
        public bool IsFilterValid
        {
            get { return _isFilterValid; }
            protected set
            {
                bool oldValue = _isFilterValid;
                _isFilterValid = value;
                OnPropertyChanged("IsFilterValid");
                OnPropertyChanged("IsInEditMode");
                if (oldValue != value)
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                OnPropertyChanged("IsInEditMode");
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public string FilterKey
        {
            get { return _filterKey; }
            set
            {
                _filterKey = value;
                OnPropertyChanged("FilterKey");
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                OnPropertyChanged("IsHidden");
            }
        }

        public string ItemPath
        {
            get { return _itemPath; }
            set
            {
                _itemPath = value;
                OnPropertyChanged("ItemPath");
            }
        }

        /// <summary>
        /// Created on first access. Only this command registers a CanExecute check; Remove and
        /// Validate have none attached.
        /// </summary>
        public ICommand AddFilterCommand
        {
            get
            {
                if (_addFilterCommand == null)
                {
                    _addFilterCommand = new GarroTiaCommandDelegate();
                    _addFilterCommand.CanExecuteTargets += CanAddFilter;
                    _addFilterCommand.ExecuteTargets += AddFilter;
                }
                return _addFilterCommand;
            }
        }

        public ICommand RemoveFilterCommand
        {
            get
            {
                if (_removeFilterCommand == null)
                {
                    _removeFilterCommand = new GarroTiaCommandDelegate();
                    _removeFilterCommand.ExecuteTargets += RemoveFilter;
                }
                return _removeFilterCommand;
            }
        }


        public ICommand ValidateFilterCommand
        {
            get
            {
                if (_validateFilterCommand == null)
                {
                    _validateFilterCommand = new GarroTiaCommandDelegate();
                    _validateFilterCommand.ExecuteTargets += ValidateFilter;
                }
                return _validateFilterCommand;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Exclude is true only for FilterType.Exclude, so an unknown type is saved as Include.
        /// Criteria is saved as its enum name, which the constructor parses back.
        /// </summary>
        public FileFilter GetFilter()
        {
            bool isFreeText;
            string operand = GetActualOperand(out isFreeText);
            var result = new FileFilter
                             {
                                 Exclude = FilterType == GarraLia.RemotingSharedLib.Business.SaveSetContent.FilterType.Exclude,
                                 Target = TargetType,
                                 Criteria = Criteria.ToString(),
                                 Operator = Operator,
                                 Operand = operand,
                                 FreeTextOperand = isFreeText,
                                 FilterKey = FilterKey,
                                 ItemPath = ItemPath
                             };
            return result;
        }

        /// <summary>
        /// Virtual so that a subclass's AddFilter adds rows of the subclass type.
        /// </summary>
        protected virtual FilterViewModel CreateNewFilter(IRemotingClient client, IList<FilterViewModel> filters, Action<FilterViewModel> callback)
        {
            return new FilterViewModel(client, filters, callback);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The assert holds in RefreshFieldVisibility because this is only evaluated when
        /// IsOperatorVisible is true, which requires a known target.
        /// </summary>
        protected virtual bool MustShowListOperand()
        {
            Debug.Assert(TargetType != UnknownTargetType);

            var filterCriteria = Criteria;
            return filterCriteria == FilterCriteria.Type
                        && !string.IsNullOrEmpty(Operator);
        }

        /// <summary>
        /// Under Type, the text box appears only once an operator is set and the "other" group is
        /// selected. For example, Type + Equal + other shows both the list and the text box.
        /// </summary>
        protected virtual bool MustShowFreeTextOperand()
        {
            switch (Criteria)
            {
                case FilterCriteria.ModificationDate:
                    return false;
                case FilterCriteria.Type:
                    var fileGroup = ListOperand as FileGroupViewModel;
                    return !string.IsNullOrEmpty(Operator)
                        && fileGroup != null
                        && fileGroup.Id == "other";
                case FilterCriteria.FileName:
                case FilterCriteria.Size:
                    return !string.IsNullOrEmpty(Operator);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unknown criteria, or any criterion not listed, gives an empty list, so the operator
        /// combo has nothing to offer.
        /// </summary>
        protected virtual IEnumerable<string> GetOperatorSource()
        {
            var result = Enumerable.Empty<string>();
            var filterCriteria = Criteria;
            switch (filterCriteria)
            {
                case FilterCriteria.Type:
                    result = new[] { "Equal", "NotEqual" };
                    break;
                case FilterCriteria.FileName:
                    result = new[] { "StartsWith", "EndsWith", "Contains", "MatchesWildcard" };
                    break;
                case FilterCriteria.Size:
                case FilterCriteria.ModificationDate:
                    result = new[] { "LessThan", "GreaterThan", "Equal" };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns a fresh array of every group, "other" included. Null is returned for any other
        /// criterion, which clears the bound list.
        /// </summary>
        protected virtual IEnumerable<object> GetOperandSource()
        {
            var filterCriteria = Criteria;
            if (filterCriteria == FilterCriteria.Type
                && !string.IsNullOrEmpty(Operator))
            {
                return _fileGroups.Cast<object>().ToArray();
            }
            return null;
        }

        /// <summary>
        /// The unknown target also falls outside the switch and gets the empty list, which
        /// TargetType's setter relies on after a reset.
        /// </summary>
        protected virtual IEnumerable<FilterCriteria> GetCriteriaSource()
        {
            var result = Enumerable.Empty<FilterCriteria>();
            var filterTarget = TargetType;
            switch (filterTarget)
            {
                case FilterTargetType.Directory:
                    // A Directory target is offered every criterion except LastWriteTime (the date is
                    // offered as ModificationDate). File and Any get only name and date. Any other target gets an empty list.
                    result = Enum.GetValues(typeof(FilterCriteria))
                                 .Cast<FilterCriteria>()
                                 .Where(c => c != FilterCriteria.LastWriteTime)
                                 .ToArray();
                    break;
                case FilterTargetType.File:
                case FilterTargetType.Any:
                    result = new[] { FilterCriteria.FileName, FilterCriteria.ModificationDate };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Include may only target directories. Exclude, and the unknown type, get every
        /// FilterTargetType value.
        /// </summary>
        protected virtual IEnumerable<FilterTargetType> GetTargetSource()
        {
            if (FilterType == FilterType.Include)
            {
                return new [] { FilterTargetType.Directory };
            }
            return Enum.GetValues(typeof(FilterTargetType))
                       .Cast<FilterTargetType>()
                       .ToArray();
        }

        /// <summary>
        /// Rebuilds cleaned up filter value from controls
        /// </summary>
        protected virtual string GetActualOperand(out bool isFreeText)
        {
            // Free text is checked first. For Type with "other", both the list and the text box
            // are visible, so the typed text is saved with isFreeText true, matching the
            // constructor's branch.
            if (IsFreeTextOperandVisible)
            {
                isFreeText = true;
                return FreeTextOperand ?? string.Empty;
            }
            if (IsDateOperandVisible)
            {
                isFreeText = true;
                // Dates are saved as DateTime ticks in decimal text, and the constructor rebuilds
                // them with new DateTime(long).
                return DateOperand.Ticks.ToString();
            }
            if (IsListOperandVisible
                && Criteria == FilterCriteria.Type)
            {
                isFreeText = false;
                // The list only ever holds file groups, so the cast covers every value the list
                // can select. A cleared selection saves an empty operand.
                var fileGroup = (FileGroupViewModel)ListOperand;
                if (fileGroup == null)
                {
                    return string.Empty;
                }
                return fileGroup.Id;
            }
            isFreeText = false;
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// The order matters: each line reads the flag set by the line before it. A field is
        /// therefore shown only if every field above it is shown and known.
        /// </summary>
        protected virtual void RefreshFieldVisibility()
        {
            IsTargetTypeVisible = FilterType != UnknownFilterType;
            IsCriteriaVisible = IsTargetTypeVisible && TargetType != UnknownTargetType;
            IsOperatorVisible = IsCriteriaVisible && Criteria != UnknownCriteria;
            // The list and text flags are computed independently, so both can be true, as happens
            // for Type with the "other" group.
            IsListOperandVisible = IsOperatorVisible && MustShowListOperand();
            IsFreeTextOperandVisible = IsOperatorVisible && MustShowFreeTextOperand();
            IsDateOperandVisible = IsOperatorVisible && MustShowDateOperand();
        }

        protected virtual bool MustShowDateOperand()
        {
            Debug.Assert(TargetType != UnknownTargetType);

            var filterCriteria = Criteria;
            return filterCriteria == FilterCriteria.ModificationDate
                   && !string.IsNullOrEmpty(Operator);
        }

        #region Command Handlers
        /// <summary>
        /// True only when every row in the shared list is valid; an empty list also gives true. A
        /// freshly added row starts invalid, which blocks further adds until it is validated.
        /// </summary>
        private bool CanAddFilter()
        {
            return _filters.All(f => f.IsFilterValid);
        }

        private void AddFilter()
        {
            // The new row starts in edit mode without a filter. Requery is forced so Add buttons
            // on every row see the new invalid entry and disable themselves.
            _filters.Add(CreateNewFilter(
                                _remotingClient,
                                _filters,
                                _filterValidatedCallback));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Removing a row, especially an invalid one, can turn CanAddFilter back to true, so
        /// requery is forced here as well.
        /// </summary>
        private void RemoveFilter()
        {
            _filters.Remove(this);
            CommandManager.InvalidateRequerySuggested();
        }

        internal void ValidateFilter()
        {
            // Checks the filter as it would be saved, against the server's group list. This list
            // is fetched fresh and does not include the appended "other" entry.
            var errors = FileFilterHelper.GetFilterErrors(GetFilter(), _remotingClient.GetFileGroups());
            if (errors.Length > 0)
            {
                // Each error code is looked up as a resource named "FileFilterError_" plus the
                // code, and the results are joined one per line with a dash prefix.
                var msg = errors.Select(err => "- " + Strings.ResourceManager.GetString("FileFilterError_" + err))
                                .Join(Environment.NewLine);
                msg = Strings.validation_error + Environment.NewLine + Environment.NewLine + msg;
                var dlgService = GetService<IDialogService>();
                // After showing the message the row keeps its current validity, edit mode and
                // error flag, and the callback is not called.
                dlgService.ShowMessage(msg, Strings.error, MessageBoxButton.OK, MessageType.Error);
            }
            else
            {
                // Only reached when there are no errors, so the row becomes valid, leaves edit
                // mode and clears its error. The callback is then told which row was validated.
                IsFilterValid = errors.Length == 0;
                IsInEditMode = !IsFilterValid;
                HasError = !IsFilterValid;
                CommandManager.InvalidateRequerySuggested();
                if (_filterValidatedCallback != null)
                {
                    _filterValidatedCallback(this);
                }
            }
        }
        #endregion
    }
}
