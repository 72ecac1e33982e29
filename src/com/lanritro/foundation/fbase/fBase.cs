using System;
using System.IO;
using System.Text;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.fbase {
    /// <summary>
    /// Standard Base64 with the + and / alphabet and = padding, built by hand on 3-byte and
    /// 4-character blocks.
    /// </summary>
    public class Base64 {

        /// <summary>
        /// Converts raw bytes to base64 ASCII-7 codes.
        /// Every three byte of raw is converted into four byte of ASCII-7 codes.
        /// </summary>
        public static string encode(byte[] raw) {
            /// create a string builder to hold the intermedite values. The
            /// base64 ascii-7 codes can also be stored in bytes.
            StringBuilder buffer = new StringBuilder();
            // Each step encodes up to three bytes into four characters, e.g. 5 bytes give 8
            // characters, with the last block padded by one '='.
            for (int offset = 0; offset < raw.Length; offset += 3) {
                buffer.Append(encodeBlock(raw, offset));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Helper, convert a base64 string at a given position to a character.
        /// </summary>
        private static char charAt(string str, int i) {
            // Reads exactly one character; an index outside the string throws
            // ArgumentOutOfRangeException.
            return Convert.ToChar(str.Substring(i, 1));
        }

        /// <summary>
        /// Convert a base64 ascii-7 codes to raw bytes.
        /// </summary>
        public static byte[] decode(string base64) {
            // Calculate the padding.
            /// figure out how many '=' is padded at the end of the base64 string
            /// '=' does not represent anything and should be excluded from the
            /// calculation for size of the byte array
            int padding = 0;
            // Counts trailing '=' from the end, stopping at the start of the string, so an empty
            // string has no padding.
            for (int i = base64.Length - 1; i >= 0 && charAt(base64, i) == '='; i--) {
                padding++;
            }

            // Create a byte buffer of correct length.
            /// the size of the buffer is calculated by taking the total length of the
            /// string and substracting the number of '=' that is padded at the end
            /// then the size is converted from 6 byte into 8 byte
            int length = ((base64.Length * 6) / 8) - padding;

            /// create a byte buffer to hold the raw values
            byte[] buffer = new byte[length];

            // Decode every four ascii-7 coded byte to three bytes of raw, try to optimize it.
            /// from this point start converting the base64 ascii-7 code to raw bytes
            int raw_index = 0;
            // Input is read in groups of four characters, so a length that is not a multiple of
            // four throws on the last partial group.
            for (int index = 0; index < base64.Length; index += 4) {
                /// get the index of the first character in the string, this will
                /// be converted to its respective table value by the getValue function
                /// shift the value just converted to the left side by 18
                int combined = getValue(charAt(base64, index)) << 18;
                /// get the value of the 2nd base64 character
                combined += getValue(charAt(base64, index + 1)) << 12;
                /// get the value of the 3rd base64 character
                combined += getValue(charAt(base64, index + 2)) << 6;
                /// get the value of the 4th base64 character
                combined += getValue(charAt(base64, index + 3));

                /// raw byte holder
                int value;

                /// go through the raw byte buffer from 0 up to 2
                /// obtain the 6 bits that "easily" fits into 1 byte of memory
                /// first byte would be the combined >> 16 and the bottom 8 bit would be cut of
                /// like so &256 significant 0xff hexidecimal notation
                /// the result would be stored into the raw buffer at index 0
                /// 2nd byte would be the combined >> 8 and the bottom 8 bit would be cut of
                /// like so >> 8 & 0xff. result stored into index 1 of the raw buffer
                /// last byte would be combined shifted over 0 places to fit into
                /// byte buffer index 2 but still involves the bit operation & 0xff to
                /// achieve the top 8 bits in 1 byte. result is stord into index 2 of
                /// the raw buffer
                for (int i = 0; i < 3 && raw_index + i < buffer.Length; i++) {
                    // Takes bytes from most to least significant, e.g. "TWE=" gives 0x4D6100,
                    // which splits into 0x4D and 0x61, and the bound drops the padding byte.
                    value = (combined >> (8 * (2 - i))) & 0xff;
                    buffer[raw_index + i] = (byte)value;
                }
                /// advance the index by 3 to indicate we are converting another
                /// 4 characters of base64 ascii-7 codes to 3 bytes of raw
                raw_index += 3;
            }
            return buffer;
        }


        /// <summary>
        /// Helper, encode three byte of raw to four byte base64 ascii-7 codes.
        /// </summary>
        protected static char[] encodeBlock(byte[] raw, int offset) {
            /// used as the data holder, could of have made this a long, but
            /// the long needs 8 bytes minimum to work. the base64 converted values
            /// are only 6 bits
            int block = 0;
            /// find the length of the raw bytes we are trying to convert
            int slack = raw.Length - offset - 1;
            /// check if the length is gretear then 2
            int end = (slack >= 2 ? 2 : slack);
            /// walk through the raw byte array and convert
            for (int i = 0; i <= end; i++) {
                // A C# byte is unsigned, so the check below never changes the value.
                byte b = raw[offset + i];
                /// need to shift over the bits to 0 - 255 before
                /// inserting into the multi-byte block integer
                int val = (b < 0) ? (b + 256) : b;
                /// shift every thing 8 bits to the left and store it
                /// as part of the block
                block += val << (8 * (2 - i));
            }
            /// create a character buffer that only holds the base64 converted
            /// codes
            char[] base64 = new char[4];
            /// walk through the base64 character buffer and obtain the appropriate
            /// values
            for (int i = 0; i < 4; i++) {
                /// get the next 6 bit value out of the "block"
                int sixbit = (block >> (6 * (3 - i))) & 0x3f;
                /// find the matching value in the lookup table
                base64[i] = getChar(sixbit);
            }
            /// check if we are at the end of the raw value buffer
            /// if we are at the end
            if (slack < 1) {
                /// shift the '=' character over to the end of the base64 character buffer
                base64[2] = '=';
            }
            // One remaining byte gives two '=' and two remaining bytes give one; a full 3-byte
            // block gets none.
            if (slack < 2) {
                base64[3] = '=';
            }
            /// return that character buffer with the 4 bytes of base64
            /// converted characters
            return base64;
        }

        /// <summary>
        /// Helper, convert a six bits integer to a base64 character.
        /// </summary>
        protected static char getChar(int sixBit) {
            // Maps 0..63 onto A-Z, a-z, 0-9, then + and /; any value outside that range becomes
            // '?'.
            if (sixBit >= 0 && sixBit <= 25) {
                return (char)('A' + sixBit);
            } else if (sixBit >= 26 && sixBit <= 51) {
                return (char)('a' + (sixBit - 26));
            } else if (sixBit >= 52 && sixBit <= 61) {
                return (char)('0' + (sixBit - 52));
            } else {
                switch (sixBit) {
                    case 62:
                        return '+';
                    case 63:
                        return '/';
                    default:
                        return '?';
                }
            }
        }

        /// <summary>
        /// Helper, convert a base64 character to a six bits integer.
        /// </summary>
        protected static int getValue(char c) {
            // '=' decodes as 0 so padded groups still combine; any other character outside the
            // alphabet returns -1 and corrupts the combined value without an error.
            if (c >= 'A' && c <= 'Z') {
                return c - 'A';
            } else if (c >= 'a' && c <= 'z') {
                return c - 'a' + 26;
            } else if (c >= '0' && c <= '9') {
                return c - '0' + 52;
            } else {
                switch (c) {
                    case '+':
                        return 62;
                    case '/':
                        return 63;
                    case '=':
                        return 0;
                    default:
                        return -1;
                }
            }
        }
    }

    /// <summary>
    /// This is the base class from which all fBase classes are derived from.
    /// It holds all the size field variables.
    /// </summary>
    public class fBaseObject {
        /// <summary>
        /// <code>sByteSize</code> represents the number of bytes a byte takes up
        /// in transport format
        /// </summary>
        public const int sByteSize = 1;
        /// <summary>
        /// <code>sIntSize</code> represents the number of bytes an int takes up
        /// in transport format
        /// </summary>
        public const int sIntSize = 4;
        /// <summary>
        /// <code>sLongSize</code> represents the number of bytes a long takes up
        /// in transport format
        /// </summary>
        public const int sLongSize = 8;
        /// <summary>
        /// <code>sFloatSize</code> represents the number of bytes a float takes up
        /// in transport format
        /// </summary>
        public const int sFloatSize = 4;
        /// <summary>
        /// <code>sDoubleSize</code> represents the number of bytes a double takes up
        /// in transport format
        /// </summary>
        public const int sDoubleSize = 8;
        /// <summary>
        /// <code>sStringHeader</code> represents the number of bytes a string takes up
        /// in transport format
        /// </summary>
        public const int sStringHeader = 4;
        /// <summary>
        /// <code>sByteArrayHeader</code> represents the number of bytes a byte array takes up
        /// in transport format
        /// </summary>
        public const int sByteArrayHeader = 4;
        /// <summary>
        /// <code>sBooleanSize</code> represents the number of bytes a boolean takes up
        /// in transport format
        /// </summary>
        public const int sBooleanSize = 1;
    }

    /// <summary>
    /// Base class for all fWrapper messages which will be read from or
    /// transmitted across a socket
    /// </summary>
    /// <remarks>
    /// fBaseTransportObject abstract class extends fBaseObject &amp; implements the fExternalizable marker interface,
    /// which is implemented by all fBase objects that are written to the Nirvana Network.
    /// Most fBase Objects implement the readDataIn or readExternal and writeExternal methods.
    /// For example, the String object specifically implements writeExternal to write out
    /// a single string value to an External OutputStream (socket). It also implements readExternal to read
    /// a String value from the data input stream. The primitive data types such as String and integer are
    /// interoperate with Nirvana and therefore Nirvana is able to read and write them.
    /// </remarks>
    public abstract class fBaseTransportObject : fBaseObject, fExternalable {
        /// <summary>
        /// writeExternal writes a transport object out to an output stream
        /// </summary>
        /// <param name="eventOutputStream">
        /// the output stream to write the transport objec to
        /// </param>
        /// <exception cref="System.IO.IOException">Thrown if there is a problem writing to the stream</exception>
        virtual public void writeExternal(fEventOutputStream eventOutputStream) { }
        /// <summary>
        /// readExternal reads a transport object in from an input stream
        /// </summary>
        /// <param name="eventInputStream">
        /// the input stream from which to read the transport object
        /// </param>
        /// <exception cref="System.IO.IOException">Thrown if there is a problem reading from the stream</exception>
        virtual public void readExternal(fEventInputStream eventInputStream) { }
    }
}
