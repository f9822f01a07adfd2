namespace PritaNoService.Util.Razer {
    // Undocumented PInvoke types
    internal enum AllocMethod {
        HGlobal,
        CoTaskMem
    }
    /// <summary>
    /// Explicit 1 start; the remaining members count up from it, so inserting or reordering one
    /// changes every later value.
    /// </summary>
    internal enum UnionChoice {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
    /// <summary>
    /// Starts at 1 like UnionChoice; order fixes each member's value.
    /// </summary>
    internal enum UiChoice {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }
    internal enum RevocationCheckFlags {
        None,
        WholeChain
    }
    /// <summary>
    /// Values count from zero in declaration order; reordering changes what is passed.
    /// </summary>
    internal enum StateAction {
        Ignore,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }
    internal enum UIContext {
        Execute,
        Install
    }

    /// <summary>
    /// Supported Chroma Broadcast types that can be provided to the Broadcast method
    /// </summary>
    internal enum CHROMA_BROADCAST_TYPE
    {
        /// <summary>
        /// Broadcast effect data to third party devices
        /// </summary>
        BROADCAST_EFFECT = 1,
        /// <summary>
        /// Broadcast status updates to third party devices
        /// </summary>
        BROADCAST_STATUS = 2
    }

  /// <summary>
  /// Defines an effect which can be played on Chroma enabled peripherals
  /// </summary>
  internal struct CHROMA_BROADCAST_EFFECT
  {
        /// <summary>
        /// Effect colour for LED 1
        /// </summary>
        public int CL1;

        /// <summary>
        /// Effect colour for LED 2
        /// </summary>
        public int CL2;

        /// <summary>
        /// Effect colour for LED 3
        /// </summary>
        public int CL3;

        /// <summary>
        /// Effect colour for LED 4
        /// </summary>
        public int CL4;

        /// <summary>
        /// Effect colour for LED 5
        /// </summary>
        public int CL5;

        /// <summary>
        /// Reserved for future use. Must be set to 0.
        /// </summary>
        public int Reserved;
    };

}
