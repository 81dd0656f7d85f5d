/*
 * Declares native calls that act on one stored image, named by an integer handle id. They cover
 * asynchronous requests for basic info, the full image, a preview or a tile, plus deleting, rating
 * and releasing the handle. Each call returns an int status.
 */
using System.Runtime.InteropServices;


namespace GARTARO.CameraSdk.CInterface
{
    #region Stored image handle
    /// <summary>
    /// Declares C interface functions for a stored image handle object.
    /// </summary>
    internal static class StoredImageHandle
    {
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_RequestBasicImageInfoAsync(int handleId);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_RequestImageAsync(int handleId);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_RequestPreviewAsync(int handleId, int format);

        /// <summary>
        /// A tile is given as an unsigned pixel origin (x, y) and size (w, h) plus a float scale.
        /// The format travels as a plain int, so callers must convert any enum value before the
        /// call.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_RequestTileAsync(int handleId, uint x, uint y, uint w, uint h, float scale, int format);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_DeleteImage(int handleId);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_RateImage(int handleId, int rating);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_StoredImageHandle_Release(int handleId);
    }
    #endregion

}
