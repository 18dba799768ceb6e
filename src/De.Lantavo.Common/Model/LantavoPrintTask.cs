namespace De.Lantavo.Common.Model
{
    /// <summary>
    ///     A print task; adding a print object to it moves the object out of the task that held it.
    /// </summary>
    public class LantavoPrintTask
    {
        public LantavoPrintTask()
        {
            PrintObjects = new LantavoChildCollection<LantavoPrintTask, LantavoPrintObject>(this, o => o.PrintTask, (o, t) => o.PrintTask = t, t => t.PrintObjects);
        }

        public LantavoChildCollection<LantavoPrintTask, LantavoPrintObject> PrintObjects { get; private set; }
    }
}
