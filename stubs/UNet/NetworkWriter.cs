// Stand-in for UNet's NetworkWriter and NetworkReader (UnityEngine.Networking): little-endian values over a byte array.
using System.IO;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public NetworkWriter()
        {
            _writer = new BinaryWriter(_stream);
        }

        /// <summary>
        /// Writes a fixed four bytes, which ReadNetworkId reads back; UNet packs the id into one to
        /// five bytes.
        /// </summary>
        public void Write(NetworkInstanceId value) => _writer.Write(value.Value);

        // A null string goes out as an empty one, as UNet's does.
        public void Write(string value) => _writer.Write(value ?? "");

        public void Write(float value) => _writer.Write(value);

        public void Write(int value) => _writer.Write(value);

        public byte[] ToArray()
        {
            _writer.Flush();
            return _stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader _reader;

        public NetworkReader(byte[] buffer)
        {
            _reader = new BinaryReader(new MemoryStream(buffer));
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(_reader.ReadUInt32());

        public string ReadString() => _reader.ReadString();

        public float ReadSingle() => _reader.ReadSingle();

        public int ReadInt32() => _reader.ReadInt32();
    }
}
