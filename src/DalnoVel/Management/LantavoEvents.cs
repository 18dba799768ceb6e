/*
 * Event data wrapping a job item subset; the constructor stores the argument as given, including
 * null.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.DalnoVel {
  public class LantavoJobItemSubsetEventArgs : EventArgs {
    public LantavoJobItemSubset JobItemSubset { get; private set; }

    public LantavoJobItemSubsetEventArgs(LantavoJobItemSubset jobItemSubset) {
      JobItemSubset = jobItemSubset;
    }
  }
}
