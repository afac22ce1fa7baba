namespace TinyIoC
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Linq;

    #region Extensions

    /// <summary>
    /// Extension methods
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Get types from an assembly.
        /// </summary>
        /// <param name="assembly">Assembly to get types from.</param>
        /// <returns>An array of the types</returns>
        public static Type[] SafeGetTypes(this System.Reflection.Assembly assembly)
        {
            // The three handled failures never escape. Callers scanning many assemblies get an
            // empty or partial array and move on.
            try
            {
                return assembly.GetTypes();
            }
            catch (System.IO.FileNotFoundException)
            {
                // One of the assemblies we were scanning caused an exception in GetTypes.
                // Continue to scan other assemblies.
                return new Type[] { };
            }
            catch (System.NotSupportedException)
            {
                // One of the assemblies we were scanning is dynamic and types cannot be obtained.
                // Continue to scan other assemblies.
                return new Type[] { };
            }
            catch (System.Reflection.ReflectionTypeLoadException rtle)
            {
                // Types holds null for each type that failed to load; dropping them keeps only the
                // loadable types, possibly none.
                return rtle.Types.Where(x => x != null).ToArray();
            }
        }
    }

    #endregion

}
