/*
 * Offers assertion helpers that run a recovery delegate when a condition is false; the overloads
 * differ only in the text arguments they accept, and a true condition does nothing.
 */
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Diagnostics
{
  internal class GBDebug
  {
    public delegate void RecoveryDelegate();

    public static void AssertAndRecover(bool condition, RecoveryDelegate recoveryDelegate)
    {
      if (!condition)
      {
        recoveryDelegate();
      }
    }

    public static void AssertAndRecover(bool condition, string message, RecoveryDelegate recoveryDelegate)
    {
      if (!condition)
      {
        recoveryDelegate();
      }
    }

    public static void AssertAndRecover(bool condition, string message, string detailMessage,
                                        RecoveryDelegate recoveryDelegate)
    {
      if (!condition)
      {
        recoveryDelegate();
      }
    }
  }
}
