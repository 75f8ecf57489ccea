/*
 * Configures the generic filter editor for file filters, where the only target is any document. A
 * new filter row built from this editor is again a file filter. Field visibility follows a chain:
 * the criteria field shows only when a filter type and a target are set, the operator only when a
 * criterion is chosen, and each operand only when the operator is shown and the base class asks
 * for that kind.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Strings = GarroTia.Localization.Strings;
using GarroTia.ViewModel.Common.Explorer;

namespace GarroTia.ViewModel.Common
{
    public class FileFilterViewModel : FilterViewModel
    {
        public FileFilterViewModel(
            IRemotingClient remotingClient,
            IList<FilterViewModel> filters,
            Action<FilterViewModel> filterValidatedCallback)
            : this(null, remotingClient, filters, filterValidatedCallback)
        {
        }

        public FileFilterViewModel(
            FileFilter filter,
            IRemotingClient remotingClient,
            IList<FilterViewModel> filters,
            Action<FilterViewModel> filterValidatedCallback) 
            : base(filter, remotingClient, filters, filterValidatedCallback)
        {
            // Only AnyDocuments is offered by GetTargetSource, so it is the only value that can be
            // defaulted here.
            if (filter == null)
            {
                // It must be the root filter. The target type is the only thing we can default. 
                TargetType = FilterTargetType.AnyDocuments;
            }
        }

        protected override FilterViewModel CreateNewFilter(IRemotingClient client, IList<FilterViewModel> filters, Action<FilterViewModel> callback)
        {
            // New rows get no underlying filter and therefore start with TargetType AnyDocuments.
            return new FileFilterViewModel(client, filters, callback);
        }

        protected override IEnumerable<FilterTargetType> GetTargetSource()
        {
            return new[]
                {
                    FilterTargetType.AnyDocuments
                }; 
        }

        protected override void RefreshFieldVisibility()
        {
            // With a single possible target there is nothing to choose, so the target field stays
            // hidden.
            IsTargetTypeVisible = false;
            // Each flag builds on the one before: criteria needs both a filter type and a target,
            // and the operator needs a chosen criterion.
            IsCriteriaVisible = FilterType != FilterType.None && TargetType != FilterTargetType.None;
            IsOperatorVisible = IsCriteriaVisible && Criteria != Criteria.None;
            IsListOperandVisible = IsOperatorVisible && MustShowListOperand();
            IsFreeTextOperandVisible = IsOperatorVisible && MustShowFreeTextOperand();
            IsDateOperandVisible = IsOperatorVisible && MustShowDateOperand();               
        }
    }
}
