// Stand-in for the JeremyAnsel.DirectX.Dxgi package (not served here): enumerates the graphics
// adapters through dxgi.dll. It is the graphics-device layer and runs only on Windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JeremyAnsel.DirectX.Dxgi
{
    public enum DxgiAdapterFlag
    {
        None = 0,
        Remote = 1,
        Software = 2
    }

    public class DxgiAdapterDesc1
    {
        public string AdapterDescription { get; internal set; }

        public long AdapterLuid { get; internal set; }

        public ulong DedicatedVideoMemory { get; internal set; }

        public DxgiAdapterFlag AdapterType { get; internal set; }
    }

    public sealed class DxgiAdapter1 : IDisposable
    {
        private IDXGIAdapter1 _Adapter;

        internal DxgiAdapter1(IDXGIAdapter1 adapter)
        {
            _Adapter = adapter;
        }

        public DxgiAdapterDesc1 Description
        {
            get
            {
                Marshal.ThrowExceptionForHR(_Adapter.GetDesc1(out DXGI_ADAPTER_DESC1 desc));
                return new DxgiAdapterDesc1 { AdapterDescription = desc.Description, AdapterLuid = ((long)desc.AdapterLuidHighPart << 32) | desc.AdapterLuidLowPart, DedicatedVideoMemory = desc.DedicatedVideoMemory.ToUInt64(), AdapterType = (DxgiAdapterFlag)desc.Flags };
            }
        }

        public void Dispose()
        {
            if (_Adapter != null)
                Marshal.ReleaseComObject(_Adapter);
            _Adapter = null;
        }
    }

    public sealed class DxgiFactory1 : IDisposable
    {
        private const int DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002);

        private IDXGIFactory1 _Factory;

        public static DxgiFactory1 Create()
        {
            Guid iid = typeof(IDXGIFactory1).GUID;
            Marshal.ThrowExceptionForHR(CreateDXGIFactory1(ref iid, out IDXGIFactory1 factory));
            return new DxgiFactory1 { _Factory = factory };
        }

        /// <summary>
        /// Each adapter is the caller's to dispose.
        /// </summary>
        public IEnumerable<DxgiAdapter1> EnumAdapters()
        {
            for (uint index = 0; ; index++)
            {
                int result = _Factory.EnumAdapters1(index, out IDXGIAdapter1 adapter);
                if (result == DXGI_ERROR_NOT_FOUND)
                    yield break;
                Marshal.ThrowExceptionForHR(result);
                yield return new DxgiAdapter1(adapter);
            }
        }

        public void Dispose()
        {
            if (_Factory != null)
                Marshal.ReleaseComObject(_Factory);
            _Factory = null;
        }

        [DllImport("dxgi.dll")]
        private static extern int CreateDXGIFactory1(ref Guid riid, out IDXGIFactory1 factory);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DXGI_ADAPTER_DESC1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        public UIntPtr DedicatedVideoMemory;
        public UIntPtr DedicatedSystemMemory;
        public UIntPtr SharedSystemMemory;
        public uint AdapterLuidLowPart;
        public int AdapterLuidHighPart;
        public uint Flags;
    }

    // Methods before the ones called only hold their place in the vtable.
    [ComImport]
    [Guid("770AAE78-F26F-4DBA-A829-253C83D1B387")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDXGIFactory1
    {
        void SetPrivateData();
        void SetPrivateDataInterface();
        void GetPrivateData();
        void GetParent();
        void EnumAdapters();
        void MakeWindowAssociation();
        void GetWindowAssociation();
        void CreateSwapChain();
        void CreateSoftwareAdapter();
        [PreserveSig]
        int EnumAdapters1(uint index, out IDXGIAdapter1 adapter);
    }

    [ComImport]
    [Guid("29038F61-3839-4626-91FD-086879011A05")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDXGIAdapter1
    {
        void SetPrivateData();
        void SetPrivateDataInterface();
        void GetPrivateData();
        void GetParent();
        void EnumOutputs();
        void GetDesc();
        void CheckInterfaceSupport();
        [PreserveSig]
        int GetDesc1(out DXGI_ADAPTER_DESC1 desc);
    }
}
