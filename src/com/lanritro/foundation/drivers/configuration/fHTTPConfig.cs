/*
 * Holds the settings of an HTTP driver configuration created with protocol "nhp": plugins,
 * long-poll delays, CORS origins, custom headers, a GZIP size threshold and several flags kept in
 * inherited fields. It writes and reads these through fEventOutputStream and fEventInputStream.
 * writeExternal and readExternal must move fields in the same order: base data, the plugin count
 * and plugins, then, only when nativeCometAllowed is set, the delays, a string, and the header,
 * CORS and GZIP sections, each gated by its own flag. readOldExternal and readOrigExternal read
 * only base data and plugins. Allowed origins are parsed lazily into a cached array.
 */
using System;
using System.Collections.Generic;
namespace com.lanritro.foundation.drivers.configuration
{
    public class fHTTPConfig : fBaseDriverConfig
    {

        private string allowedOrigins;

        private string[] allowedOriginsArray;

        private bool allowedOriginsALL;

        private bool allowCrossOriginCredentials;

        private long AjaxLPActiveDelay = 100L;

        private long AjaxLPIdleDelay = 60000L;

        /// <summary>
        /// Untyped list; writeExternal casts every element to fPluginConfig, so an element of any
        /// other type makes serialization throw an invalid cast exception.
        /// </summary>
        private System.Collections.ArrayList plugins = new System.Collections.ArrayList();

        private string myContentEncoding = "binary/stream";

        private System.Collections.Generic.List<fCustomHeader> myCustomHeaders = new System.Collections.Generic.List<fCustomHeader>();

        /// <summary>
        /// Written and read only when enableGZIP is set; when it is not, a read leaves this default
        /// of 1000 unchanged.
        /// </summary>
        private int minimumBytesBeforeGZIP = 1000;

        public fHTTPConfig() : 
                base()
        {
        }

        public fHTTPConfig(string name, string adapter, int port) : 
                this(name, adapter, port, true)
        {
        }

        /// <summary>
        /// Fixes the protocol to "nhp"; only the protected constructor at the end lets a caller
        /// pass another protocol.
        /// </summary>
        public fHTTPConfig(string name, string adapter, int port, bool autostart) : 
                base(name, "nhp", adapter, port, autostart)
        {
        }

        public bool isHTTP11Enabled()
        {
            return EnableHttp11;
        }

        public void setHTTP11Enabled(bool flag)
        {
            EnableHttp11 = flag;
        }

        /// <summary>
        /// Returns the list instance held by this config, so a caller who changes it changes what
        /// writeExternal sends.
        /// </summary>
        public virtual System.Collections.ArrayList getPlugin()
        {
            return plugins;
        }

        public virtual void setPlugin(System.Collections.ArrayList className)
        {
            plugins = className;
        }

        public virtual void setEncoding(string encoding)
        {
            myContentEncoding = encoding;
        }

        public virtual string getEncoding()
        {
            return myContentEncoding;
        }

        public bool isWebSocketEnabled()
        {
            return enableWebSockets;
        }

        public void setWebSocketEnabled(bool flag)
        {
            enableWebSockets = flag;
        }

        public long getAjaxLPActiveDelay()
        {
            return AjaxLPActiveDelay;
        }

        public void setAjaxLPActiveDelay(long ajaxLPActiveDelay)
        {
            AjaxLPActiveDelay = ajaxLPActiveDelay;
        }

        public long getAjaxLPIdleDelay()
        {
            return AjaxLPIdleDelay;
        }

        public void setAjaxLPIdleDelay(long ajaxLPIdleDelay)
        {
            AjaxLPIdleDelay = ajaxLPIdleDelay;
        }

        public string getAllowedOrigins()
        {
            return allowedOrigins;
        }

        public string[] getAllowedOriginsAsArray()
        {
            // Parses only once after each setAllowedOrigins; a null origin string yields null.
            // Example: " a.com , * " splits on commas into ["a.com", "*"] after trimming, and the
            // "*" sets allowedOriginsALL.
            if (allowedOrigins != null && allowedOriginsArray == null)
            {
                if (allowedOrigins.Contains("*"))
                {
                    allowedOriginsALL = true;
                }
                allowedOriginsArray = allowedOrigins.Split(new char[]{',' });
                for (int i = 0; i < allowedOriginsArray.Length; i++)
                {
                    allowedOriginsArray[i] = allowedOriginsArray[i].Trim();
                } //end for
            } //end if
            return allowedOriginsArray;
        }

        public bool isAllowedAllOrigins()
        {
            // Returns true only once getAllowedOriginsAsArray has parsed an origin string
            // containing "*" since the last setAllowedOrigins call.
            return allowedOriginsALL;
        }

        public void setAllowedOrigins(string allowed)
        {
            allowedOrigins = allowed;
            // Clearing the cache and the wildcard flag forces the next getAllowedOriginsAsArray
            // call to reparse the new string.
            allowedOriginsArray = null;
            allowedOriginsALL = false;
        }

        public bool isAllowedCrossOriginCredentials()
        {
            return allowCrossOriginCredentials;
        }

        public void setAllowedCrossOriginCredentials(bool allow)
        {
            allowCrossOriginCredentials = allow;
        }

        public void setEnableGZIP(bool flag)
        {
            enableGZIP = flag;
        }

        public bool getEnableGZIP()
        {
            return enableGZIP;
        }

        public int getMinimumBytesBeforeGZIP()
        {
            return minimumBytesBeforeGZIP;
        }

        public void setMinimumBytesBeforeGZIP(int len)
        {
            minimumBytesBeforeGZIP = len;
        }

        public System.Collections.Generic.List<fCustomHeader> getCustomHeaders()
        {
            return myCustomHeaders;
        }

        public void setCustomHeaders(System.Collections.Generic.List<fCustomHeader> newCustomHeaders)
        {
            myCustomHeaders = newCustomHeaders;
        }
        public bool isNativeCometAllowed()
        {
            return nativeCometAllowed;
        }

        public void setNativeCometAllowed(bool isNativeCometAllowed)
        {
            nativeCometAllowed = isNativeCometAllowed;
        }

        public override void writeExternal(com.lanritro.foundation.io.fEventOutputStream eos)
        {
            // Both flags are computed before base.writeExternal runs, and readExternal tests the
            // same inherited flags after base.readExternal, so each optional section below is
            // present only when its flag is set at that point.
            hasExtraConfig = (myCustomHeaders != null && myCustomHeaders.Count != 0);
            hasCORSConfig = !String.IsNullOrEmpty(allowedOrigins);
            base.writeExternal(eos);
            // The count is written ahead of the entries, so readExternal knows how many
            // fPluginConfig objects to read.
            eos.writeInt(plugins.Count);
            for (int i = 0; i < plugins.Count; i++)
            {
                fPluginConfig pc = (fPluginConfig)plugins[i];
                pc.writeExternal(eos);
            }

            // When nativeCometAllowed is false, nothing after the plugins is written, including
            // headers, CORS and GZIP settings.
            if (nativeCometAllowed)
            {
                eos.writeLong(getAjaxLPActiveDelay());
                eos.writeLong(getAjaxLPIdleDelay());
                // An empty string is written here, and readExternal reads and discards it, so both
                // sides stay aligned on the following fields.
                eos.writeString("");
                if (hasExtraConfig)
                {
                    eos.writeInt(myCustomHeaders.Count);
                    foreach (fCustomHeader ch in myCustomHeaders)
                    {
                        ch.writeExternal(eos);
                    } //end for
                } //end if 
                if (hasCORSConfig)
                {
                    eos.writeString(allowedOrigins);
                    eos.writeBoolean(allowCrossOriginCredentials);
                    eos.writeInt(0); //extra param for the future
                } //end if cors
                // The GZIP section comes last, so its threshold is read only after any header and
                // CORS data.
                if (enableGZIP)
                {
                    eos.writeInt(minimumBytesBeforeGZIP);
                } //end if
            }
        }

        public override void readExternal(com.lanritro.foundation.io.fEventInputStream eis)
        {
            base.readExternal(eis);
            // Read plugins are appended to the existing list without clearing it first.
            int size = eis.readInt();
            for (int i = 0; i < size; i++)
            {
                fPluginConfig pc = new fPluginConfig();
                pc.readExternal(eis);
                plugins.Add(pc);
            }
            if (nativeCometAllowed)
            {
                setAjaxLPActiveDelay(eis.readLong());
                setAjaxLPIdleDelay(eis.readLong());
                eis.readString();
                // Headers are added to the current myCustomHeaders list, after any entries it
                // already holds.
                if (hasExtraConfig)
                {
                    int chSize = eis.readInt();
                    for (int i = 0; i < chSize; i++)
                    {
                        fCustomHeader ch = new fCustomHeader();
                        ch.readExternal(eis);
                        myCustomHeaders.Add(ch);
                    }
                }
                if (hasCORSConfig)
                {
                    allowedOrigins = eis.readString();
                    allowCrossOriginCredentials = eis.readBoolean();
                    // Consumes the int that writeExternal writes after the credentials flag,
                    // keeping the stream position correct.
                    eis.readInt();
                } //end if cors
                if (enableGZIP)
                {
                    minimumBytesBeforeGZIP = eis.readInt();
                }
            }
        }

        /// <summary>
        /// Stops after the plugins; the long-poll, header, CORS and GZIP fields keep their current
        /// values.
        /// </summary>
        public override void readOldExternal(com.lanritro.foundation.io.fEventInputStream eis)
        {
            base.readOldExternal(eis);
            int size = eis.readInt();
            for (int i = 0; i < size; i++)
            {
                fPluginConfig pc = new fPluginConfig();
                pc.readExternal(eis);
                plugins.Add(pc);
            }
        }

        public override void readOrigExternal(com.lanritro.foundation.io.fEventInputStream eis)
        {
            base.readOrigExternal(eis);
            int size = eis.readInt();
            for (int i = 0; i < size; i++)
            {
                fPluginConfig pc = new fPluginConfig();
                pc.readExternal(eis);
                plugins.Add(pc);
            }

        }

        protected internal fHTTPConfig(string name, string protocol, string adapter, int port, bool autostart) : 
            base(name, protocol, adapter, port, autostart)
        {
        }
    }
}
