/*
 * Holds shared byte tags named after value kinds, two boolean tag values, the byte sizes of byte,
 * int and long fields, and the name of the string encoding, which is chosen once when the class is
 * initialised.
 */
using System;
using System.Text;
namespace com.lanritro.foundation.fbase
{
    public class fObjectIds
    {
		public const byte sc_ByteArray =25;
		public const byte sc_false =   0;
		public const byte sc_fBaseEvent =46;
		public const byte sc_Float =23;
		public const byte sc_Int =21;
		public const byte sc_Long =22;
		public const byte sc_nExternalable =45;
		public const byte sc_null =20;
		public const byte sc_Object =50;
		public const byte sc_Queue =31;
		public const byte sc_SortedMap =32;
		public const byte sc_Stack =33;
		public const byte sc_String =24;
		public const byte sc_true =    1;
		public const byte sc_Vector =30;
		public const int  sc_byteSize = 1;
		public const int  sc_intSize = 4;
		public const int  sc_longSize = 8;


		/// <summary>
		/// Set by encodingString during static initialisation, so every reader sees the same value.
		/// </summary>
		public static String sc_StringEncoding = encodingString();

        private static String encodingString()
        {
            String enc = "UTF-8";
            // The check encodes the name string itself with UTF8Encoding. The name is kept if no
            // exception is thrown.
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();
                encoding.GetBytes(enc);
            }
            catch (Exception)
            {
                // The first fallback is the name without the hyphen.
                enc = "UTF8";
                try
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    encoding.GetBytes(enc);
                }
                catch (Exception)
                {
                    Console.WriteLine("Unable to set default encoding");
                    // If both checks fail, the value stays null and a message is written to the
                    // console.
                    enc = null;
                }
            }
            return enc;
        }
    }
}
