/*
 * Native bindings for the VoiceMeeter Remote API, in a 64-bit and a 32-bit form that differ only
 * in library file name. A caller first loads the installed library by full path with LoadDll.
 * After that, the DllImport entry points, which name only the file, resolve to the module already
 * loaded in the process. UnloadDll releases that module. Each class keeps its one module handle in
 * a static field. Reading a string parameter goes through a wrapper that allocates the buffer and
 * returns the text by ref.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PritaNoService.Util.VoiceMeeter
{
    /// <summary>
    /// These are bare kernel32 imports used only for loading and freeing the VoiceMeeter library.
    /// </summary>
    internal static class Kernel32
    {
        /// <summary>
        /// LoadLibrary returns a zero handle when the file cannot be loaded, and LoadDll checks for
        /// that.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }

    /// <summary>
    /// The 64-bit VoiceMeeter Remote API. LoadDll loads the installed library first, so the
    /// imports below bind to that file.
    /// </summary>
    public static class VoiceMeeterRemote64
    {
        private const string Dll = "VoicemeeterRemote64.dll";
        /// <summary>
        /// A second LoadDll call overwrites this handle; UnloadDll frees only the one stored last.
        /// </summary>
        private static IntPtr handle;

        [DllImport(Dll, EntryPoint = "VBVMR_Login")]
        public static extern VoiceMeeterRemote.VbLoginResponse Login();
        [DllImport(Dll, EntryPoint = "VBVMR_Logout")]
        public static extern VoiceMeeterRemote.VbLoginResponse Logout();
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameterFloat")]
        public static extern int SetParameter(string szParamName, float value);
        /// <summary>
        /// The "A" entry points take ANSI strings, which matches the default string marshaling of
        /// these imports.
        /// </summary>
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameterStringA")]
        public static extern int SetParameter(string szParamName, string value);
        [DllImport(Dll, EntryPoint = "VBVMR_GetParameterFloat")]
        public static extern int GetParameter(string szParamName, ref float value);
        /// <summary>
        /// This overload is private because callers use the public wrapper below, which supplies
        /// the buffer.
        /// </summary>
        [DllImport(Dll, EntryPoint = "VBVMR_GetParameterStringA")]
        private static extern int GetParameter(string szParamName, StringBuilder value);
        [DllImport(Dll, EntryPoint = "VBVMR_IsParametersDirty")]
        public static extern int IsParametersDirty();
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_IsDirty")]
        public static extern int IsMacrosDirty();
        /// <summary>
        /// The version comes back through the ref argument, and the return value is the call's
        /// status code.
        /// </summary>
        [DllImport(Dll, EntryPoint = "VBVMR_GetVoicemeeterVersion")]
        public static extern int GetVoicemeeterVersion(ref long value);
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameters")]
        public static extern int SetParameters(string szParameters);
        /// <summary>
        /// bitmode is passed through unchanged to the native call.
        /// </summary>
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_GetStatus")]
        public static extern int GetMacroStatus(int buttonId, ref float value, int bitmode);
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_SetStatus")]
        public static extern int SetMacroStatus(int buttonId, float value, int bitmode);

        public static int GetParameter(string szParamName, ref string value)
        {
            // The native call writes into this 512-character buffer.
            var text = new StringBuilder(512);
            int result = GetParameter(szParamName, text);
            // value is assigned whatever the buffer holds, whatever the result, so callers must
            // check the returned code.
            value = text.ToString();
            return result;
        }

        public static void LoadDll(string dllPath)
        {
            // dllPath should be the full path of the installed library; the imports resolve by
            // bare file name to whatever module this call loads.
            handle = Kernel32.LoadLibrary(dllPath);
            if (handle == IntPtr.Zero)
            {
                // The exception carries the path that failed, so the caller can report which file
                // could not be loaded.
                throw new DllNotFoundException(dllPath);
            }
        }

        public static void UnloadDll()
        {
            Kernel32.FreeLibrary(handle);
            // The handle is reset so a later LoadDll starts from a clear state.
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The 32-bit VoiceMeeter Remote API. LoadDll loads the installed library first, so the
    /// imports below bind to that file.
    /// </summary>
    public static class VoiceMeeterRemote32
    {
        /// <summary>
        /// This is the 32-bit library name; the loaded file must match the bitness of the running
        /// process.
        /// </summary>
        private const string Dll = "VoicemeeterRemote.dll";
        private static IntPtr handle;

        [DllImport(Dll, EntryPoint = "VBVMR_Login")]
        public static extern VoiceMeeterRemote.VbLoginResponse Login();
        [DllImport(Dll, EntryPoint = "VBVMR_Logout")]
        public static extern VoiceMeeterRemote.VbLoginResponse Logout();
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameterFloat")]
        public static extern int SetParameter(string szParamName, float value);
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameterStringA")]
        public static extern int SetParameter(string szParamName, string value);
        [DllImport(Dll, EntryPoint = "VBVMR_GetParameterFloat")]
        public static extern int GetParameter(string szParamName, ref float value);
        [DllImport(Dll, EntryPoint = "VBVMR_GetParameterStringA")]
        private static extern int GetParameter(string szParamName, StringBuilder value);
        [DllImport(Dll, EntryPoint = "VBVMR_IsParametersDirty")]
        public static extern int IsParametersDirty();
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_IsDirty")]
        public static extern int IsMacrosDirty();
        [DllImport(Dll, EntryPoint = "VBVMR_GetVoicemeeterVersion")]
        public static extern int GetVoicemeeterVersion(ref long value);
        [DllImport(Dll, EntryPoint = "VBVMR_SetParameters")]
        public static extern int SetParameters(string szParameters);
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_GetStatus")]
        public static extern int GetMacroStatus(int buttonId, ref float value, int bitmode);
        [DllImport(Dll, EntryPoint = "VBVMR_MacroButton_SetStatus")]
        public static extern int SetMacroStatus(int buttonId, float value, int bitmode);

        public static int GetParameter(string szParamName, ref string value)
        {
            var text = new StringBuilder(512);
            int result = GetParameter(szParamName, text);
            value = text.ToString();
            return result;
        }

        public static void LoadDll(string dllPath)
        {
            // This works the same as the 64-bit LoadDll: load by full path, so the imports bind to
            // the installed file.
            handle = Kernel32.LoadLibrary(dllPath);
            if (handle == IntPtr.Zero)
            {
                throw new DllNotFoundException(dllPath);
            }
        }

        public static void UnloadDll()
        {
            Kernel32.FreeLibrary(handle);
            handle = IntPtr.Zero;
        }
    }
}
