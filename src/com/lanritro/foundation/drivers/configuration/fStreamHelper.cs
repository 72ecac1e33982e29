/*
 * Writes a driver config as an int type id followed by the config's own fields. Reading back takes
 * the id, builds an empty config of the matching type, and has it read the rest. A readOld value
 * picks which of the config's three read methods is used.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.drivers.configuration
{
    public class fStreamHelper
    {
        public static void write(fDriverConfig cfg, fEventOutputStream eos)
        {
            // fSSLConfig derives from fSocketConfig, so it must be tested before fSocketConfig;
            // otherwise it would be tagged 2 and read back as a plain socket config.
            if (cfg is fSSLConfig)
            {
                eos.writeInt(0);
            }
            else if (cfg is fHTTPSConfig)
            {
                eos.writeInt(1);
            }
            else if (cfg is fSocketConfig)
            {
                eos.writeInt(2);
            }
            else if (cfg is fHTTPConfig)
            {
                eos.writeInt(3);
            }
            else if (cfg is fLoopConfig)
            {
                eos.writeInt(4);
            }
            else if (cfg is fMulticastConfig)
            {
                eos.writeInt(5);
            }
            else if (cfg is fSharedMemoryConfig)
            {
                eos.writeInt(6);
            }
            // The id written above must match a case in read, because read uses it to pick the
            // type that parses these bytes.
            cfg.writeExternal(eos);
        }

        public static fDriverConfig read(fEventInputStream eis)
        {
            // -5 matches neither special value in the overload below, so this reads the current
            // layout through readExternal.
            return read(eis, -5);
        }

        public static fDriverConfig read(fEventInputStream eis, int readOld)
        {
            fDriverConfig cfg = null;
            int id = eis.readInt();
            switch (id)
            {
                case 0:
                    cfg = new fSSLConfig();
                    break;
                case 1:
                    cfg = new fHTTPSConfig();
                    break;
                case 2:
                    cfg = new fSocketConfig();
                    break;
                case 3:
                    cfg = new fHTTPConfig();
                    break;
                case 4:
                    cfg = new fLoopConfig();
                    break;
                case 5:
                    cfg = new fMulticastConfig();
                    break;
                case 6:
                	cfg = new fSharedMemoryConfig();
                	break;
            }

            // An id with no matching case returns null after consuming only the id.
            if (cfg != null)
            {
                // 0 selects the earliest layout and -4 the older one. Any other value uses
                // readExternal.
                if (readOld == 0)
                    cfg.readOrigExternal(eis);
                else if (readOld == -4)
                    cfg.readOldExternal(eis);
                else
                    cfg.readExternal(eis);
            }
            return cfg;
        }
    }
}
