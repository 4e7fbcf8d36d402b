// Stand-in for the WinRT buffer types (Windows.Storage.Streams, Windows.Security.Cryptography,
// the AsBuffer extension and Windows.Foundation's event handler) that src/ calls, for the tests on
// Linux. The buffer, the reader and AsBuffer really copy bytes.
using System;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public class Buffer : IBuffer
    {
        private readonly byte[] data;
        public Buffer(byte[] bytes) { data = (byte[])bytes.Clone(); }
        public uint Length => (uint)data.Length;
        public byte[] ToArray() => (byte[])data.Clone();
    }

    public class DataReader : IDisposable
    {
        private readonly byte[] data;
        private int position;
        private DataReader(IBuffer buffer) { data = ((Buffer)buffer).ToArray(); }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(buffer);

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose() { }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value) => value = ((Storage.Streams.Buffer)buffer).ToArray();
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new global::Windows.Storage.Streams.Buffer(source);
    }
}
