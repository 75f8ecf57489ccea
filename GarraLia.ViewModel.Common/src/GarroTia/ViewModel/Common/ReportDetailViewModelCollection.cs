/*
 * Pages a report's file entries from the save set on demand and wraps each one as a
 * ReportDetailViewModel, in blocks of 100. The sort column, direction and filters are kept here
 * and passed to every item and count query. Each setter stores its value and calls Refresh, so
 * later pages and the count are fetched again with the new settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Common.Utils;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.ViewModel.Common
{
    internal class ReportDetailViewModelCollection : VirtualizingCollection<ReportDetailViewModel>
    {
        #region Fields

        private readonly IRemotingSaveSet _saveset;
        private readonly long _reportId;
        private readonly ISaveSetPreferences _prefs;
        private readonly IViewModelSelector _modelSelector;
        private string _sortProperty;
        private ListSortDirection _sortDirection;
        /// <summary>
        /// Null until SetFilters is called, and passed as is to both queries.
        /// </summary>
        private FileFilter[] _filters;

        #endregion

        #region Constructor

        public ReportDetailViewModelCollection(IRemotingSaveSet saveset, long reportId, IViewModelSelector modelSelector)
            : base(100)
        {
            _saveset = saveset;
            _reportId = reportId;
            _prefs = _saveset.SaveSetPreferences;
            _modelSelector = modelSelector;
        }

        #endregion

        #region VirtualizingCollection<ReportDetailViewModel> methods

        protected override IList<ReportDetailViewModel> FetchItems(int start, int count)
        {
            // start and count come from the base class's paging; the same filters go to
            // FetchItemCount so the item and count queries agree.
            var detailViewModels = _saveset.GetReportDetails(_reportId, _filters, _sortProperty, _sortDirection, start, count).Select((detail) =>
            {
                return new ReportDetailViewModel(_modelSelector, detail, _prefs);
            });
            
            // With a sort column, the server order is kept as returned; without one, errors move
            // ahead, but only within this fetched block, not across the whole report.
            if (!_sortProperty.IsNullOrEmpty())
            {
                return detailViewModels.ToList<ReportDetailViewModel>();
            }

            //never show successful transactions at first
            return detailViewModels.OrderByDescending(r => r.IsError).ToList();
        }

        protected override int FetchItemCount()
        {
            return _saveset.GetReportDetailCount(_reportId, _filters);
        }

        #endregion

        #region Properties

        public string SortProperty
        {
            get { return _sortProperty; }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
        }

        public FileFilter[] Filters
        {
            get { return _filters; }
        }

        #endregion

        #region Methods

        public void InvertOrder()
        {
            // Flips the direction; the default branch resets to Ascending for any value outside
            // the two members.
            switch (_sortDirection)
            {
                case ListSortDirection.Ascending:
                    _sortDirection = ListSortDirection.Descending;
                    break;
                case ListSortDirection.Descending:
                    _sortDirection = ListSortDirection.Ascending;
                    break;
                default:
                    _sortDirection = ListSortDirection.Ascending;
                    break;
            }

            Refresh();
        }

        public void SetSortOrder(string propertyName, ListSortDirection direction)
        {
            // Both values change before Refresh so the reload uses the new pair.
            _sortDirection = direction;
            _sortProperty = propertyName;
            Refresh();
        }

        public void SetFilters(FileFilter[] filters)
        {
            _filters = filters;
            Refresh();
        }

        #endregion
    }
}
