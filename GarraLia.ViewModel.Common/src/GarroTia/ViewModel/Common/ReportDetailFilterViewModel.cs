/*
 * Filter row for a report's file list that adds a Status criterion to the generic file filter. For
 * Status it offers only Equal and NotEqual, fills the value list from the file states that occur
 * in the report, and turns the chosen state back into its integer text for the stored filter. The
 * distinct-state array is passed on by CreateNewFilter, so each row built that way offers the same
 * choices.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RemotingSharedLib;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Utils;

    public class ReportDetailFilterViewModel : FileFilterViewModel
    {
        #region Fields

        /// <summary>
        /// States offered as Status values; when null, GetOperandSource falls back to the base
        /// list.
        /// </summary>
        private readonly FileState[] _distinctStates;

        #endregion

        #region Constructor

        public ReportDetailFilterViewModel(IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback, FileState[] distinctStates)
            : this(null, remotingClient, filters, filterValidatedCallback, distinctStates)
        {
        }

        public ReportDetailFilterViewModel(FileFilter filter, IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback, FileState[] distinctStates)
            : base(filter, remotingClient, filters, filterValidatedCallback)
        {
            _distinctStates = distinctStates;
            if (filter != null && Criteria == FilterCriteria.Status)
            {
                // Enum.Parse accepts a state name or its integer text, so an operand "3" selects
                // the state with value 3; text matching neither throws, and a parsed state missing
                // from the list leaves ListOperand null.
                var transactionState = (FileState)Enum.Parse(typeof(FileState), filter.Operand);
                OperandSource = GetOperandSource();
                ListOperand = OperandSource.FirstOrDefault(o => ((FileStateInfo)o).Value == (int)transactionState);
            }
        }

        #endregion

        #region Protected methods

        protected override FilterViewModel CreateNewFilter(IRemotingClient client, IList<FilterViewModel> filters, Action<FilterViewModel> callback)
        {
            return new ReportDetailFilterViewModel(client, filters, callback, _distinctStates);
        }

        protected override bool MustShowListOperand()
        {
            if (Criteria == FilterCriteria.Status)
            {
                // For Status the value list appears as soon as any operator is chosen, regardless
                // of the base rule.
                return !string.IsNullOrEmpty(Operator);
            }
            
            return base.MustShowListOperand();
        }

        protected override IEnumerable<FilterCriteria> GetCriteriaSource()
        {
            // Offers every criterion except None.
            return Enum.GetValues(typeof(FilterCriteria)).Cast<FilterCriteria>().Where(c => c != FilterCriteria.None).ToArray();
        }

        protected override string GetActualOperand(out bool isFreeText)
        {
            if (Criteria == FilterCriteria.Status)
            {
                isFreeText = false;
                // If no state entry is selected, control falls through to the base method, which
                // then sets isFreeText and the operand.
                if (ListOperand is FileStateInfo)
                {
                    var info = (FileStateInfo)ListOperand;
                    // Example: a selected entry with Value 3 yields "3", the same text the
                    // constructor parses back.
                    return info.Value.ToString();
                }
            }

            return base.GetActualOperand(out isFreeText);
        }

        protected override IEnumerable<object> GetOperandSource()
        {
            if (Criteria == FilterCriteria.Status && _distinctStates != null)
            {
                // Each distinct state becomes one entry holding its display text and integer
                // value, in the order of _distinctStates.
                return _distinctStates.Select(s => new FileStateInfo
                {
                    DisplayName = FormatHelper.GetFormattedFileState(s),
                    Value = (int)s
                }).Cast<object>().ToArray();
            }

            return base.GetOperandSource();
        }

        protected override IEnumerable<string> GetOperatorSource()
        {
            if (Criteria == FilterCriteria.Status)
            {
                return new[] { "Equal", "NotEqual" };
            }

            return base.GetOperatorSource();
        }

        #endregion

        #region Nested classes

        private class FileStateInfo
        {
            #region Properties

            public string DisplayName { get; set; }

            public int Value { get; set; }

            #endregion
        }

        #endregion
    }
}
