/*
 * Rebuilds folder and file indexes, then sets the SQLite user_version to 17. Each step drops an
 * index only if it exists before creating it again, so the creates don't fail on an index that is
 * already present.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
	[Migration(14)]
	public class SaveSetMigrationV6_21_2 : MigrationBase
	{
		public override void Up()
		{
			UpdateFolders();
			UpdateFiles();
			Execute.Sql($"PRAGMA user_version = 17"); 
		}

		private void UpdateFolders()
		{
			if (Schema.Table("Folders").Index("idx_folder_parentId").Exists())
			{
				Delete.Index("idx_folder_parentId").OnTable("Folders");
			}

			if (Schema.Table("Folders").Index("idx_folder_name").Exists())
			{
				Delete.Index("idx_folder_name").OnTable("Folders");
			}

			Create.Index("idx_folder_parentId").OnTable("Folders").OnColumn("ParentId").Ascending();
			// The index is unique on FullName, but no folder rows are removed first, so the create
			// needs FullName values that are already distinct.
			Create.Index("idx_folder_name").OnTable("Folders").OnColumn("FullName").Ascending().WithOptions().Unique();
		}

		private void UpdateFiles()
		{
			// Deletes every row whose ParentId and FileName pair occurs more than once, all copies
			// included, so that the unique parentId_Name index below can be built.
			Execute.Sql("delete from files where id in (select files.id from files left join (select parentid, filename from files group by filename, parentid having count(*) > 1) as R1 where files.parentid = R1.parentid and files.filename = R1.filename)");

			if (Schema.Table("Files").Index("idx_file_parentId").Exists())
			{
				Delete.Index("idx_file_parentId").OnTable("Files");
			}

			if (Schema.Table("Files").Index("idx_file_name_parent").Exists())
			{
				Delete.Index("idx_file_name_parent").OnTable("Files");
			}

			Create.Index("idx_file_name_parent").OnTable("Files").OnColumn("FileName").Ascending();
			Create.Index("parentId_Name").OnTable("Files").OnColumn("ParentId").Ascending().OnColumn("FileName").Ascending().WithOptions().Unique();
		}
	}
}
