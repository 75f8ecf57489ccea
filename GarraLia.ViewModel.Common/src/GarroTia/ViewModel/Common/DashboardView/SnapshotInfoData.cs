/*
 * Holds one snapshot's creation date, identifier, hash bytes and save-set identifier as plain
 * settable properties behind ISnapshotInfoData, keeping the view-model selector passed at
 * construction.
 */
using System;
using GarraLia.ViewModel.Common;

namespace GarroTia.ViewModel.Common.DashboardView
{
    public class SnapshotInfoData : ViewModelBase, ISnapshotInfoData {

        private readonly IViewModelSelector _modelSelector;

        public SnapshotInfoData(IViewModelSelector model)
        { 
            _modelSelector = model;
        }

        public DateTime CreationDate
        {
	        get;
	        set;
        }

        public long Id
        {
	        get;
	        set;
        }

        public byte[] Hash
        {
	        get;
	        set;
        }

        public long SaveSetId
        {
	        get;
	        set;
        }
    }//End of class    
}//End of namespace
