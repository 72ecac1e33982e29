/*
 * Checks that values written by fEventOutputStream read back unchanged through fEventInputStream,
 * both plain and compressed. It also checks the exact compressed layout of a few ints, a nested
 * dictionary round trip, that a subject's reported size matches the bytes it writes, and that a
 * length above the reader's limit throws. roundTrip is the shared path: it writes into memory,
 * flushes, then hands back a reader over those bytes.
 */
using System.IO;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using Xunit;

namespace nirvana.Tests.Foundation
{
    public class CodecTests
    {
        /// <summary>
        /// Writes through the caller's action, flushes so nothing the writer still holds is left
        /// out of the copy, then reads from the start of the copied bytes. The reader gets 0 where
        /// LengthAboveTheLimitIsRefused passes its limit of 100.
        /// </summary>
        private static fEventInputStream roundTrip(System.Action<fEventOutputStream> write, bool compressed)
        {
            MemoryStream buffer = new MemoryStream();
            fEventOutputStream output = new fEventOutputStream(buffer, compressed);
            write(output);
            output.flush();
            return new fEventInputStream(new MemoryStream(buffer.ToArray()), 0, compressed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ValuesComeBackTheSame(bool compressed)
        {
            // The ints cover zero, -1, a small value and both extremes, and long.MinValue, so sign
            // and width are exercised in both layouts.
            fEventInputStream input = roundTrip(o =>
            {
                o.writeInt(0); o.writeInt(-1); o.writeInt(66); o.writeInt(int.MaxValue); o.writeInt(int.MinValue);
                o.writeLong(long.MinValue); o.writeLong(1234567890123L); o.writeShort(-300);
                o.writeBoolean(true); o.writeByte(0xFE); o.writeDouble(2.5);
                o.writeString("h\u00e9llo"); o.writeString(null); o.writeByteArray(new byte[] { 1, 2, 3 });
            }, compressed);

            Assert.Equal(0, input.readInt());
            Assert.Equal(-1, input.readInt());
            Assert.Equal(66, input.readInt());
            Assert.Equal(int.MaxValue, input.readInt());
            Assert.Equal(int.MinValue, input.readInt());
            Assert.Equal(long.MinValue, input.readLong());
            Assert.Equal(1234567890123L, input.readLong());
            Assert.Equal(-300, input.readShort());
            Assert.True(input.readBoolean());
            // readByte must yield 254 here, not -2, for the comparison with 0xFE to hold.
            Assert.Equal(0xFE, input.readByte());
            Assert.Equal(2.5, input.readDouble());
            Assert.Equal("h\u00e9llo", input.readString());
            // A null string written comes back as an empty string, not null.
            Assert.Equal("", input.readString());
            Assert.Equal(new byte[] { 1, 2, 3 }, input.readByteArray());
        }

        [Fact]
        public void CompressedIntsUseTheVarintLayout()
        {
            MemoryStream buffer = new MemoryStream();
            fEventOutputStream output = new fEventOutputStream(buffer, true);
            output.writeInt(0); output.writeInt(-1); output.writeInt(66); output.writeInt(100);
            output.flush();
            // The first byte holds 0x80 as a continuation flag, 0x40 as a sign flag and the low
            // six bits. For 66: 66 & 63 = 2, plus the flag, gives 0x82, and the next byte holds 66
            // >> 6 = 1. For 100: 36 | 0x80 = 0xA4, then 0x01. -1 is the sign flag alone, 0x40, and
            // 0 is 0x00.
            Assert.Equal(new byte[] { 0x00, 0x40, 0x82, 0x01, 0xA4, 0x01 }, buffer.ToArray());
        }

        [Fact]
        public void DictionaryComesBackTheSame()
        {
            fEventDictionary inner = new fEventDictionary();
            inner.put("depth", 2);
            fEventDictionary dictionary = new fEventDictionary();
            dictionary.put("name", "value");
            dictionary.put("count", 42L);
            dictionary.put("flag", true);
            dictionary.put("ratio", 0.25);
            dictionary.put("bytes", new byte[] { 9, 8 });
            dictionary.put("inner", inner);

            // Only the compressed layout is used here; each value type and the nested dictionary
            // must survive writeExternal and readExternal.
            fEventInputStream input = roundTrip(o => dictionary.writeExternal(o), true);
            fEventDictionary copy = new fEventDictionary();
            copy.readExternal(input);

            Assert.Equal("value", copy.getString("name"));
            Assert.Equal(42L, copy.getLong("count"));
            Assert.True(copy.getBoolean("flag"));
            Assert.Equal(0.25, copy.getDouble("ratio"));
            Assert.Equal(new byte[] { 9, 8 }, copy.getByteArray("bytes"));
            Assert.Equal(2, copy.getDictionary("inner").getInt("depth"));
        }

        [Fact]
        public void ASubjectsSizeIsWhatItWrites()
        {
            fSubject subject = new fSubject("alice", "127.0.0.1");
            MemoryStream buffer = new MemoryStream();
            fEventOutputStream output = new fEventOutputStream(buffer, false);
            subject.writeExternal(output);
            output.flush();
            // getSize is compared with the byte count of an uncompressed write.
            Assert.Equal(buffer.Length, subject.getSize());
        }

        [Fact]
        public void LengthAboveTheLimitIsRefused()
        {
            MemoryStream buffer = new MemoryStream();
            fEventOutputStream output = new fEventOutputStream(buffer, true);
            output.writeByteArray(new byte[200]);
            output.flush();
            // A 200-byte array read with a limit of 100 must throw. Assert.Throws needs exactly
            // System.Exception, so a subclass would fail the test, as would any other message
            // text.
            fEventInputStream input = new fEventInputStream(new MemoryStream(buffer.ToArray()), 100, true);
            Assert.Equal("IO : Input exceeded input buffer size", Assert.Throws<System.Exception>(() => input.readByteArray()).Message);
        }
    }
}
