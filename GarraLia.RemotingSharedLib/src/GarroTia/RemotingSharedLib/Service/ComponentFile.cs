/*
 * Serializable path entry with a HasJoker flag stored alongside the path.
 */
using System.IO;
using GarraLia.Localization;
using System;

namespace GarroTia.RemotingSharedLib.Service
{
    [Serializable]
    public class ComponentFile
    {
        public string Path { get; set; }
        public bool HasJoker { get; set; }
    }
}
