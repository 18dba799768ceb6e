/*
 * Groups seven counter values, A to G, each created at construction so that a new object reads
 * zeros, and a separate total counter. Nothing in this class adds the seven into the total.
 */
namespace De.Lantavo.Printer
{
    public class LantavoPrinterCounter
    {
        public LantavoCounterValue CounterA { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterB { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterC { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterD { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterE { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterF { get; set; } = new LantavoCounterValue();

        public LantavoCounterValue CounterG { get; set; } = new LantavoCounterValue();

        public long TotalCounter { get; set; }
    }
}
