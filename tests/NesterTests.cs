/*
 * Checks how LantavoNester.PlacePrintObjects lays print objects into rows, and how print tasks
 * keep their objects' parent links. Task makes objects 300 mm wide and 200 mm high on a 1000 mm
 * roll, and Setting gives a nest mode with a 10 mm distance. Nest returns the rows, each a
 * LantavoPrintTask, as a list, and positions are checked as left and top offsets within a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.DalnoVel;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.DalnoVel.Tests
{
    public class NesterTests
    {
        [Fact]
        public void NestTogetherPlacesThreeTasksInOneRow()
        {
            var rows = Nest(Setting(LantavoNestMode.NestTogether), Task(), Task(), Task());

            Assert.Single(rows);
            // Each left is the previous one plus the 300 mm width and 10 mm distance: 0, 310, 620.
            Assert.Equal(new[] { 0.0, 310, 620 }, rows[0].PrintObjects.Select(o => o.PrintPosition.Left));
            Assert.All(rows[0].PrintObjects, o => Assert.Equal(0.0, o.PrintPosition.Top));
        }

        [Theory]
        [InlineData(LantavoNestMode.NestTogether, 2, new[] { 2, 1 })]
        [InlineData(LantavoNestMode.Off, 0, new[] { 1, 1, 1 })]
        public void MaximumCountAndOffStartNewRows(LantavoNestMode mode, int maximumCount, int[] rowSizes)
        {
            // MaximumCount 2 closes a row after two objects; Off gives every task its own row,
            // each starting at left 0.
            var rows = Nest(Setting(mode, maximumCount), Task(), Task(), Task());

            Assert.Equal(rowSizes, rows.Select(r => r.PrintObjects.Count));
            Assert.All(rows, r => Assert.Equal(0.0, r.PrintObjects[0].PrintPosition.Left));
        }

        [Fact]
        public void PerObjectTakesEachTasksFirstObjectSetting()
        {
            var together = Setting(LantavoNestMode.NestTogether);
            together.NestingDistance = 50;
            var tasks = new[] { Task(setting: together), Task(setting: together), Task(setting: Setting(LantavoNestMode.Off)) };

            // With PerObject, the first object's setting of each task decides: the two
            // NestTogether tasks share a row 350 mm apart (300 plus their own distance of 50, not
            // the global 10), and the Off task gets its own row.
            var rows = Nest(Setting(LantavoNestMode.PerObject), tasks);

            Assert.Equal(new[] { 2, 1 }, rows.Select(r => r.PrintObjects.Count));
            Assert.Equal(new[] { 0.0, 350 }, rows[0].PrintObjects.Select(o => o.PrintPosition.Left));
        }

        [Fact]
        public void ObjectsOnOtherMediaOrRollWidthNeverShareARow()
        {
            var tasks = new[] { Task(), Task(), Task(), Task() };
            // The first object keeps media 0; the next two share media 2 on the 1000 mm roll, the
            // last has media 2 on a 1100 mm roll, so both values split rows.
            tasks[1].PrintObjects[0].MediaId = 2;
            tasks[2].PrintObjects[0].MediaId = 2;
            tasks[3].PrintObjects[0].MediaId = 2;
            tasks[3].PrintObjects[0].RollWidth = 1100;

            var rows = Nest(Setting(LantavoNestMode.NestTogether), tasks);

            Assert.Equal(new[] { 1, 2, 1 }, rows.Select(r => r.PrintObjects.Count));
            Assert.Equal(new[] { 0, 2, 2 }, rows.Select(r => r.PrintObjects[0].MediaId));
            Assert.Equal(1100, rows[2].PrintObjects[0].RollWidth);
        }

        [Fact]
        public void TaskIsSplitOverRowsAndSavePaperCutStartsNewLinesWithinMaximumHeight()
        {
            // Five objects of one task: three fit across 1000 mm (a fourth would end at 1230), and
            // the other two open a second row from left 0.
            var split = Nest(Setting(LantavoNestMode.NestTogether), Task(5));

            Assert.Equal(new[] { 3, 2 }, split.Select(r => r.PrintObjects.Count));
            Assert.Equal(new[] { 0.0, 310 }, split[1].PrintObjects.Select(o => o.PrintPosition.Left));

            var setting = Setting(LantavoNestMode.NestTogether);
            setting.SavePaperCut = true;
            setting.MaximumHeight = 500;
            var rows = Nest(setting, Task(7));

            Assert.Equal(new[] { 6, 1 }, rows.Select(r => r.PrintObjects.Count));
            Assert.Equal(new[] { 0.0, 310, 620, 0, 310, 620 }, rows[0].PrintObjects.Select(o => o.PrintPosition.Left));
            Assert.Equal(new[] { 0.0, 0, 0, 210, 210, 210 }, rows[0].PrintObjects.Select(o => o.PrintPosition.Top));
            Assert.Equal(0.0, rows[1].PrintObjects[0].PrintPosition.Top);
        }

        [Fact]
        public void DoNestWithoutSettingOrTasksThrows()
        {
            var noSetting = new LantavoNester { PrintTasksToNest = new[] { Task() } };
            var noTasks = new LantavoNester { GlobalNestingSetting = Setting(LantavoNestMode.NestTogether) };

            // DoNest needs both GlobalNestingSetting and PrintTasksToNest.
            Assert.Throws<InvalidOperationException>(() => noSetting.DoNest());
            Assert.Throws<InvalidOperationException>(() => noTasks.DoNest());
        }

        [Fact]
        public void ClearedOrReplacedObjectsLeaveTheirTask()
        {
            var first = Task(2);
            var second = Task(1);
            var moved = first.PrintObjects[0];
            var replaced = second.PrintObjects[0];
            var cleared = first.PrintObjects[1];

            // Setting an item unsets the replaced object's task, then takes moved out of first,
            // which leaves first holding only cleared.
            second.PrintObjects[0] = moved;
            // Clear unsets the task of every object still in the list.
            first.PrintObjects.Clear();

            Assert.Same(second, moved.PrintTask);
            Assert.Null(replaced.PrintTask);
            Assert.Null(cleared.PrintTask);
            Assert.Equal(new[] { moved }, second.PrintObjects);
        }

        private static List<LantavoPrintTask> Nest(LantavoPrintSetting setting, params LantavoPrintTask[] tasks)
        {
            return LantavoNester.PlacePrintObjects(tasks, setting).ToList();
        }

        private static LantavoPrintSetting Setting(LantavoNestMode mode, int maximumCount = 0)
        {
            // LantavoPrintSetting reads 0 as no limit in EffectiveMaximumCount and
            // EffectiveMaximumHeight, and MaximumHeight stays 0 here.
            return new LantavoPrintSetting { NestingMode = mode, NestingDistance = 10, MaximumCount = maximumCount };
        }

        private static LantavoPrintTask Task(int count = 1, LantavoPrintSetting setting = null)
        {
            var task = new LantavoPrintTask();
            for (var i = 0; i < count; i++)
            {
                // Adding through PrintObjects sets each object's PrintTask to this task; setting
                // stays null unless given.
                task.PrintObjects.Add(new LantavoPrintObject { PrintSetting = setting, RollWidth = 1000, SizeForNesting = new LantavoMillimeterSize { Width = 300, Height = 200 } });
            }

            return task;
        }
    }
}
