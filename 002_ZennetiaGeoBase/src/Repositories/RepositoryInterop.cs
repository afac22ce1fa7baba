using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;

namespace Zennetia.GeoBase.Repositories
{
	[InteropClass]
	class RepositoryInterop
	{
#if __IOS__
		private const string pinvokeDll = "__Internal";
#elif __MAC__
		private const string pinvokeDll = "libgeobase.dylib";
#else
		private const string pinvokeDll = "libgeobase.so";
#endif

        [DllImport(pinvokeDll)] private static extern IntPtr _interop_ReposGetRepositoryDesktop([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr), DeclareNativeType("const char **")] string[] filenames, int nbFilenames, uint nbRetry, uint retryInterval, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern uint _interop_ReposGetId([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_ReposGetNumRouteFlags([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_ReposGetFullFlags([DeclareNativeType("IRepository*")]IntPtr repos, int flag, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_ReposGetCountryById([DeclareNativeType("IRepository*")]IntPtr repos, int countryId, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_ReposFindRepository(int id, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_ReposGetFilename([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_IReposGetDatasetHashCode([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_IReposSetThreadCurrent([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_IReposGetThreadCurrent(out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_IReposGetThreadCurrentOrNull(out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_IReposIsMulti([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_MReposGetRepositoryCount([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_MReposGetRepository([DeclareNativeType("IRepository*")]IntPtr repos, int num, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern int _interop_ReposHasFile([DeclareNativeType("IRepository*")]IntPtr repos, byte *_filename, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_MReposConstruct(out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_MReposAddRepository([DeclareNativeType("IRepository*")]IntPtr repos, [DeclareNativeType("IRepository*")]IntPtr sub, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_MReposRemoveRepository([DeclareNativeType("IRepository*")]IntPtr repos, [DeclareNativeType("IRepository*")]IntPtr sub, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_IReposAddRef([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_IReposGetRef([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_IReposRelease([DeclareNativeType("IRepository*")]IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern IntPtr _interop_MReposLoadFolder(byte *_path, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern void _interop_IReposQueryBTree([DeclareNativeType("IRepository*")]IntPtr native, byte *_filename, [DeclareNativeType("uint64")]ulong key, LocalRepository.NativeBTreeResult handler, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern void _interop_IReposBTreeGetAllKeysAndPagesUlongKey([DeclareNativeType("IRepository*")]IntPtr native, byte *_filename, [DeclareNativeType("BTreeUlongKeyValue*")]IntPtr data, out int len, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_IReposSetDefault([DeclareNativeType("IRepository*")]IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_IReposGetDefault(out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern IntPtr _interop_OpenDiskBTree(byte *_file, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_QueryDiskBTree([DeclareNativeType("BTree*")]IntPtr native, [DeclareNativeType("uint64")]ulong key, LocalRepository.NativeBTreeResult handler, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_CloseDiskBTree([DeclareNativeType("BTree*")]IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern IntPtr _interop_ReposGetFileReader([DeclareNativeType("IRepository*")]IntPtr repos, byte *_filename, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_ReposFreeFileReader([DeclareNativeType("IRepository*")]IntPtr repos, [DeclareNativeType("GBFS_FILE")]IntPtr file, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern int _interop_ReposFileExists([DeclareNativeType("IRepository*")]IntPtr repos, byte *_filename, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_ReposRegisterRoutingProfile([DeclareNativeType("Repository*")]IntPtr repo, [DeclareNativeType("RoutingProfile*")]IntPtr profile, int country, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern IntPtr _interop_UserRepository_Create(out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_UserRepository_SetRectangleQuery([DeclareNativeType("UserRepository*")]IntPtr repos, [MarshalAs(UnmanagedType.FunctionPtr)]QueryRectangleDelegate del, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_UserRepository_SetNearestQuery([DeclareNativeType("UserRepository*")]IntPtr repos, [MarshalAs(UnmanagedType.FunctionPtr)]QueryNearestDelegate del, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern void _interop_Repository_RegisterFixedBoxNetworkBuilder([DeclareNativeType("Repository*")]IntPtr repos, byte *_index, int radius, int routeClass, bool isNlc, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern void _interop_Repository_SetHasBoundingBoxes([DeclareNativeType("Repository*")]IntPtr repos, bool hasBoundingBoxes, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] unsafe private static extern void _interop_Repository_InitRoutingManifest([DeclareNativeType("Repository*")]IntPtr repository, Country country, void *_manifest, bool loadedBefore, out GBError delegateError, out IntPtr delegateErrorMessage);
        [DllImport(pinvokeDll)] private static extern int _interop_FillLinkLocFromId([DeclareNativeType("uint32")]uint linkId, out double lat, out double lon, out GBError delegateError, out IntPtr delegateErrorMessage);

        static RepositoryInterop()
		{
			GBInterop.EnsureInitialized();
		}

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ReposGetRepositoryDesktop(string[] filenames, int nbFilenames, uint nbRetry, uint retryInterval)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetRepositoryDesktop(filenames, nbFilenames, nbRetry, retryInterval, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static uint ReposGetId(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                uint returnValue = default(uint); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetId(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int ReposGetNumRouteFlags(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetNumRouteFlags(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ReposGetFullFlags(IntPtr repos, int flag)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetFullFlags(repos, flag, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int ReposGetCountryById(IntPtr repos, int countryId)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetCountryById(repos, countryId, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ReposFindRepository(int id)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposFindRepository(id, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ReposGetFilename(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_ReposGetFilename(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int IReposGetDatasetHashCode(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposGetDatasetHashCode(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void IReposSetThreadCurrent(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_IReposSetThreadCurrent(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr IReposGetThreadCurrent()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposGetThreadCurrent(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr IReposGetThreadCurrentOrNull()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposGetThreadCurrentOrNull(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int IReposIsMulti(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposIsMulti(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int MReposGetRepositoryCount(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_MReposGetRepositoryCount(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr MReposGetRepository(IntPtr repos, int num)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_MReposGetRepository(repos, num, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static int ReposHasFile(IntPtr repos, string filename)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int);  GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _filename = Encoding.UTF8.GetBytes(filename + '\0'))
                {
                    returnValue = _interop_ReposHasFile(repos, _filename, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr MReposConstruct()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_MReposConstruct(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void MReposAddRepository(IntPtr repos, IntPtr sub)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_MReposAddRepository(repos, sub, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void MReposRemoveRepository(IntPtr repos, IntPtr sub)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_MReposRemoveRepository(repos, sub, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void IReposAddRef(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_IReposAddRef(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int IReposGetRef(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposGetRef(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void IReposRelease(IntPtr repos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_IReposRelease(repos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static IntPtr MReposLoadFolder(string path)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr);  GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _path = Encoding.UTF8.GetBytes(path + '\0'))
                {
                    returnValue = _interop_MReposLoadFolder(_path, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static void IReposQueryBTree(IntPtr native, string filename, ulong key, LocalRepository.NativeBTreeResult handler)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _filename = Encoding.UTF8.GetBytes(filename + '\0'))
                {
                    _interop_IReposQueryBTree(native, _filename, key, handler, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static void IReposBTreeGetAllKeysAndPagesUlongKey(IntPtr native, string filename, IntPtr data, out int len)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _filename = Encoding.UTF8.GetBytes(filename + '\0'))
                {
                    _interop_IReposBTreeGetAllKeysAndPagesUlongKey(native, _filename, data, out len, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void IReposSetDefault(IntPtr native)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_IReposSetDefault(native, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr IReposGetDefault()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_IReposGetDefault(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static IntPtr OpenDiskBTree(string file)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr);  GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _file = Encoding.UTF8.GetBytes(file + '\0'))
                {
                    returnValue = _interop_OpenDiskBTree(_file, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void QueryDiskBTree(IntPtr native, ulong key, LocalRepository.NativeBTreeResult handler)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_QueryDiskBTree(native, key, handler, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void CloseDiskBTree(IntPtr native)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_CloseDiskBTree(native, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static IntPtr ReposGetFileReader(IntPtr repos, string filename)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr);  GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _filename = Encoding.UTF8.GetBytes(filename + '\0'))
                {
                    returnValue = _interop_ReposGetFileReader(repos, _filename, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void ReposFreeFileReader(IntPtr repos, IntPtr file)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_ReposFreeFileReader(repos, file, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static int ReposFileExists(IntPtr repos, string filename)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int);  GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _filename = Encoding.UTF8.GetBytes(filename + '\0'))
                {
                    returnValue = _interop_ReposFileExists(repos, _filename, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void ReposRegisterRoutingProfile(IntPtr repo, IntPtr profile, int country)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_ReposRegisterRoutingProfile(repo, profile, country, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr UserRepository_Create()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                IntPtr returnValue = default(IntPtr); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_UserRepository_Create(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void UserRepository_SetRectangleQuery(IntPtr repos, QueryRectangleDelegate del)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_UserRepository_SetRectangleQuery(repos, del, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void UserRepository_SetNearestQuery(IntPtr repos, QueryNearestDelegate del)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_UserRepository_SetNearestQuery(repos, del, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static void Repository_RegisterFixedBoxNetworkBuilder(IntPtr repos, string index, int radius, int routeClass, bool isNlc)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                fixed(byte*  _index = Encoding.UTF8.GetBytes(index + '\0'))
                {
                    _interop_Repository_RegisterFixedBoxNetworkBuilder(repos, _index, radius, routeClass, isNlc, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void Repository_SetHasBoundingBoxes(IntPtr repos, bool hasBoundingBoxes)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                _interop_Repository_SetHasBoundingBoxes(repos, hasBoundingBoxes, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe internal static void Repository_InitRoutingManifest(IntPtr repository, Country country, RepositoryRoutingManifest *manifest, bool loadedBefore)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                 GBError delegateError; IntPtr delegateErrorMessage;
                void * _manifest = manifest;
                _interop_Repository_InitRoutingManifest(repository, country, _manifest, loadedBefore, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static int FillLinkLocFromId(uint linkId, out double lat, out double lon)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            try
            {
                int returnValue = default(int); GBError delegateError; IntPtr delegateErrorMessage;
                returnValue = _interop_FillLinkLocFromId(linkId, out lat, out lon, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            #pragma warning disable 0168
            finally
            #pragma warning restore 0168
            {
            }
        }

	} // RepositoryInterop
} // Zennetia.GeoBase.Repositories
