/*
 * Maps three theme names to sets of icons and a wait cursor, each property fetching its resources
 * by name through ResourceHelper. Editors and EditorIndex list the names in matching order. The
 * nested classes all share ApplicationIcon, BackupAnimationIcons, RestoreAnimationIcons and
 * WaitCursor, so callers can read the same member from whichever set fits the active theme. Images
 * and DorrerelImages request unprefixed resource names, while TeldazoImages and MinerexImages
 * request names that carry their own prefix.
 */
using System.Windows.Media;
using System.Drawing;

namespace GarraLia.Common.Utils
{
	/// <summary>
	/// Contient des images propres au thème choisi.
	/// </summary>
	public static class ThemeData
	{
		/// <summary>
		/// Positions must stay in step with EditorIndex: Editors[(int)EditorIndex.Minerex] yields
		/// "minerex". The entries are lower case, unlike the enum member names.
		/// </summary>
		public static string[] Editors = { "teldazo", "dorrerel", "minerex" };

		/// <summary>
		/// Each value is the index of the same name in Editors, so casting to int and indexing
		/// gives the name; reordering either one without the other breaks that link.
		/// </summary>
		public enum EditorIndex
		{
			Teldazo = 0,
			Dorrerel = 1,
			Minerex = 2
		}

		/// <summary>
		/// Default image set; its resource names carry no brand prefix, and DorrerelImages uses the
		/// same names.
		/// </summary>
		public static class Images
		{
			/// <summary>
			/// Every getter in these sets calls ResourceHelper on each read rather than keeping the
			/// result in a field.
			/// </summary>
			public static System.Drawing.Icon ApplicationIcon
			{
				get { return ResourceHelper.GetGdiIcon("appIcon"); }
			}

			public static Icon DisconnectedApplicationIcon
			{
				get { return ResourceHelper.GetGdiIcon("appDisconnectedIcon"); }
			}

			/// <summary>
			/// Each read allocates a new four-element array in frame order, so an animation that
			/// holds one array avoids repeating the four lookups per frame.
			/// </summary>
			public static Icon[] BackupAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("save1"),
						ResourceHelper.GetGdiIcon("save2"),
						ResourceHelper.GetGdiIcon("save3"),
						ResourceHelper.GetGdiIcon("save4")
					};
				}
			}

			public static Icon[] RestoreAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("restore1"),
						ResourceHelper.GetGdiIcon("restore2"),
						ResourceHelper.GetGdiIcon("restore3"),
						ResourceHelper.GetGdiIcon("restore4")
					};
				}
			}

			public static Icon[] SyncAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("sync1"),
						ResourceHelper.GetGdiIcon("sync2"),
						ResourceHelper.GetGdiIcon("sync3"),
						ResourceHelper.GetGdiIcon("sync4")
					};
				}
			}

			/// <summary>
			/// Every set here asks for the same "waitCursor" resource, so the wait cursor does not
			/// change with the theme.
			/// </summary>
			public static System.Windows.Input.Cursor WaitCursor
			{
				get { return ResourceHelper.GetCursor("waitCursor"); }
			}
		}

		public static class DorrerelImages
		{
			public static System.Drawing.Icon ApplicationIcon
			{
				get { return ResourceHelper.GetGdiIcon("appIcon"); }
			}

			public static Icon[] BackupAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("save1"),
						ResourceHelper.GetGdiIcon("save2"),
						ResourceHelper.GetGdiIcon("save3"),
						ResourceHelper.GetGdiIcon("save4")
					};
				}
			}

			public static Icon[] RestoreAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("restore1"),
						ResourceHelper.GetGdiIcon("restore2"),
						ResourceHelper.GetGdiIcon("restore3"),
						ResourceHelper.GetGdiIcon("restore4")
					};
				}
			}

			public static System.Windows.Input.Cursor WaitCursor
			{
				get { return ResourceHelper.GetCursor("waitCursor"); }
			}
		}

		public static class TeldazoImages
		{
			public static System.Drawing.Icon ApplicationIcon
			{
				// Names in this set put one shared prefix before the base names that Images uses.
				get { return ResourceHelper.GetGdiIcon("dartysauvegardev3_appIcon"); }
			}

			public static Icon[] BackupAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("dartysauvegardev3_save1"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_save2"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_save3"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_save3")
					};
				}
			}

			public static Icon[] RestoreAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("dartysauvegardev3_restore1"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_restore2"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_restore3"),
						ResourceHelper.GetGdiIcon("dartysauvegardev3_restore3")
					};
				}
			}

			public static System.Windows.Input.Cursor WaitCursor
			{
				get { return ResourceHelper.GetCursor("waitCursor"); }
			}
		}

		/// <summary>
		/// Like TeldazoImages, the third backup and restore frame appears twice, keeping every
		/// animation at four frames.
		/// </summary>
		public static class MinerexImages
		{
			public static System.Drawing.Icon ApplicationIcon
			{
				// The minerex_ prefix matches this set's entry in Editors.
				get { return ResourceHelper.GetGdiIcon("minerex_appIcon"); }
			}

			public static Icon[] BackupAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("minerex_save1"),
						ResourceHelper.GetGdiIcon("minerex_save2"),
						ResourceHelper.GetGdiIcon("minerex_save3"),
						ResourceHelper.GetGdiIcon("minerex_save3")
					};
				}
			}

			public static Icon[] RestoreAnimationIcons
			{
				get
				{
					return new Icon[]
					{
						ResourceHelper.GetGdiIcon("minerex_restore1"),
						ResourceHelper.GetGdiIcon("minerex_restore2"),
						ResourceHelper.GetGdiIcon("minerex_restore3"),
						ResourceHelper.GetGdiIcon("minerex_restore3")
					};
				}
			}

			public static System.Windows.Input.Cursor WaitCursor
			{
				get { return ResourceHelper.GetCursor("waitCursor"); }
			}
		}
	}
}
