/*
 * Loads a native broadcast library built for the process's bitness. It calls Init and registers a
 * managed callback only after two checks pass: the loaded path must be under the system
 * directories or the expected Program Files install folder, and the file's Authenticode signature
 * must verify and chain to a certificate whose subject holds the expected publisher name. The
 * callback decodes each effect broadcast into five colors and writes them into a 5 by 3 grid,
 * which GetKnobColors reads one row at a time. Dispose unregisters the callback, uninitializes the
 * library and frees it, and the callback delegate is kept alive by a field and a GCHandle while
 * native code may call it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PritaNo;

namespace PritaNoService.Util.Razer
{
    /// <summary>
    /// Runs the Windows trust provider on a file and reports whether it returned success.
    /// </summary>
    static class AuthenticodeTools
    {
        /// <summary>
        /// Raw native entry point; a return of zero means the trust check succeeded, and any other
        /// value is a failure or error status.
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(
            IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// Builds the unmanaged inputs the native call needs, the action GUID and the trust data
        /// structure, each copied into HGlobal memory owned by an UnmanagedPointer, so the memory
        /// is released when the using block ends, even if the call throws.
        /// </summary>
        private static uint WinVerifyTrust(string fileName)
        {
            var winTrustActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            // Guid.Empty means no known subject, so the file info allocates no extra memory and
            // its pgKnownSubject stays zero.
            using (var wfi = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (var guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (var wdPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                WINTRUST_DATA wd = new WINTRUST_DATA(wfi);
                IntPtr pGuid = guidPtr;
                IntPtr pWVTData = wdPtr;
                Marshal.StructureToPtr(winTrustActionGenericVerifyV2, pGuid, true);
                Marshal.StructureToPtr(wd, pWVTData, true);

                // The native call reads the GUID and trust data through these pointers, so both
                // blocks must stay allocated until it returns; the usings close only after this
                // call.
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
            }
            return result;
        }

        /// <summary>
        /// True only for a zero status; any nonzero result, including one for an unsigned file,
        /// counts as untrusted.
        /// </summary>
        public static bool IsTrusted(string fileName)
        {
            return WinVerifyTrust(fileName) == 0;
        }
    }

    /// <summary>
    /// Managed layout of the file-info structure the trust provider reads; it is marshaled by field
    /// position, so field order and types must match the native definition.
    /// </summary>
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct carries the marshaled size of the structure, which the native side uses to
            // tell which layout it received.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            if (subject != Guid.Empty)
            {
                // A non-empty subject GUID is copied into its own HGlobal block, and Dispose
                // releases that block.
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            // hFile stays zero so the provider opens the file by its path.
            hFile = IntPtr.Zero;
        }

        private void Dispose(bool disposing)
        {
            // Frees only when a subject block was allocated; a value built with Guid.Empty has
            // nothing to release.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// The implicit conversion to IntPtr lets callers pass the wrapper straight to marshaling
    /// calls, and the finalizer releases the memory when Dispose is never called.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        // Wraps an unmanaged pointer and frees it when disposed.
        private IntPtr m_ptr;
        /// <summary>
        /// Records which allocator produced the pointer so Dispose calls the matching free
        /// function; any other AllocMethod value frees nothing.
        /// </summary>
        private AllocMethod m_meth;
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                // Zeroing the field turns a second Dispose, or the finalizer after Dispose, into a
                // no-op.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                // After an explicit Dispose the finalizer has nothing left to do, so the object is
                // taken off the finalization queue.
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns zero once the wrapper is disposed, because Dispose clears the stored pointer.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }

    /// <summary>
    /// Each instance loads the library once in its constructor and keeps it until Dispose; if
    /// validation fails the handle is zero, no broadcasts arrive and every color stays black.
    /// </summary>
    public class RazerIntegration : IDisposable
    {
        /// <summary>
        /// These delegate types mirror the library's exports and use the C calling convention so
        /// the marshaler builds matching call thunks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long Init(Guid id);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int BroadCastEvent(CHROMA_BROADCAST_TYPE type, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int RegisterEvent(BroadCastEvent functionReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int Unregister();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long UnInit();

        public Guid InstanceID { get; private set; }

        private Guid appId = new Guid(0x00000000, 0x0000, 0x0000, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);

        private IntPtr _dllHandle;

        /// <summary>
        /// Five rows of three colors, where the row index is the knob passed to GetKnobColors; each
        /// entry starts black and is replaced as effect broadcasts arrive.
        /// </summary>
        public PritaNo.Color[,] colors = new PritaNo.Color[5, 3];

        /// <summary>
        /// Kept in a field so the delegate handed to native code is not collected while the library
        /// may still call it.
        /// </summary>
        BroadCastEvent broadCastHandle;
        GCHandle gcBroadcastEventHandle;

        public RazerIntegration()
        {
            InstanceID = Guid.NewGuid();
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 3; j++)
                    colors[i, j] = new PritaNo.Color(0, 0, 0);
            }
            // The delegate must exist before LoadDll because registration passes it to native
            // code.
            broadCastHandle = new BroadCastEvent(OnChromaBroadcast);
            LoadDll(broadCastHandle);
            // The handle is allocated even when loading failed; UnloadDll frees it whenever it is
            // allocated.
            gcBroadcastEventHandle = GCHandle.Alloc(broadCastHandle);
        }

        public void Dispose()
        {
            UnloadDll();
        }

        /// <summary>
        /// Copies one row into a new three-element array, so replacing entries in the result leaves
        /// the grid unchanged; a knobIndex outside 0 to 4 throws IndexOutOfRangeException.
        /// </summary>
        public PritaNo.Color[] GetKnobColors(int knobIndex)
        {
            return new PritaNo.Color[3]{ colors[knobIndex, 0], colors[knobIndex, 1], colors[knobIndex, 2] };
        }

        private void LoadDll(BroadCastEvent eventHandler)
        {
            // The bare file name is resolved by the system's DLL search, so the path that was
            // actually loaded is checked afterwards.
            _dllHandle = LoadLibrary(GetDLLName());

            // Init and event registration run only after both checks pass. A library that fails
            // them is freed without calling any of its exports.
            if (!ValidateDLL())
            {
                FreeLibrary(_dllHandle);
                _dllHandle = IntPtr.Zero;
                return;
            }

            var uInit = (Init)Marshal.GetDelegateForFunctionPointer(GetProcAddress(_dllHandle, "Init"), typeof(Init));
            uInit(appId);

            var registerNotify = (RegisterEvent)Marshal.GetDelegateForFunctionPointer(GetProcAddress(_dllHandle, "RegisterEventNotification"), typeof(RegisterEvent));
            // The library receives the same delegate object stored in broadCastHandle, which must
            // stay reachable until UnloadDll unregisters it.
            registerNotify(eventHandler);
        }

        private void UnloadDll()
        {
            if (gcBroadcastEventHandle.IsAllocated)
                gcBroadcastEventHandle.Free();

            // A zero handle means the library never loaded or failed validation, so no exports are
            // called.
            if (_dllHandle == IntPtr.Zero)
            {
                return;
            }
            // Unregistering comes before UnInit and FreeLibrary so the library stops invoking the
            // callback before its code is unloaded.
            var unregister = (Unregister)Marshal.GetDelegateForFunctionPointer(GetProcAddress(_dllHandle, "UnRegisterEventNotification"), typeof(Unregister));
            unregister();


            var uInit = (UnInit)Marshal.GetDelegateForFunctionPointer(GetProcAddress(_dllHandle, "UnInit"), typeof(UnInit));
            uInit();

            FreeLibrary(_dllHandle);
            _dllHandle = IntPtr.Zero;
        }

        private bool ValidateDLL()
        {
            // The signature check runs only when the path check passes, because && short-circuits.
            return ValidateDLLPath() && ValidateDLLSignature();
        }

        private bool ValidateDLLPath()
        {
            // A capacity of 260 matches the classic MAX_PATH limit; GetModuleFileName truncates a
            // longer module path to fit the buffer.
            var pathBuilder = new StringBuilder(260);
            GetModuleFileName(_dllHandle, pathBuilder, pathBuilder.Capacity);
            // Lowercased so the comparisons below ignore case; each expected path is lowercased
            // the same way.
            var loadedPath = pathBuilder.ToString().ToLower();

            var dllName = GetDLLName();

            // GetPathRoot of the system directory gives the system drive root, for example C:\
            // when the system directory is C:\Windows\System32, so the accepted paths are that
            // root plus Windows\System32 or Windows\SysWOW64 plus the DLL name.
            var driveLetter = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
            if (driveLetter.Length > 0)
            {
                if ((driveLetter + @"Windows\System32\" + dllName).ToLower().Equals(loadedPath))
                {
                    return true;
                }
                if ((driveLetter + @"Windows\SysWOW64\" + dllName).ToLower().Equals(loadedPath))
                {
                    return true;
                }
            }

            // ProgramW6432 expands to the 64-bit Program Files folder; if it is undefined the
            // unexpanded token comes back, and the comparison simply fails.
            var pf64 = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            if (pf64.Length > 0 && (pf64 + @"\Razer\ChromaBroadcast\bin\" + dllName).ToLower().Equals(loadedPath))
            {
                return true;
            }

            var pf86 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
            if (pf86.Length > 0 && (pf86 + @"\Razer\ChromaBroadcast\bin\" + dllName).ToLower().Equals(loadedPath))
            {
                return true;
            }

            return false;
        }

        private bool ValidateDLLSignature()
        {
            var pathBuilder = new StringBuilder(260);
            // The path is read again from the module handle so the signature is checked on the
            // file that was actually loaded.
            GetModuleFileName(_dllHandle, pathBuilder, pathBuilder.Capacity);
            var loadedPath = pathBuilder.ToString().ToLower();
            // The trust provider must accept the file before its signer certificate is examined.
            return AuthenticodeTools.IsTrusted(loadedPath) && ValidateDLLSigner(loadedPath);
        }

        private bool ValidateDLLSigner(string dllPath)
        {
            // Reads the signer certificate embedded in the file's Authenticode signature.
            var SigningCert = X509Certificate.CreateFromSignedFile(dllPath);
            var SigningCert2 = new X509Certificate2(SigningCert);
            // Revocation is checked offline with a zero download timeout, so only locally cached
            // revocation data is consulted, and the root certificate is left out of that check.
            var certificateChain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationFlag = X509RevocationFlag.ExcludeRoot,
                    RevocationMode = X509RevocationMode.Offline,
                    UrlRetrievalTimeout = new TimeSpan(0, 0, 0)
                }
            };

            // A chain that cannot be built to a trusted root rejects the file.
            if (!certificateChain.Build(SigningCert2))
            {
                return false;
            }

            // The signer's subject must then contain the expected publisher name as a substring.
            return SigningCert.Subject.Contains("Razer USA Ltd.");
        }

        private string GetDLLName()
        {
            // A process can load only libraries of its own bitness, so a 64-bit process picks the
            // 64-bit build.
            return Environment.Is64BitProcess ? "RzChromaBroadcastAPI64.dll" : "RzChromaBroadcastAPI.dll";
        }

        private long lastUpdate = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// Other broadcast types are ignored, and the method returns 0 in every case.
        /// </summary>
        private int OnChromaBroadcast(CHROMA_BROADCAST_TYPE type, IntPtr data)
        {
            if (type == CHROMA_BROADCAST_TYPE.BROADCAST_EFFECT)
            {
                // Copies the native effect structure that data points to into a managed value
                // before its colors are read.
                CHROMA_BROADCAST_EFFECT effect = (CHROMA_BROADCAST_EFFECT)Marshal.PtrToStructure(data, typeof(CHROMA_BROADCAST_EFFECT));
                var backgroundColor = GetColorFromChroma(effect.CL1);
                var leftColor = GetColorFromChroma(effect.CL2);
                var rightColor = GetColorFromChroma(effect.CL3);
                var swipeColor = GetColorFromChroma(effect.CL4);
                var finalColor = GetColorFromChroma(effect.CL5);
                var current = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                lastUpdate = current;

                // Four of the five colors fill the fifteen cells in reading order: left fills four
                // cells, right four, swipe four and final the last three. Knob 1, for example,
                // gets left, right, right.
                colors[0, 0] = leftColor;
                colors[0, 1] = leftColor;
                colors[0, 2] = leftColor;
                colors[1, 0] = leftColor;
                colors[1, 1] = rightColor;
                colors[1, 2] = rightColor;
                colors[2, 0] = rightColor;
                colors[2, 1] = rightColor;
                colors[2, 2] = swipeColor;
                colors[3, 0] = swipeColor;
                colors[3, 1] = swipeColor;
                colors[3, 2] = swipeColor;
                colors[4, 0] = finalColor;
                colors[4, 1] = finalColor;
                colors[4, 2] = finalColor;
            }

            return 0;
        }

        // Converts a Chroma color value (0x00BBGGRR) to a color.
        private PritaNo.Color GetColorFromChroma(int chromaValue)
        {
            // For 0x00FF8040, red is 0x40, green is 0x80 and blue is 0xFF.
            var red = chromaValue & 255;
            var green = (chromaValue >> 8) & 255;
            var blue = (chromaValue >> 16) & 255;
            return new PritaNo.Color(red, green, blue);
        }
    }
}
