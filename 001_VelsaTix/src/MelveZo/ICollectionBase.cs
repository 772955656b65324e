/*
 * Minimal collection contract with Count and Clear, which IBasicList extends.
 */
using System;

namespace MelveZo
{
  public interface ICollectionBase
  {
    Int32 Count { get; }

    void Clear();
  }
}
