using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  /// <summary>
  /// One selected path with its state, exclusion flag and filters. It is comparable, equatable and
  /// cloneable, so it can be sorted, compared for duplicates and copied.
  /// </summary>
  public interface ISelectionItem : IComparable<ISelectionItem>, IEquatable<ISelectionItem>, ICloneable
    {
        /// <summary>
        /// Obtient ou définit l'état de la zone de sélection.
        /// </summary>
        SelectionItemState State { get; set; }

        /// <summary>
        /// Obtient ou définit si l'élément est exclu de la selection.
        /// </summary>
        bool Excluded { get; set; }

        /// <summary>
        /// Obtient le chemin absolu de l'élément sélectionné.
        /// </summary>
        string ItemPath { get; }

        /// <summary>
        /// Obtient ou définit le type de l'élément.
        /// </summary>
        FileAttributeType Type { get; set; }

        /// <summary>
        /// Obtient ou définit les filtre
        /// </summary>
        List<FileFilter> Filters { get; set; }
    }
}
