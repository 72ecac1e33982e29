using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	This interface is to be used by the channel object returned during a
    /// 	subscribe method on the nSession object for registered event handling during
    /// 	when updating a row.
    /// 	@version $Revision: 1.7 $
    /// </summary>
    [Obsolete("This class is no longer required. You must use the nEventListener interface and check nEventAttributes.isDelta() for delta updates / full events")]
    public interface nRegisteredEventListener : nEventListener
    {
        /// <summary>
        /// update is in addition to go from nEventListener, so an implementer must supply both.
        /// </summary>
        void update(nConsumeEvent evt);
    }
}
