using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ViewModel.Common.Explorer;

namespace GarraLia.ViewModel.Common
{
	/// <summary>
	/// Represents a file filter object and manages the filter definitions. Extends <see cref="FilterViewModel"/>.
	/// </summary>
    public class FileFilterViewModel : FilterViewModel
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="FileFilterViewModel"/>.
        /// </summary>
        /// <param name="remotingClient">An instance implementing the <see cref="IRemotingClient"/> interface.</param>
        /// <param name="filters">The list of filters currently associated with the parent <see cref="SaveSetViewModel"/>.</param>
        /// <param name="filterValidatedCallback">The method to call when the filter definition is validated.</param>
        public FileFilterViewModel(IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback)
            : this(null, remotingClient, filters, filterValidatedCallback)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FileFilterViewModel"/>.
        /// </summary>
        /// <param name="filter">The <see cref="FileFilter"/> to reference..</param>
        /// <param name="remotingClient">An instance implementing the <see cref="IRemotingClient"/> interface.</param>
        /// <param name="filters">The list of filters currently associated with the parent <see cref="SaveSetViewModel"/>.</param>
        /// <param name="filterValidatedCallback">The method to call when the filter definition is validated.</param>
        public FileFilterViewModel(FileFilter filter, IRemotingClient remotingClient, IList<FilterViewModel> filters, Action<FilterViewModel> filterValidatedCallback)
            : base(filter, remotingClient, filters, filterValidatedCallback)
        {
            // A filter loaded from an existing definition keeps its target type; only a brand-new
            // filter defaults to Name.
            if (filter == null)
            {
                this.TargetType = FilterTargetType.Name;
            }
        }

        /// <summary>
        /// Supplies the empty filter that the base class adds next, so it stays a file filter
        /// sharing the same list and callback.
        /// </summary>
        protected override FilterViewModel CreateNewFilter(IRemotingClient client, IList<FilterViewModel> filters, Action<FilterViewModel> callback)
        {
            return new FileFilterViewModel(client, filters, callback);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Name is the only target offered, so the target selector is pointless and is hidden in
        /// RefreshFieldVisibility.
        /// </summary>
        protected override IEnumerable<FilterTargetType> GetTargetSource()
        {
            yield return FilterTargetType.Name;
        }

        /// <summary>
        /// Each field appears only when the field before it has a value: criteria need a filter
        /// type and a target, the operator needs a criterion, and at most the operand kinds chosen
        /// by the base checks follow.
        /// </summary>
        protected override void RefreshFieldVisibility()
        {
			// Always hidden because GetTargetSource yields a single choice.
			IsTargetTypeVisible = false;
            IsCriteriaVisible = this.FilterType != UnknownFilterType && this.TargetType != UnknownTargetType;
            IsOperatorVisible = this.IsCriteriaVisible && this.Criteria != UnknownCriteria;
            IsListOperandVisible = this.IsOperatorVisible && this.MustShowListOperand();
            IsFreeTextOperandVisible = this.IsOperatorVisible && this.MustShowFreeTextOperand();
            IsDateOperandVisible = this.IsOperatorVisible && this.MustShowDateOperand();
        }

        #endregion
    }
}
