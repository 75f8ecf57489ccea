/*
 * A serializable selection item that can also keep the file object it was built from.
 */
using System;

using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;


namespace GarroTia.IOSystem.GroupSystem.CustomApplications {
	[ Serializable ]
	public class CustomApplicationItem : SelectionItem {
		public IFileInfo File { get; set; }

		/// <summary>
		/// File stays null with this constructor.
		/// </summary>
		public CustomApplicationItem( string fileName, FileAttributeType type )
			: base( fileName, type ) {
		}

		/// <summary>
		/// The file's full path is passed to the base as the name, so a null file throws before
		/// File is set.
		/// </summary>
		public CustomApplicationItem( IFileInfo file, FileAttributeType type )
			: base( file.FullName, type ) {
			File = file;
		}
	}
}
