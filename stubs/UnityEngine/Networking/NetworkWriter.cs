// Stand-in for Unity's UNet (UnityEngine.Networking), written from the calls of the game's MyNetworkManager, working
// over loopback: NetworkWriter and NetworkReader turn the values a message carries into bytes and back.
using System;
using System.Buffers.Binary;
using System.IO;

namespace UnityEngine.Networking
{
    // A message is framed as: payload size (ushort), message type (short), payload. Numbers are little-endian and floats
    // keep their exact bits, so every value reads back as it was written.
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly byte[] scratch = new byte[4];

        public NetworkWriter() { }

        public void StartMessage(short msgType)
        {
            stream.SetLength(0);
            WriteInt16(0);
            WriteInt16(msgType);
        }

        public void FinishMessage()
        {
            long size = stream.Length - 4;
            if (size > ushort.MaxValue) throw new InvalidOperationException($"NetworkWriter: message of {size} bytes is too long.");
            BinaryPrimitives.WriteUInt16LittleEndian(stream.GetBuffer().AsSpan(0, 2), (ushort)size);
        }

        public void Write(int value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(scratch, value);
            stream.Write(scratch, 0, 4);
        }

        public void Write(bool value) => stream.WriteByte(value ? (byte)1 : (byte)0);

        public void Write(Vector3 value)
        {
            WriteSingle(value.x);
            WriteSingle(value.y);
            WriteSingle(value.z);
        }

        public void Write(Quaternion value)
        {
            WriteSingle(value.x);
            WriteSingle(value.y);
            WriteSingle(value.z);
            WriteSingle(value.w);
        }

        void WriteInt16(short value)
        {
            BinaryPrimitives.WriteInt16LittleEndian(scratch, value);
            stream.Write(scratch, 0, 2);
        }

        void WriteSingle(float value) => Write(BitConverter.SingleToInt32Bits(value));

        // The framed message as it goes on the wire.
        internal byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        readonly int end;
        int position;

        internal NetworkReader(byte[] buffer, int offset, int count)
        {
            this.buffer = buffer;
            position = offset;
            end = offset + count;
        }

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public bool ReadBoolean() => Take(1)[0] != 0;

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        float ReadSingle() => BitConverter.Int32BitsToSingle(ReadInt32());

        ReadOnlySpan<byte> Take(int count)
        {
            if (position + count > end) throw new IndexOutOfRangeException($"NetworkReader: reading {count} bytes past the end of the message.");
            var span = new ReadOnlySpan<byte>(buffer, position, count);
            position += count;
            return span;
        }
    }
}
