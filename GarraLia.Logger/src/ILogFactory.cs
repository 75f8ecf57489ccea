/*
 * Declares how a logger object is obtained for a requesting type.
 */
using System;

namespace GarraLia.Logger
{
    public interface ILogFactory
    {
        Object GetLogger(Type parentType);
    }
}
