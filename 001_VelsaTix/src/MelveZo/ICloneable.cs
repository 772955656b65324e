/*
 * Typed clone contract whose Clone returns a T, so callers need no cast.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveZo
{
  [ComVisible(false)]
  public interface ICloneable<T>
  {
    T Clone();
  }
}
