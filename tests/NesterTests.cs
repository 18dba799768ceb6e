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
            var tasks = Enumerable.Range(0, 3).Select(i => new LantavoPrintTask()).ToList();
            foreach (var task in tasks)
            {
                task.PrintObjects.Add(new LantavoPrintObject { RollWidth = 1000, SizeForNesting = new LantavoMillimeterSize { Width = 300, Height = 200 } });
            }

            var rows = LantavoNester.PlacePrintObjects(tasks, new LantavoPrintSetting { NestingMode = LantavoNestMode.NestTogether, NestingDistance = 10 }).ToList();

            Assert.Single(rows);
            Assert.Equal(new[] { 0.0, 310, 620 }, rows[0].PrintObjects.Select(o => o.PrintPosition.Left));
        }
    }
}
