using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using RalteZo.Backup.API;
using RalteZo.Backup.API.Fault;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>Job 2, save sets: create, rename, delete, list; selection; options; schedule and retention.</summary>
    [Collection(ServiceCollection.Name)]
    public class SaveSetTests
    {
        private readonly ServiceFixture _service;

        public SaveSetTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        /// <summary>
        /// One save set through its life: created and listed (a second of the same name refused),
        /// renamed; its selection set, added to and removed from with real paths only; its options
        /// and its schedule tasks with their retention kept, values out of range refused and a
        /// refused schedule leaving the tasks as they were; then deleted.
        /// </summary>
        [Fact]
        public void A_save_set_keeps_its_name_selection_options_and_schedule_until_deleted()
        {
            var saveSet = _service.NewSaveSet("Documents ");
            Assert.Contains(_service.Api.GetSaveSets(), s => s.Id == saveSet.Id && s.Name == saveSet.Name);
            Assert.Throws<FaultException<DuplicateNameFault>>(() => _service.Api.CreateSaveSet(saveSet.Name));

            _service.Client.RenameSaveSet(saveSet.Id, saveSet.Name + " renamed");
            Assert.Contains(_service.Client.GetSaveSets(true), s => s.Id == saveSet.Id && s.Name == saveSet.Name + " renamed");

            var folder = Directory.CreateDirectory(Path.Combine(_service.Run, "files-" + saveSet.Id)).FullName;
            var file = Path.Combine(folder, "notes.txt");
            File.WriteAllText(file, "some notes");
            _service.Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = folder, Type = ItemType.Directory, SelectionState = SelectionState.Selected } });
            _service.Api.AddToBackupSelection(saveSet.Id, ItemType.File, file, SelectionState.Excluded, true);
            var selection = _service.Api.GetBackupSelection(saveSet.Id).ToList();
            Assert.Contains(selection, s => s.Type == ItemType.Directory && s.SelectionState == SelectionState.Selected && s.Path.TrimEnd('/') == folder);
            Assert.Contains(selection, s => s.Type == ItemType.File && s.SelectionState == SelectionState.Excluded && s.Path == file);
            _service.Api.RemoveFromBackupSelection(saveSet.Id, file);
            Assert.DoesNotContain(_service.Api.GetBackupSelection(saveSet.Id), s => s.Path == file);
            Assert.Throws<FaultException<PathNotFoundFault>>(() => _service.Api.AddToBackupSelection(saveSet.Id, ItemType.File, Path.Combine(folder, "missing.txt"), SelectionState.Selected, true));
            Assert.Throws<FaultException<InvalidPathFault>>(() => _service.Api.AddToBackupSelection(saveSet.Id, ItemType.File, "relative.txt", SelectionState.Selected, false));
            Assert.Throws<FaultException<UnknownSaveSetFault>>(() => _service.Api.SetBackupSelection(-5, new SelectionItem[0]));

            _service.Api.SetBackupOptions(saveSet.Id, new BackupOptions { Retention = 12, SaveHiddenFiles = true, SaveOpenFiles = false, SaveSystemFiles = true, ScriptBefore = "/bin/true", ScriptAfter = "" });
            var options = _service.Api.GetBackupOptions(saveSet.Id);
            Assert.Equal(12, options.Retention);
            Assert.True(options.SaveHiddenFiles);
            Assert.True(options.SaveSystemFiles);
            Assert.Equal("/bin/true", options.ScriptBefore);
            Assert.Equal("", options.ScriptAfter);
            Assert.Throws<FaultException<ArgumentOutOfRangeFault>>(() => _service.Api.SetBackupOptions(saveSet.Id, new BackupOptions { Retention = 1000 }));

            _service.Api.SetBackupScheduleTasks(saveSet.Id, new[]
            {
                new ScheduleTask { Task = TaskType.Weekly, LaunchTime = TimeSpan.FromHours(21), ScheduleSpan = "1,3,5", Retention = 4 },
                new ScheduleTask { Task = TaskType.Monthly, LaunchTime = TimeSpan.FromHours(2), ScheduleSpan = "D,32", Retention = 6 }
            });
            var tasks = _service.Api.GetBackupScheduleTasks(saveSet.Id).ToList();
            Assert.Equal(new[] { TaskType.Weekly, TaskType.Monthly }, tasks.Select(t => t.Task).ToArray());
            Assert.Equal("1,3,5", tasks[0].ScheduleSpan);
            Assert.Equal(4, _service.Api.GetTaskRetention(saveSet.Id, tasks[0].Id));
            _service.Api.SetTaskRetention(saveSet.Id, tasks[1].Id, 9);
            Assert.Equal(9, _service.Api.GetTaskRetention(saveSet.Id, tasks[1].Id));
            _service.Api.SetTaskRetention(saveSet.Id, _service.Api.GetManualTaskId(), 20);
            Assert.Equal(20, _service.Api.GetBackupOptions(saveSet.Id).Retention);
            Assert.Throws<FaultException<ScheduleTaskInvalidDaySpan>>(() => _service.Api.SetBackupScheduleTasks(saveSet.Id, new[] { new ScheduleTask { Task = TaskType.Weekly, LaunchTime = TimeSpan.FromHours(1), ScheduleSpan = "8" } }));
            Assert.Equal(2, _service.Api.GetBackupScheduleTasks(saveSet.Id).Count());

            _service.Api.DeleteSaveSet(saveSet.Id);
            Assert.DoesNotContain(_service.Api.GetSaveSets(), s => s.Id == saveSet.Id);
            Assert.Throws<FaultException<UnknownSaveSetFault>>(() => _service.Api.GetBackupSelection(saveSet.Id));
        }
    }
}
