namespace PRIRORIO.Licensing {
    
    
    /// <summary>
    /// Coclass interface: it shares the IID of IKeyManager, and "new KeyManager()" creates a
    /// KeyManagerClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7FCFDDE5-6F72-4B0C-9002-E6DDAFBCA5D3")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(KeyManagerClass))]
    public interface KeyManager : IKeyManager, _IKeyManagerEvents_Event {
    }
}
