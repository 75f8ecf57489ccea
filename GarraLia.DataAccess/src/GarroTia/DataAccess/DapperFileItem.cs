/*
 * Serializable file item that adds no members to FileItem.
 */
using System;
using GarroTia.DataAccess.Repositories;

namespace GarroTia.DataAccess
{
    [Serializable]
    public class DapperFileItem : FileItem
    {}
}
