/*
 * Adds two Geodatabase operations that work through non-public members of the ArcGIS Runtime:
 * applying a sync delta file to the local replica, and releasing the native feature cache. The
 * reflection handles are looked up by name once, in the static constructor, and every call reuses
 * them. CloseGdb sets the native pointer to zero after disposing it, so a second call does
 * nothing.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Esri.ArcGISRuntime.Data;

namespace EvreVex.Sync.Common.ArcGisExtensions
{
    public static class GeodatabaseExtensions
    {
        /// <summary>
        /// Entry point in the native runtime library; MarshalAs(I1) reads its result as a one-byte
        /// bool.
        /// </summary>
        private static class CoreFeatureCacheNativeMethods
        {
            [DllImport("RuntimeCoreNETDesktop.dll", EntryPoint = "CoreFeatureCache_Dispose")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool CoreFeatureCache_Dispose(IntPtr pNativeFeatureCache);
        }

        /// <summary>
        /// Getter of the non-public instance property CoreFeatureCache on Geodatabase;
        /// SyncReplicaDatabaseMethod is the non-public SyncReplicaDatabase(string) on that
        /// property's runtime type.
        /// </summary>
        private static readonly MethodInfo CoreFeatureCacheProperty;
        private static readonly MethodInfo SyncReplicaDatabaseMethod;

        /// <summary>
        /// Runs once, before the first use of this class, so later calls skip the name lookups.
        /// </summary>
        static GeodatabaseExtensions()
        {
            var gdbInfo = typeof (Geodatabase).GetTypeInfo();
            CoreFeatureCacheProperty = gdbInfo.GetProperty("CoreFeatureCache", BindingFlags.Instance | BindingFlags.NonPublic).GetMethod;
            
            var coreFeatureCacheTypeInfo = gdbInfo.Assembly.GetType("RuntimeCoreNet.CoreFeatureCache").GetTypeInfo();
            SyncReplicaDatabaseMethod = coreFeatureCacheTypeInfo.GetMethod("SyncReplicaDatabase", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
        }

        /// <summary>
        /// The result is typed object because its type is only reachable through reflection.
        /// </summary>
        private static object GetCoreFeatureCache(Geodatabase geodatabase)
        {
            return CoreFeatureCacheProperty.Invoke(geodatabase, new object[] {});
        }

        /// <summary>
        /// The path is passed as the single string argument; any exception from the target method
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        public static void ImportDeltaFile(this Geodatabase gdb, string filename)
        {
            object cache = GetCoreFeatureCache(gdb);
            SyncReplicaDatabaseMethod.Invoke(cache, new object[] { filename });
        }

        public static void CloseGdb(this Geodatabase gdb)
        {
            var cache = GetPrivate(gdb, "m_cache");
            var nativeCache = (IntPtr) GetPrivate(cache, "_pNativeFeatureCache");
            // A zero pointer means there is nothing to release; zeroing the field after disposal
            // stops a repeated call from disposing it twice.
            if (nativeCache != IntPtr.Zero)
            {
                CoreFeatureCacheNativeMethods.CoreFeatureCache_Dispose(nativeCache);
                SetPrivate(cache, "_pNativeFeatureCache", IntPtr.Zero);
            }
        }

        #region Reflection Helpers

        /// <summary>
        /// Searches for the field only on the object's runtime type, through its non-public
        /// instance fields.
        /// </summary>
        private static object GetPrivate(object obj, string fieldName)
        {
            var type = obj.GetType().GetTypeInfo();
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            return field.GetValue(obj);
        }

        private static void SetPrivate(object obj, string fieldName, object value)
        {
            var type = obj.GetType().GetTypeInfo();
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(obj, value);
        }

        #endregion
    }
}
