/*
 * Declares the SDK-wide entry points into the native bindings library, each bound by name through
 * DllImport. They cover an interop ping, opening and closing the SDK, message output, the latest
 * error text, and SDK version and build details.
 */
using System;
using System.Runtime.InteropServices;


namespace GARTARO.CameraSdk.CInterface
{
    internal static class CFunctions
    {
        /// <summary>
        /// Library name shared by every DllImport in these classes, so renaming the native binary
        /// means changing only this value.
        /// </summary>
        internal const string _BINDINGS_DLL_NAME = "CameraSdkCppBindingsForCs";

        /// <summary>
        /// Byte-sized boolean values for native flags, matching the out byte results that the
        /// subscription queries return.
        /// </summary>
        public const byte kFalse = 0;
        public const byte kTrue = 1;




        /// <summary>
        /// Call to isolate and test interop code.
        /// </summary>
        /// <param name="val">Number to return from the C code call.</param>
        /// <returns>The value sent in, or zero if something went wrong.</returns>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Ping(int val);


        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_EnsureOpen();

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_EnsureClosed();

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_SetMessageLevel(int level);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_SetMessagePrinter(IntPtr printer);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_GetLatestErrorMessage(CsC_String errorMessage);




        /// <summary>
        /// [Out] copies the fields the native side writes back into the caller's version object
        /// after the call.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_SdkVersion([Out] CsC_Version version);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_GetSdkBuildDate(CsC_String dateString);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_GetSdkBuildHash(CsC_String hashString);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern void CsC_GetSdkBuildCompiler(CsC_String compilerString);


        
    }
}
