namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	Describes an object which may have a specific priority or importance with
    /// 	what to do with it. OPPlayers can be informed of priorities of this object
    /// 	type.
    /// @version $Revision: 1.11 $
    /// </summary>
    public interface fPrioritized
    {
        /// <summary>
        /// 	Fetch the priority of this object. Prority has a defined domain meaning that
        /// 	there are set meanings to what the priority means. Values are clamped in
        /// 	the given range where critically lower numbers indicate higher priority
        /// 	(i.e. low = bad/critical, high = good)
        /// 	<br>
        /// 		0x00 -> 0x0F = Increasingly critical problems in an application. These are
        /// 		usually things that cause the whole application to crash and cannot be
        /// 		external... code bug for sure ! (prior to crash)
        /// 	</br>
        /// 	<br>
        /// 		0x10 -> 0x1F = Severe warning levels. Things the user and the system admin
        /// 		should know about. Things that application programs, ohome itself, or the
        /// 		system administration should know about. Abnormal things that might be
        /// 		potentially serious problems, things that are frequently a sign of
        /// 		hacking, etc. but not in this category (abch, the 0x10-0x1f range is fine
        /// 		- upper layers are handling those potentially severe things) click to see
        /// 		clicked logs- it has no effect on this discussion
        /// 	</br>
        /// 	<br>
        /// 		0x20 -> 0x2F = Marginal errors. Things that may want to go away if they
        /// 		persist or a bad network cable is replaced (temporary errors)
        /// 	</br>
        /// 	<br>
        /// 		0x30 -> 0x3F = Common debugging levels (not normally output, but can be
        /// 		requested)
        /// 	</br>
        /// 	<br>
        /// 		0x40 -> 0x4f, 0x50-> 0x5f, 0x60 -> 0x6F, etc. = Common operating
        /// 		procedures. Just standard stuff to let the user/admin know what is going
        /// 		on so they know that the system is working (i.e. at start up)
        /// 	</br>
        /// 	<br>
        /// 		0x70 -> 0x7f = Not quite sure what to do with this, but will come in handy
        /// 		later
        /// 	</br>
        /// 	<br>
        /// 		So, an application may decide that for a whole host of reasons it requires
        /// 		certain objects with certain priorities to be used in specific ways. The
        /// 		system engine is designed to handle this, and will route only to those
        /// 		players which have subscribed to particular priority ranges.
        /// 	</br>
        /// 	@return int the priority of this object
        /// </summary>
        int getPriority();
    }
}
