/*
 * Tells whether a higher value wins, a lower value wins, or no comparison is made; GreaterIsBetter
 * is the default.
 */
using System;


namespace SylaRa.Xmf.Entities
{
  [Serializable]
  public enum CompareOption
  {
    GreaterIsBetter,
    LessIsBetter,
    NoCompare
  }
}
