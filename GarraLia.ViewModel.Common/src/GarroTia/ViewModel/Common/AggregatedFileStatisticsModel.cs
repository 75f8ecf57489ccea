/*
 * Keeps a combined file count and size over a list of FileStatisticsModel instances. The
 * constructor subscribes to each child's PropertyChanged, and whenever a child reports TotalCount
 * or TotalSize the whole list is summed again. Dispose removes the same handlers, so the children
 * stop updating this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GarraLia.ViewModel.Common.Explorer;

namespace GarroTia.ViewModel.Common
{
    public class AggregatedFileStatisticsModel : FileStatisticsModel, IDisposable   
    {
        private readonly IList<FileStatisticsModel> _fileStatistics;

        public AggregatedFileStatisticsModel(IList<FileStatisticsModel> fileStatistics)
        {
            this._fileStatistics = fileStatistics;
            foreach (var statistic in this._fileStatistics)
            {
                statistic.PropertyChanged += StatisticPropertyChanged;
            }
        }

        private void StatisticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names, such as PercentUsed, are ignored. For example, children with
            // sizes 100 and 250 give TotalSize 350.
            switch(e.PropertyName)
            {
                case "TotalCount":
                    TotalCount = _fileStatistics.Sum(s => s.TotalCount);
                    break;
                case "TotalSize":
                    TotalSize = _fileStatistics.Sum(s => s.TotalSize);
                    break;
            }
        }


        public void Dispose()
        {
            foreach (var statistic in this._fileStatistics)
            {
                statistic.PropertyChanged -= StatisticPropertyChanged;
            }
        }
    }//End of class
}
